namespace Misadex.Web.Components.Controls;

/// <summary>One paragraph of an entry's text: its pieces as they are written, and whether the whole line is quoted.</summary>
internal sealed record TextLine(IReadOnlyList<TextPiece> Pieces, bool IsQuoted);
