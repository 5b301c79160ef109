// Stand-in for the SourceGeneration.Blazor package (not served by the registry).
using Microsoft.AspNetCore.Components;
using SourceGeneration.ActionDispatcher;
using SourceGeneration.ChangeTracking;

namespace SourceGeneration.Blazor
{
    /// <summary>A component that watches tracked states and dispatches/subscribes to actions; all is undone on dispose.</summary>
    public abstract class StateComponentBase : ComponentBase, IAsyncDisposable
    {
        private readonly List<IDisposable> _disposables = [];

        [Inject]
        private IActionDispatcher ActionDispatcher { get; set; } = null!;

        /// <summary>Calls <paramref name="callback"/> now with the selected value, then after each AcceptChanges of
        /// <paramref name="state"/> that changes it as <paramref name="scope"/> says, and renders the component again.</summary>
        protected IDisposable Watch<TState, TValue>(TState state, Func<TState, TValue> selector, Action<TValue> callback, ChangeTrackingScope scope = ChangeTrackingScope.Self)
            where TState : ICascadingChangeTracking
        {
            var value = selector(state);
            var version = VersionOf(value);
            callback(value);
            void OnAccepted() => _ = InvokeAsync(() =>
            {
                var next = selector(state);
                var nextVersion = VersionOf(next);
                var fire = scope == ChangeTrackingScope.Always
                    || !EqualityComparer<TValue>.Default.Equals(value, next)
                    || (scope == ChangeTrackingScope.View && version != nextVersion);
                value = next;
                version = nextVersion;
                if (!fire) return;
                callback(next);
                StateHasChanged();
            });
            state.ChangesAccepted += OnAccepted;
            return Track(new Unsubscribe(() => state.ChangesAccepted -= OnAccepted));
        }

        private static int VersionOf(object? value) => value is ICascadingChangeTracking t ? t.ChangeVersion : 0;

        protected Task DispatchAction(object action, CancellationToken cancellationToken = default) => ActionDispatcher.Dispatch(action, cancellationToken);

        /// <summary>Calls back when an action of type <typeparamref name="TAction"/> (or derived) succeeds;
        /// <paramref name="invokeAsync"/> runs the callback on the component's dispatcher.</summary>
        protected IDisposable SubscribeAction<TAction>(Func<Task> callback, bool invokeAsync) =>
            Subscribe<TAction>(ActionDispatchStatus.Success, (_, _) => callback(), invokeAsync);

        protected IDisposable SubscribeAction<TAction>(ActionDispatchStatus status, Action<TAction> callback, bool invokeAsync) =>
            Subscribe<TAction>(status, (action, _) => { callback(action); return Task.CompletedTask; }, invokeAsync);

        protected IDisposable SubscribeAction<TAction>(ActionDispatchStatus status, Action<TAction, Exception> callback, bool invokeAsync) =>
            Subscribe<TAction>(status, (action, ex) => { callback(action, ex!); return Task.CompletedTask; }, invokeAsync);

        private IDisposable Subscribe<TAction>(ActionDispatchStatus status, Func<TAction, Exception?, Task> callback, bool invokeAsync) =>
            Track(ActionDispatcher.Subscribe(typeof(TAction), status, (action, ex) =>
                invokeAsync ? InvokeAsync(() => callback((TAction)action, ex)) : callback((TAction)action, ex)));

        private IDisposable Track(IDisposable disposable)
        {
            lock (_disposables) _disposables.Add(disposable);
            return disposable;
        }

        protected virtual ValueTask OnDisposeAsync() => ValueTask.CompletedTask;

        public async ValueTask DisposeAsync()
        {
            IDisposable[] disposables;
            lock (_disposables) { disposables = [.. _disposables]; _disposables.Clear(); }
            foreach (var disposable in disposables) disposable.Dispose();
            await OnDisposeAsync();
            GC.SuppressFinalize(this);
        }

        private sealed class Unsubscribe(Action action) : IDisposable
        {
            public void Dispose() => action();
        }
    }
}

namespace SourceGeneration.Blazor.State
{
    // The callers only import this namespace; it holds nothing they use.
    internal static class NamespaceMarker;
}
