namespace Misadex.Web.Components.Tables;

/// <summary>How a <see cref="RowList{TItem}"/> lays its rows out on a phone.</summary>
public enum PhoneLayout
{
    /// <summary>The headings give way to cards, one a row.</summary>
    Cards,

    /// <summary>Each row is drawn compact, in fewer lines.</summary>
    Compact,
}
