using System.Text.RegularExpressions;

namespace Misadex.Web.Components.Controls;

/// <summary>How one part of an entry's text becomes something a reader can follow: the part <see cref="Pattern" /> matches is shown as a link to <see cref="Href" />.</summary>
/// <param name="Pattern">What part of the text becomes a link.</param>
/// <param name="Href">The link's address for a match.</param>
public sealed record TextLinkRule(Regex Pattern, Func<Match, string> Href)
{
    /// <summary>Whether the link opens in a new tab.</summary>
    public bool OpensInNewTab { get; init; }

    /// <summary>What the matched part reads as.</summary>
    public Func<Match, string>? Words { get; init; }
}
