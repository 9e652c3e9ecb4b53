namespace Misadex.Application.FormattedText;

/// <summary>How a link that opens in a new tab says so: a glyph beside its words, and words for a reader who hears the page.</summary>
/// <param name="GlyphClass">The class that draws the glyph.</param>
/// <param name="HiddenClass">The class that keeps the words out of sight.</param>
/// <param name="Words">The words that say the link opens in a new tab.</param>
public sealed record NewTabMark(string GlyphClass, string HiddenClass, string Words);
