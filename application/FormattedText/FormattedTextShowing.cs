namespace Misadex.Application.FormattedText;

/// <summary>How formatted text is shown, beyond being cleaned: see <see cref="FormattedTextSanitiser.SanitiseForShowing"/>.</summary>
public sealed class FormattedTextShowing
{
    /// <summary>The passages of a run of text that become links, where the text is not a link already.</summary>
    public Func<string, IReadOnlyList<TextLink>>? Links { get; init; }

    /// <summary>How a link that opens in a new tab says so; unmarked where null.</summary>
    public NewTabMark? NewTabMark { get; init; }

    /// <summary>Whether the text's colours are shown, as the style properties the rules keep; without, they are left out.</summary>
    public bool ColoursAsProperties { get; init; }
}
