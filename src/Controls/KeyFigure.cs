using Misadex.Application.Dates;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
namespace Misadex.Web.Components.Controls;

#nullable enable
// One number a screen wants read, in a row of KeyFigures: a Value beside its Unit, a Duration, or a
// Text, with an optional tone, link, icon and chart. In a Compact row it is a lamp: the icon and the
// figure, with the label, the comparison and the tone's words in a tooltip.
public sealed class KeyFigure : ComponentBase
{
    // The colour-independent mark a toned figure carries: an icon and words, as a Marker's mark.
    private const string ToneClasses = "marker marker--mark key-figure__tone";

    [Parameter, EditorRequired]
    public string Label { get; set; } = string.Empty;

    // A bare number, written with Decimals decimals and beside its Unit
    [Parameter] public decimal? Value { get; set; }

    // A length of time, written as a SmartDuration
    [Parameter] public TimeSpan? Duration { get; set; }

    // A figure that is no number at all, written as given
    [Parameter] public string? Text { get; set; }

    [Parameter] public int Decimals { get; set; }

    // The unit a Value is read in; a Duration or a Text takes none
    [Parameter] public string? Unit { get; set; }

    // A comparison shown with the figure, and in a compact figure's tooltip
    [Parameter] public string? Comparison { get; set; }

    // A figure that is a link to another page: without a Chart the whole tile is the link, with one
    // the label is.
    [Parameter] public string? Href { get; set; }

    // The icon shown beside the words; a compact figure needs one
    [Parameter] public Glyph? Glyph { get; set; }

    // The tone's mark; a toned figure needs ToneWords
    [Parameter] public KeyFigureTone Tone { get; set; }
    // The tone's words, beside its mark, so the tone is never told by colour alone
    [Parameter] public string? ToneWords { get; set; }

    // What fills the tile under the label and the figure
    [Parameter] public RenderFragment? Chart { get; set; }

    // Attributes that land on the key figure's own element; a class merges with the figure's own
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    // A lamp among compact key figures
    [Parameter] public bool Lamp { get; set; }

    // The row it stands in: a key figure is beside its siblings, never on its own
    [CascadingParameter] private KeyFigures? Row { get; set; }

    // The figure as written: the text, the duration or the number, or the neutral dash for none
    private string Written =>
        !string.IsNullOrWhiteSpace(Text)
            ? Text!
            : Duration is TimeSpan duration
                ? SmartDuration.Write(duration)
                : Value is decimal value
                    ? FigureFormat.Figure(value, Decimals)
                    : FigureFormat.NoValue;

    /// <summary>
    /// Any tone but Neutral demands ToneWords, as OnParametersSet enforces.
    /// </summary>
    private bool IsToned => Tone != KeyFigureTone.Neutral;

    private bool IsCompact => Row?.Compact == true;

    // Without a chart the figure is always written, as the dash at worst; with one, only what was given
    private bool HasFigure => Chart == null || Value != null || Duration != null || Text != null;

    /// <summary>
    /// True only for a linked tile without a chart: then the whole tile is an anchor and nothing
    /// inside it is focusable on its own.
    /// </summary>
    private bool IsOneLink => Href != null && Chart == null;

    private IReadOnlyDictionary<string, object>? Attributes =>
        ClassAttributes.With(AdditionalAttributes, Classes);

    /// <summary>
    /// Compact figures get only the compact, lamp and tone classes; chart and glyph modifiers apply
    /// to tiles, and chart wins over glyph.
    /// </summary>
    private string Classes
    {
        get
        {
            if (IsCompact)
            {
                string classes = Lamp ? "key-figure key-figure--compact key-figure--lamp"
                    : "key-figure key-figure--compact";
                return IsToned ? classes + " key-figure--toned key-figure--" + ToneModifier : classes;
            }

            string tile = IsOneLink ? "key-figure key-figure--link" : "key-figure";
            tile = Chart != null ? tile + " key-figure--chart"
                : Glyph != null ? tile + " key-figure--glyph" : tile;
            return IsToned ? tile + " key-figure--toned key-figure--" + ToneModifier : tile;
        }
    }

    private string ToneModifier => Tone switch
    {
        KeyFigureTone.Info => "info",
        KeyFigureTone.Ok => "ok",
        KeyFigureTone.Warning => "warning",
        KeyFigureTone.Danger => "danger",
        _ => "neutral",
    };

    /// <summary>
    /// Neutral never reaches here since the mark is only drawn when toned; Danger and any other
    /// tone fall to the failure icon.
    /// </summary>
    private Glyph ToneMark => Tone switch
    {
        KeyFigureTone.Info => Icons.Glyph.Information,
        KeyFigureTone.Ok => Icons.Glyph.Positive,
        KeyFigureTone.Warning => Icons.Glyph.Attention,
        _ => Icons.Glyph.Failure,
    };

    /// <summary>
    /// Rules are checked in order, and the first broken one throws, so a figure breaking several
    /// reports only the earliest.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (string.IsNullOrWhiteSpace(Label))
            throw new InvalidOperationException("A key figure says what it is: give it a Label. A figure " +
                "without its word is a number nobody can read.");
        // The row is the cascade that says whether the figure is compact; without it IsCompact
        // would silently be false.
        if (Row == null)
            throw new InvalidOperationException("A key figure stands in a row of them: declare it inside " +
                "KeyFigures, which lays the tiles out.");
        if (Lamp && !IsCompact)
            throw new InvalidOperationException("A lamp stands among compact key figures: put it in a " +
                "KeyFigures row that is Compact, or give it no Lamp.");
        if (IsCompact)
        {
            // Relied on by the compact rendering, which dereferences Glyph with !.
            if (Glyph == null)
                throw new InvalidOperationException("A compact key figure shows its icon and its "
                    + "figure, and its label only as a tooltip: give it a Glyph, which is what tells "
                    + "it from the tiles beside it.");
        }
        if (IsCompact)
        {
            if (Chart != null || Href != null)
                throw new InvalidOperationException("A compact key figure is a lamp, read and not "
                    + "followed, with no room for a chart: give it no Chart and no Href, "
                    + "or put it in a row that is not Compact.");
        }
        if (IsToned && string.IsNullOrWhiteSpace(ToneWords))
            throw new InvalidOperationException("A key figure's tone is said by a mark whose words are " +
                "ToneWords: a toned key figure needs ToneWords, so its tone is never told by colour alone.");
        // At most one of Value, Duration and Text may be set; Written takes Text first, then
        // Duration, then Value.
        if (Duration != null && Value != null)
            throw new InvalidOperationException("A key figure is a Value or a Duration, not both: give the " +
                "one the figure is.");
        if (Text != null && (Value != null || Duration != null))
            throw new InvalidOperationException("A key figure is a Value, a Duration or a Text, only one: " +
                "give the one the figure is.");
        if (Text != null && !string.IsNullOrWhiteSpace(Unit))
            throw new InvalidOperationException("A key figure's Text says the figure in words, in 35 days, " +
                "and needs no Unit: give it none.");
        if (Duration != null && !string.IsNullOrWhiteSpace(Unit))
            throw new InvalidOperationException("A key figure's Duration is written in hours and " +
                "minutes, 26:30, and the colon says the unit: give it no Unit.");
        // With a chart and no figure nothing is written, so a Unit or a tone would have no place
        // to appear.
        if (!HasFigure && (IsToned || !string.IsNullOrWhiteSpace(Unit)))
            throw new InvalidOperationException("A key figure whose chart is its figure has no figure " +
                "for a Unit or a Tone to belong to: give it a Value, a Duration or a Text, or leave both out.");
        // Decimals is validated here rather than when the figure is written.
        FigureFormat.RefuseThreeDecimals(Decimals, "A key figure");
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "li");
        __builder.AddAttribute(1, "class", "key-figures__item");

        if (IsCompact)
        {
            // A lamp: the icon and the figure are the whole of it; the label rides the tooltip, and
            // the tile is focusable so a tab reaches it.
            __builder.OpenElement(2, "div");
            __builder.AddMultipleAttributes(3, Attributes);
            // The lamp is a div with no link, so tabindex is what lets a keyboard user reach it
            // and see the tooltip.
            __builder.AddAttribute(4, "tabindex", "0");
            __builder.OpenElement(5, "span");
            __builder.AddAttribute(6, "class", "key-figure__tip");
            __builder.OpenElement(7, "span");
            __builder.AddAttribute(8, "class", "key-figure__tip-line");
            __builder.AddContent(9, Label);
            __builder.CloseElement();
            if (!string.IsNullOrWhiteSpace(Comparison))
            {
                __builder.AddContent(10, " ");
                __builder.OpenElement(11, "span");
                __builder.AddAttribute(12, "class", "key-figure__tip-line");
                __builder.AddContent(13, Comparison);
                __builder.CloseElement();
            }
            if (IsToned)
            {
                __builder.AddContent(14, " ");
                __builder.OpenElement(15, "span");
                __builder.AddAttribute(16, "class", "key-figure__tip-line");
                __builder.AddContent(17, ToneWords);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(18, "\n            ");
            __builder.OpenElement(19, "span");
            __builder.AddAttribute(20, "class", "key-figure__glyph");
            __builder.OpenComponent<Icon>(21);
            __builder.AddComponentParameter(22, "Glyph", Glyph!.Value);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(23, "\n            ");
            __builder.AddContent(24, " ");
            __builder.AddMarkupContent(25, "\n            ");
            __builder.OpenElement(26, "span");
            __builder.AddAttribute(27, "class", "key-figure__figure");
            __builder.AddContent(28, Written);
            // Only a Value shows its Unit; the rules above already forbid a Unit beside a Duration
            // or a Text.
            if (Value != null && !string.IsNullOrWhiteSpace(Unit))
            {
                __builder.OpenElement(29, "span");
                __builder.AddAttribute(30, "class", "key-figure__unit");
                __builder.AddContent(31, Unit);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (Chart != null)
        {
            // The label and the figure are grouped so the figure gets its own line over the chart
            __builder.OpenElement(32, "div");
            __builder.AddMultipleAttributes(33, Attributes);
            __builder.OpenElement(34, "div");
            __builder.AddAttribute(35, "class", Glyph == null ? "key-figure__head" : "key-figure__head key-figure__head--glyph");
            __builder.AddContent(36, Content);
            __builder.CloseElement();
            __builder.AddMarkupContent(37, "\n            ");
            __builder.OpenElement(38, "div");
            __builder.AddAttribute(39, "class", "key-figure__chart");
            __builder.AddContent(40, Chart);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (Href == null)
        {
            __builder.OpenElement(41, "div");
            __builder.AddMultipleAttributes(42, Attributes);
            __builder.AddContent(43, Content);
            __builder.CloseElement();
        }
        else
        {
            // The whole tile is the link
            __builder.OpenElement(44, "a");
            __builder.AddMultipleAttributes(45, Attributes);
            __builder.AddAttribute(46, "href", Href);
            __builder.AddContent(47, Content);
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }

    // The words, with the icon beside them when there is one
    private RenderFragment Content => Glyph is Glyph glyph
        ? box =>
        {
            box.AddMarkupContent(48, "\n        ");
            box.OpenElement(49, "span");
            box.AddAttribute(50, "class", "key-figure__words");
            box.AddContent(51, Words);
            box.CloseElement();
            box.AddMarkupContent(52, "\n        ");
            box.OpenElement(53, "span");
            box.AddAttribute(54, "class", "key-figure__glyph");
            box.OpenComponent<Icon>(55);
            box.AddComponentParameter(56, "Glyph", glyph);
            box.CloseComponent();
            box.CloseElement();
            box.AddMarkupContent(57, "\n    ");
        }
        : Words;

    // The label, the figure with its unit and tone mark, and the comparison. A linked figure with a
    // chart writes its label as the link; a linked tile shows the open indicator after the label.
    private RenderFragment Words => __builder =>
    {
        __builder.AddMarkupContent(58, "\n        ");
        __builder.OpenElement(59, "span");
        __builder.AddAttribute(60, "class", "key-figure__label");
        // With a chart the tile is not an anchor, so the label alone carries the link; without one
        // the outer anchor does and the label only shows the open icon.
        if (Href != null && Chart != null)
        {
            __builder.OpenElement(61, "a");
            __builder.AddAttribute(62, "class", "key-figure__link");
            __builder.AddAttribute(63, "href", Href);
            __builder.AddContent(64, Label);
            __builder.AddContent(65, " ");
            __builder.OpenComponent<Icon>(66);
            __builder.AddComponentParameter(67, "Glyph", Icons.Glyph.Opens);
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        else
        {
            __builder.AddContent(68, Label);
            if (Href != null)
            {
                __builder.OpenComponent<Icon>(69);
                __builder.AddComponentParameter(70, "Glyph", Icons.Glyph.Opens);
                __builder.CloseComponent();
            }
        }
        __builder.CloseElement();
        // False only when a chart stands in for the figure and no figure was given.
        if (HasFigure)
        {
            __builder.AddContent(71, " ");
            __builder.OpenElement(72, "span");
            __builder.AddAttribute(73, "class", "key-figure__figure");
            __builder.AddContent(74, Written);
            if (Value != null && !string.IsNullOrWhiteSpace(Unit))
            {
                __builder.OpenElement(75, "span");
                __builder.AddAttribute(76, "class", "key-figure__unit");
                __builder.AddContent(77, Unit);
                __builder.CloseElement();
            }
            if (IsToned)
            {
                __builder.OpenElement(78, "span");
                __builder.AddAttribute(79, "class", ToneClasses);
                // Inside an anchor a second tab stop would nest focus in the link, so the mark is
                // focusable only when the tile is not one link; null drops the attribute.
                __builder.AddAttribute(80, "tabindex", IsOneLink ? null : "0");
                __builder.OpenComponent<Icon>(81);
                __builder.AddComponentParameter(82, "Glyph", ToneMark);
                __builder.CloseComponent();
                __builder.AddMarkupContent(83, "\n                        ");
                __builder.OpenElement(84, "span");
                __builder.AddAttribute(85, "class", "marker__words");
                __builder.AddContent(86, ToneWords);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(Comparison))
        {
            __builder.OpenElement(87, "span");
            __builder.AddAttribute(88, "class", "key-figure__comparison");
            __builder.AddContent(89, Comparison);
            __builder.CloseElement();
        }
    };
}
