using Misadex.Web.Components.Shortcuts;

namespace Misadex.Web.Components.Shell;

/// <summary>
/// Something that can be done with the record a result names, reached by a shortcut.
/// </summary>
public sealed record RecordSearchAction(KeyCombination Keys, string Words, Func<RecordSearchResult, Task> Act)
{
    /// <summary>
    /// Whether this applies to a result.
    /// </summary>
    /// <remarks>
    /// Null applies it to all of them.
    /// </remarks>
    public Func<RecordSearchResult, bool>? AppliesTo { get; init; }

    /// <summary>
    /// Whether this applies to the record a result names.
    /// </summary>
    public bool AppliesToResult(RecordSearchResult result) =>
        AppliesTo?.Invoke(result) ?? true;
}
