namespace Misadex.Web.Components.Fields;

/// <summary>
/// How one line of a list differs from what is stored for it (<see cref="IEditedRecord.LineState"/>).
/// </summary>
public enum LineChange
{
    /// <summary>The line reads as it was stored.</summary>
    Unchanged,

    /// <summary>Nothing was stored for the line: it was added since the record was read.</summary>
    Added,

    /// <summary>The line was stored, and its members no longer read as they did.</summary>
    Changed,
}
