namespace Misadex.Application.FormattedText;

/// <summary>A passage of a text that is shown as a link.</summary>
/// <param name="Start">Where the passage starts in the text.</param>
/// <param name="Length">How long the passage is.</param>
/// <param name="Href">Where the link leads.</param>
/// <param name="Words">What the link reads as, in place of the passage; null for the passage itself.</param>
/// <param name="OpensInNewTab">Whether the link opens in a new tab.</param>
public sealed record TextLink(int Start, int Length, string Href, string? Words, bool OpensInNewTab);
