namespace Misadex.Application.FormattedText;

/// <summary>What formatted text may hold: the rest is cleaned out of it (see <see cref="FormattedTextSanitiser"/>).</summary>
public sealed class FormattedTextRules
{
    /// <summary>The elements kept, by their names: by default the formatting the editor's tools make, tables and pictures.</summary>
    public IReadOnlySet<string> Elements { get; init; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "p", "div", "br", "span", "b", "strong", "i", "em", "u", "s", "h3", "h4", "ul", "ol", "li", "blockquote", "code", "pre",
        "a", "img", "table", "thead", "tbody", "tr", "th", "td",
    };

    /// <summary>The style properties kept: by default the text's colour and its highlight.</summary>
    public IReadOnlySet<string> CssProperties { get; init; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "color", "background-color",
    };

    /// <summary>The schemes a link may use: by default those of <see cref="LinkAddress.IsSafe"/>.</summary>
    public IReadOnlyList<string> Schemes { get; init; } = LinkAddress.Schemes;

    /// <summary>The most bytes a picture held in the text may take; a larger one is left out.</summary>
    public long MaxImageBytes { get; init; } = 1024 * 1024;

    /// <summary>Whether the element named is kept.</summary>
    public bool Keeps(string element) => Elements.Contains(element);
}
