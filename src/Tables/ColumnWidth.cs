namespace Misadex.Web.Components.Tables;

/// <summary>The width a <see cref="RowListColumn{TItem}"/> asks for.</summary>
public enum ColumnWidth
{
    /// <summary>Room for a short word or a mark.</summary>
    Narrow,

    /// <summary>Room for a name or a date.</summary>
    Medium,

    /// <summary>Room for a line of text.</summary>
    Wide,

    /// <summary>Room for a figure.</summary>
    Figure,
}
