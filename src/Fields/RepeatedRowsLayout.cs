namespace Misadex.Web.Components.Fields;

/// <summary>
/// How a <see cref="RepeatedRows{TItem}"/> lays out its rows.
/// </summary>
public enum RepeatedRowsLayout
{
    /// <summary>One row under another, each with its controls.</summary>
    Rows,

    /// <summary>Each row on a sheet of its own, under a band with its place, summary and controls.</summary>
    Sheets,

    /// <summary>The rows as the lines of a table, one field a cell.</summary>
    Table,
}
