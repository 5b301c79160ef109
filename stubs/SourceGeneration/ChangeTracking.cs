// Stand-in for the SourceGeneration.ChangeTracking package (not served by the registry).
// The generator in Generator/ implements [ChangeTracking] classes on top of these types.
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SourceGeneration.ChangeTracking;

/// <summary>Marks a partial class whose partial properties and [Notify] fields the generator implements.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class ChangeTrackingAttribute : Attribute
{
    public bool IncludeBase { get; set; }
}

/// <summary>A private field from which the generator makes a public property with change notification.</summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class NotifyAttribute : Attribute;

/// <summary>The class overrides __AcceptChanges itself; the generator then emits no child handling for it.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class OverrideAcceptChangesMethodAttribute : Attribute;

/// <summary>When a watcher fires after AcceptChanges.</summary>
public enum ChangeTrackingScope
{
    /// <summary>The selected value is a different value.</summary>
    Self,
    /// <summary>The selected value is different, or it is a tracked object that itself or something inside it changed.</summary>
    View,
    /// <summary>Every accepted change of the watched state.</summary>
    Always,
}

/// <summary>A tracked object: changes of itself and of the tracked objects it holds are committed by AcceptChanges.</summary>
public interface ICascadingChangeTracking : IChangeTracking
{
    /// <summary>Goes up each time AcceptChanges commits a change.</summary>
    int ChangeVersion { get; }

    /// <summary>Raised after AcceptChanges committed a change.</summary>
    event Action? ChangesAccepted;
}

/// <summary>Helpers the generated code calls.</summary>
public static class ChangeTracker
{
    public static bool IsChanged(object? value) => value is IChangeTracking t && t.IsChanged;

    /// <summary>Accepts the changes of a child; tells whether it had any.</summary>
    public static bool Accept(object? value)
    {
        if (value is not IChangeTracking t || !t.IsChanged) return false;
        t.AcceptChanges();
        return true;
    }
}

/// <summary>A list that tracks adds, removes and replacements, and the changes of the tracked items it holds.</summary>
public class ChangeTrackingList<T> : Collection<T>, ICascadingChangeTracking
{
    private bool _changed;
    private int _version;
    private Action? _accepted;

    public void AddRange(IEnumerable<T> items)
    {
        foreach (var item in items) Items.Add(item);
        _changed = true;
    }

    protected override void InsertItem(int index, T item) { base.InsertItem(index, item); _changed = true; }
    protected override void SetItem(int index, T item) { base.SetItem(index, item); _changed = true; }
    protected override void RemoveItem(int index) { base.RemoveItem(index); _changed = true; }
    protected override void ClearItems() { base.ClearItems(); _changed = true; }

    public bool IsChanged => _changed || Items.ToArray().Any(x => ChangeTracker.IsChanged(x));

    public void AcceptChanges()
    {
        var changed = _changed;
        _changed = false;
        foreach (var item in Items.ToArray()) changed |= ChangeTracker.Accept(item);
        if (!changed) return;
        _version++;
        _accepted?.Invoke();
    }

    int ICascadingChangeTracking.ChangeVersion => _version;
    event Action? ICascadingChangeTracking.ChangesAccepted { add => _accepted += value; remove => _accepted -= value; }
}

/// <summary>Base of a tracked state; derived [ChangeTracking] classes add their properties and children.</summary>
public abstract class State<TSelf> : ICascadingChangeTracking where TSelf : State<TSelf>
{
    protected bool __changed;
    protected bool __cascadingChanged;
    private int __changeVersion;
    private Action? __changesAccepted;

    protected void OnPropertyChanging(string propertyName) { }
    protected void OnPropertyChanged(string propertyName) => __changed = true;
    protected virtual bool __IsChanged() => __changed;
    protected virtual void __AcceptChanges() => __cascadingChanged = false;

    public void AcceptChanges()
    {
        __AcceptChanges();
        if (!__changed && !__cascadingChanged) return;
        __changed = __cascadingChanged = false;
        __changeVersion++;
        __changesAccepted?.Invoke();
    }

    bool IChangeTracking.IsChanged => __IsChanged();
    int ICascadingChangeTracking.ChangeVersion => __changeVersion;
    event Action? ICascadingChangeTracking.ChangesAccepted { add => __changesAccepted += value; remove => __changesAccepted -= value; }
}
