using Misadex.Web.Components.Fields;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// Tracks the fields whose values are still waiting to be converted, so a control can tell whether
/// any of them is still behind and wait for them to catch up.
/// </summary>
public sealed class PendingValues
{
    private readonly List<IPendingValue> fields = [];

    /// <summary>
    /// Raised each time one of the stamped fields comes out of pending.
    /// </summary>
    public event Action? Changed;

    /// <summary>
    /// Whether any of the stamped fields is still waiting to convert against its sibling, so has
    /// not yet told its own value about its own unit.
    /// </summary>
    public bool IsAnyBehind => fields.Any(each => each.IsBehind);

    /// <summary>Completes when every stamped field has caught up with its sibling.</summary>
    public Task SettleAsync()
    {
        // Only the fields behind at this moment are waited for, and the list is copied first, so a
        // field that registers or unregisters while this runs is not seen.
        return Task.WhenAll(fields.Where(each => each.IsBehind).Select(each => each.CatchUpAsync()).ToList());
    }

    /// <summary>
    /// Nothing stops the same field being added twice; it would then have to be removed twice.
    /// </summary>
    internal void Register(IPendingValue field)
    {
        fields.Add(field);
    }

    internal void Unregister(IPendingValue field)
    {
        fields.Remove(field);
        // A field going away may be the last one behind, so listeners are told just as when a
        // field catches up.
        Changed?.Invoke();
    }

    internal void Notify()
    {
        Changed?.Invoke();
    }
}
