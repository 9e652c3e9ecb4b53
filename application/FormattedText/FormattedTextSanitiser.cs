using System.Text.RegularExpressions;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using Ganss.Xss;

namespace Misadex.Application.FormattedText;

/// <summary>
/// Cleans formatted text, the HTML a person writes, of all that its <see cref="FormattedTextRules"/> do not keep, so that it
/// can be kept and shown without running anything. The cleaning is HtmlSanitizer's.
/// </summary>
public sealed partial class FormattedTextSanitiser
{
    private readonly HtmlSanitizer keeping;
    private readonly HtmlSanitizer withoutColours;

    /// <summary>A sanitiser with the rules as they are by default.</summary>
    public static FormattedTextSanitiser Default { get; } = new(new FormattedTextRules());

    /// <summary>A sanitiser that keeps what <paramref name="rules"/> keep.</summary>
    public FormattedTextSanitiser(FormattedTextRules rules)
    {
        ArgumentNullException.ThrowIfNull(rules);
        Rules = rules;
        keeping = Cleaner(rules.CssProperties);
        withoutColours = Cleaner(rules.CssProperties.Where(property => !property.EndsWith("color", StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>What this sanitiser keeps.</summary>
    public FormattedTextRules Rules { get; }

    /// <summary>The text with everything the rules do not keep taken out: as it is kept.</summary>
    public string Sanitise(string? html) => keeping.Sanitize(html ?? "");

    /// <summary>
    /// The text cleaned as <see cref="Sanitise"/> cleans it, then made ready to be shown: the passages that
    /// <see cref="FormattedTextShowing.Links"/> finds become links, a link to a web address opens in a new tab and is marked so,
    /// and the colours stay only where <see cref="FormattedTextShowing.ColoursAsProperties"/> asks.
    /// </summary>
    public string SanitiseForShowing(string? html, FormattedTextShowing showing)
    {
        ArgumentNullException.ThrowIfNull(showing);
        using IHtmlDocument document = (showing.ColoursAsProperties ? keeping : withoutColours).SanitizeDom(html ?? "");
        IHtmlElement body = document.Body!;

        foreach (IElement link in body.QuerySelectorAll("a[href]").ToList())
        {
            if (WebAddress().IsMatch(link.GetAttribute("href")!))
            {
                OpensInNewTab(document, link, showing.NewTabMark);
            }
        }

        if (showing.Links is { } links)
        {
            foreach (IText text in body.Descendants<IText>().Where(text => text.ParentElement?.Closest("a") is null).ToList())
            {
                Linked(document, text, links(text.Data), showing.NewTabMark);
            }
        }

        return body.InnerHtml;
    }

    private HtmlSanitizer Cleaner(IEnumerable<string> cssProperties)
    {
        var cleaner = new HtmlSanitizer(new HtmlSanitizerOptions
        {
            AllowedTags = new HashSet<string>(Rules.Elements, StringComparer.OrdinalIgnoreCase),
            AllowedAttributes = new HashSet<string>(["href", "src", "alt", "title", "colspan", "rowspan", "style"], StringComparer.OrdinalIgnoreCase),
            AllowedCssProperties = new HashSet<string>(cssProperties, StringComparer.OrdinalIgnoreCase),
            // "data" is let through only for the pictures; FilterUrl takes it from anything else.
            AllowedSchemes = new HashSet<string>([.. Rules.Schemes, "data"], StringComparer.OrdinalIgnoreCase),
            UriAttributes = new HashSet<string>(["href", "src"], StringComparer.OrdinalIgnoreCase),
        })
        {
            // An element that is not kept leaves its text behind, but a script or a style leaves nothing.
            KeepChildNodes = true,
        };
        cleaner.RemovingTag += (_, removing) =>
        {
            if (removing.Tag.LocalName is "script" or "style" or "template" or "noscript" or "iframe" or "object")
            {
                removing.Tag.InnerHtml = "";
            }
        };
        cleaner.FilterUrl += (_, filtering) =>
        {
            bool picture = filtering.Tag.LocalName == "img";
            bool data = filtering.OriginalUrl.TrimStart().StartsWith("data:", StringComparison.OrdinalIgnoreCase);
            if (picture ? !IsPicture(filtering.OriginalUrl) : data)
            {
                filtering.SanitizedUrl = null;
            }
        };
        // A picture whose source is gone shows nothing, so it goes too.
        cleaner.PostProcessDom += (_, processed) =>
        {
            foreach (IElement picture in processed.Document.QuerySelectorAll("img:not([src])").ToList())
            {
                picture.Remove();
            }
        };
        return cleaner;
    }

    /// <summary>Whether the address holds a picture, in base64, of no more bytes than the rules allow.</summary>
    private bool IsPicture(string address) =>
        Picture().Match(address.Trim()) is { Success: true } picture
        && picture.Groups["data"].Length / 4L * 3 <= Rules.MaxImageBytes;

    private static void Linked(IHtmlDocument document, IText text, IReadOnlyList<TextLink> links, NewTabMark? mark)
    {
        string data = text.Data;
        List<INode> pieces = [];
        int at = 0;
        foreach (TextLink found in links.OrderBy(link => link.Start))
        {
            if (found.Start < at || found.Length <= 0 || found.Start + found.Length > data.Length || !LinkAddress.IsSafe(found.Href))
            {
                continue;
            }
            if (found.Start > at)
            {
                pieces.Add(document.CreateTextNode(data[at..found.Start]));
            }
            IElement link = document.CreateElement("a");
            link.SetAttribute("href", found.Href);
            link.TextContent = found.Words ?? data.Substring(found.Start, found.Length);
            if (found.OpensInNewTab)
            {
                OpensInNewTab(document, link, mark);
            }
            pieces.Add(link);
            at = found.Start + found.Length;
        }

        if (pieces.Count == 0)
        {
            return;
        }
        if (at < data.Length)
        {
            pieces.Add(document.CreateTextNode(data[at..]));
        }
        text.Replace([.. pieces]);
    }

    private static void OpensInNewTab(IHtmlDocument document, IElement link, NewTabMark? mark)
    {
        link.SetAttribute("target", "_blank");
        // noopener keeps the new tab from reaching this page; noreferrer keeps this address out of its request.
        link.SetAttribute("rel", "noopener noreferrer");
        if (mark is null)
        {
            return;
        }
        IElement glyph = document.CreateElement("i");
        glyph.SetAttribute("class", mark.GlyphClass);
        glyph.SetAttribute("aria-hidden", "true");
        IElement words = document.CreateElement("span");
        words.SetAttribute("class", mark.HiddenClass);
        words.TextContent = $" ({mark.Words})";
        link.Append(glyph, words);
    }

    [GeneratedRegex(@"^https?://", RegexOptions.IgnoreCase)]
    private static partial Regex WebAddress();

    [GeneratedRegex(@"^data:image/(?:png|jpeg|gif|webp);base64,(?<data>[A-Za-z0-9+/=\s]*)$", RegexOptions.IgnoreCase)]
    private static partial Regex Picture();
}
