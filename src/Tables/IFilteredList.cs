namespace Misadex.Web.Components.Tables;

/// <summary>
/// A list that a <see cref="SharedListFilter"/> filters: the filter counts its rows and tells it when
/// the text typed has changed.
/// </summary>
internal interface IFilteredList
{
    /// <summary>How many rows the filter leaves shown.</summary>
    int RowsShown { get; }

    /// <summary>How many rows there are in all.</summary>
    int RowsInAll { get; }

    /// <summary>The text typed into the filter has changed.</summary>
    void FilterChanged();
}
