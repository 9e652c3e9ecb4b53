using Microsoft.AspNetCore.Components;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// A colour in <see cref="FormattedTextField"/>'s two palettes (§21.28): the markup value, and the words
/// for a screen reader.
/// </summary>
/// <param name="Value">
/// The colour written into the markup: a <c>#RRGGBB</c>, lower case, or empty for the "No Colour" and
/// "No Highlight" entries.
/// </param>
/// <param name="Words">The words for a screen reader.</param>
internal sealed record PaletteColour(string Value, string Words);

/// <summary>The two palettes of <see cref="FormattedTextField"/> (§21.28).</summary>
internal static class FormattedTextPalette
{
    /// <summary>
    /// The text colours, in the order they are shown, plus the "No Colour" remover.
    /// </summary>
    public static IReadOnlyList<PaletteColour> TextColours { get; } =
    [
        new("#c00000", "FormattedTextField.Red"),
        new("#a84a0c", "FormattedTextField.Orange"),
        new("#00803c", "FormattedTextField.Green"),
        new("#1f4e9e", "FormattedTextField.Blue"),
        new("#7030a0", "FormattedTextField.Purple"),
        new(string.Empty, "FormattedTextField.NoColour")
    ];

    /// <summary>
    /// The highlight colours, in the order they are shown, plus the "No Highlight" remover.
    /// </summary>
    public static IReadOnlyList<PaletteColour> Highlights { get; } =
    [
        new("#ffff00", "FormattedTextField.Yellow"),
        new("#c6efce", "FormattedTextField.Green"),
        new("#ddebf7", "FormattedTextField.Blue"),
        new("#fcd5e4", "FormattedTextField.Pink"),
        new("#fce4d6", "FormattedTextField.Orange"),
        new(string.Empty, "FormattedTextField.NoHighlight")
    ];
}
