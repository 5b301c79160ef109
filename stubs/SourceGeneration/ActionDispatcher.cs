// Stand-in for the SourceGeneration.ActionDispatcher package (not served by the registry).
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace SourceGeneration.ActionDispatcher
{
    /// <summary>A static method handling the action type of its first parameter; the other parameters come from DI.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ActionHandlerAttribute : Attribute;

    public enum ActionDispatchStatus
    {
        Success,
        Error,
    }

    public interface IActionDispatcher
    {
        /// <summary>Runs the [ActionHandler] of the action, then tells the subscribers (Success or Error). Rethrows the handler's exception.</summary>
        Task Dispatch(object action, CancellationToken cancellationToken = default);

        /// <summary>Tells the subscribers of an event (Success); no handler runs.</summary>
        void Notify(object action);

        /// <summary>Calls back for every action assignable to <paramref name="actionType"/> that ends with <paramref name="status"/>.</summary>
        IDisposable Subscribe(Type actionType, ActionDispatchStatus status, Func<object, Exception?, Task> callback);
    }

    public sealed class DefaultActionDispatcher(IServiceProvider services) : IActionDispatcher
    {
        private sealed record Subscription(Type ActionType, ActionDispatchStatus Status, Func<object, Exception?, Task> Callback);

        private static readonly ConcurrentDictionary<Type, MethodInfo> Handlers = new();
        private static readonly HashSet<Assembly> Scanned = [];
        private static readonly List<MethodInfo> Known = [];
        private readonly List<Subscription> _subscriptions = [];

        public async Task Dispatch(object action, CancellationToken cancellationToken = default)
        {
            try
            {
                var handler = FindHandler(action.GetType())
                    ?? throw new InvalidOperationException($"No [ActionHandler] for {action.GetType().FullName}");
                await using var scope = services.CreateAsyncScope();
                var args = handler.GetParameters().Select((p, i) =>
                    i == 0 ? action
                    : p.ParameterType == typeof(CancellationToken) ? cancellationToken
                    : p.ParameterType == typeof(IServiceProvider) ? scope.ServiceProvider
                    : scope.ServiceProvider.GetRequiredService(p.ParameterType)).ToArray();
                switch (handler.Invoke(null, BindingFlags.DoNotWrapExceptions, null, args, null))
                {
                    case Task task: await task; break;
                    case ValueTask valueTask: await valueTask; break;
                }
            }
            catch (Exception ex)
            {
                Publish(action, ActionDispatchStatus.Error, ex);
                throw;
            }
            Publish(action, ActionDispatchStatus.Success, null);
        }

        public void Notify(object action) => Publish(action, ActionDispatchStatus.Success, null);

        public IDisposable Subscribe(Type actionType, ActionDispatchStatus status, Func<object, Exception?, Task> callback)
        {
            var subscription = new Subscription(actionType, status, callback);
            lock (_subscriptions) _subscriptions.Add(subscription);
            return new Unsubscriber(() => { lock (_subscriptions) _subscriptions.Remove(subscription); });
        }

        private void Publish(object action, ActionDispatchStatus status, Exception? exception)
        {
            Subscription[] subscriptions;
            lock (_subscriptions) subscriptions = _subscriptions.Where(x => x.Status == status && x.ActionType.IsInstanceOfType(action)).ToArray();
            foreach (var subscription in subscriptions)
            {
                try { _ = subscription.Callback(action, exception); }
                catch { /* a subscriber's fault does not change the dispatch */ }
            }
        }

        private static MethodInfo? FindHandler(Type actionType)
        {
            if (Handlers.TryGetValue(actionType, out var found)) return found;
            lock (Scanned)
            {
                var self = typeof(ActionHandlerAttribute).Assembly;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Append(actionType.Assembly))
                {
                    if (assembly.IsDynamic || !Scanned.Add(assembly)) continue;
                    if (assembly != self && assembly.GetReferencedAssemblies().All(x => x.Name != self.GetName().Name)) continue;
                    Type?[] types;
                    try { types = assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException ex) { types = ex.Types; }
                    Known.AddRange(types.Where(t => t is not null)
                        .SelectMany(t => t!.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
                        .Where(m => m.IsDefined(typeof(ActionHandlerAttribute)) && m.GetParameters().Length > 0));
                }
                found = Known.FirstOrDefault(m => m.GetParameters()[0].ParameterType == actionType)
                    ?? Known.FirstOrDefault(m => m.GetParameters()[0].ParameterType.IsAssignableFrom(actionType));
            }
            if (found is not null) Handlers[actionType] = found;
            return found;
        }
    }

    internal sealed class Unsubscriber(Action dispose) : IDisposable
    {
        private Action? _dispose = dispose;
        public void Dispose() => Interlocked.Exchange(ref _dispose, null)?.Invoke();
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ActionDispatcherServiceCollectionExtensions
    {
        /// <summary>Registers the singleton <see cref="SourceGeneration.ActionDispatcher.IActionDispatcher"/>; handlers get a new DI scope per dispatch.</summary>
        public static IServiceCollection AddActionDispatcher(this IServiceCollection services)
        {
            services.TryAddSingleton<SourceGeneration.ActionDispatcher.IActionDispatcher, SourceGeneration.ActionDispatcher.DefaultActionDispatcher>();
            return services;
        }
    }
}
