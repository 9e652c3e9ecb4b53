namespace Misadex.Web.Components.Fields;

/// <summary>
/// How closely the fields of an area or section stand to one another.
/// </summary>
public enum FieldDensity
{
    /// <summary>With room around each field.</summary>
    Comfortable,

    /// <summary>Closer together.</summary>
    Compact,

    /// <summary>As close as they can stand and still be read.</summary>
    Dense,
}
