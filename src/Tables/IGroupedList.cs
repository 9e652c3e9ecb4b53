namespace Misadex.Web.Components.Tables;

/// <summary>A list inside a <see cref="ListGroup"/>, which reads it for its subtotals and its hiding.</summary>
internal interface IGroupedList
{
    /// <summary>Whether the filter in force has left the list with no rows, so its group is hidden.</summary>
    bool HidesItsGroup { get; }

    /// <summary>The text typed into the list's filter; empty where it has none.</summary>
    string FilterTyped { get; }

    /// <summary>The rows the list shows now.</summary>
    IEnumerable<object> RowsShownObjects { get; }
}
