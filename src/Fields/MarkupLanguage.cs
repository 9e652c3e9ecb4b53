namespace Misadex.Web.Components.Fields;

/// <summary>
/// The language a <see cref="MarkupField"/> edits.
/// </summary>
public enum MarkupLanguage
{
    /// <summary>HTML, with its tags and attributes completed.</summary>
    Html,

    /// <summary>Plain text.</summary>
    Plain,
}
