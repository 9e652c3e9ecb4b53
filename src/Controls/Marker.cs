using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Misadex.Web.Components.Icons;
namespace Misadex.Web.Components.Controls;

#nullable enable
// A colour-independent status mark: an icon and words, drawn as a pill, a note or a mark.
// Attributes a caller adds land on the root of the rendering; a class merges with the marker's own.
public sealed class Marker : ComponentBase
{
    // Inside a HighFrequencyUse, a pill is drawn as a mark.
    [CascadingParameter] private HighFrequencyUse? HighFrequency { get; set; }

    [Parameter, EditorRequired] public RenderFragment? ChildContent { get; set; }
    [Parameter] public MarkerTone Tone { get; set; }

    [Parameter] public MarkerShape Shape { get; set; }

    // The icon drawn; by default the tone's.
    [Parameter] public Glyph? Glyph { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// The HighFrequencyUse cascade only turns pills into marks; notes and marks stay as they are.
    /// </summary>
    private MarkerShape DrawnShape => Shape == MarkerShape.Pill && HighFrequency != null
        ? MarkerShape.Mark : Shape;

    private IReadOnlyDictionary<string, object>? Attributes =>
        ClassAttributes.With(AdditionalAttributes, $"marker marker--{ShapeModifier} marker--{ToneModifier}");

    /// <summary>
    /// An explicit Glyph overrides the tone's icon, but the tone still sets the colour class.
    /// </summary>
    private Glyph Mark => Glyph ?? Tone switch
    {
        MarkerTone.Positive => Icons.Glyph.Positive,
        MarkerTone.Attention => Icons.Glyph.Attention,
        MarkerTone.Urgent => Icons.Glyph.Failure,
        _ => Icons.Glyph.Neutral,
    };

    private string ShapeModifier => DrawnShape switch
    {
        MarkerShape.Note => "note",
        MarkerShape.Mark => "mark",
        _ => "pill",
    };

    private string ToneModifier => Tone switch
    {
        MarkerTone.Positive => "positive",
        MarkerTone.Attention => "attention",
        MarkerTone.Urgent => "urgent",
        _ => "neutral",
    };

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Only the mark shape wraps its words for the tooltip style and takes a tab stop; pills
        // and notes show the words inline.
        if (DrawnShape == MarkerShape.Mark)
        {
            // A mark is focusable, and its words sit in their own span
            __builder.OpenElement(0, "span");
            __builder.AddMultipleAttributes(1, Attributes);
            __builder.AddAttribute(2, "tabindex", "0");
            __builder.OpenComponent<Icon>(3);
            __builder.AddComponentParameter(4, "Glyph", Mark);
            __builder.CloseComponent();
            __builder.AddMarkupContent(5, "\n        ");
            __builder.OpenElement(6, "span");
            __builder.AddAttribute(7, "class", "marker__words");
            __builder.AddContent(8, ChildContent);
            __builder.CloseElement();
            __builder.CloseElement();
            return;
        }

        __builder.OpenElement(9, "span");
        __builder.AddMultipleAttributes(10, Attributes);
        __builder.OpenComponent<Icon>(11);
        __builder.AddComponentParameter(12, "Glyph", Mark);
        __builder.CloseComponent();
        __builder.AddMarkupContent(13, "\n        ");
        __builder.AddContent(14, ChildContent);
        __builder.CloseElement();
    }
}
