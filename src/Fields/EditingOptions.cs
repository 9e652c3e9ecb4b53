namespace Misadex.Web.Components.Fields;

/// <summary>
/// What a field asks of a person who has changed its value.
/// </summary>
public sealed class EditingOptions
{
    /// <summary>
    /// Whether undoing a change asks before it is done. Off by default.
    /// </summary>
    public bool UndoChangesAsks { get; set; } = false;
}
