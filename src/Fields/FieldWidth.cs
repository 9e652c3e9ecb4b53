namespace Misadex.Web.Components.Fields;

/// <summary>
/// How wide a field stands in its field area (§21.27).
/// </summary>
public enum FieldWidth
{
    /// <summary>One column of the area, or narrow where a panel narrows its fields.</summary>
    Column,

    /// <summary>Narrower than a column, for a short value.</summary>
    Narrow,

    /// <summary>The whole width of the area.</summary>
    Full,
}
