/*
 * Renders a read-only field by handing everything to FormField with EditMode off. Value becomes
 * the display text, ChildContent the display fragment, and unmatched attributes are forwarded as
 * ValueAttributes. It has no state or events of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Fields;

/// <summary>Shows a field's value that the user does not edit. Additional attributes go to the value.</summary>
public class ValueField : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public string Label { get; set; } = string.Empty;

    [Parameter]
    public string? Value { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public RenderFragment? Hint { get; set; }

    [Parameter]
    public FieldWidth? Width { get; set; }

    /// <summary>
    /// Collects every attribute a caller sets that matches no parameter here, e.g. a class or data-
    /// attribute, into this dictionary.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<FormField>(0);
        __builder.AddComponentParameter(1, "Label", Label);
        __builder.AddComponentParameter(2, "Hint", Hint);
        __builder.AddComponentParameter(3, "Width", Width);
        // Pinned to false, so callers cannot switch this field into editing.
        __builder.AddComponentParameter(4, "EditMode", false);
        __builder.AddComponentParameter(5, "Display", ChildContent);
        __builder.AddComponentParameter(6, "DisplayText", Value);
        __builder.AddComponentParameter(7, "ValueAttributes", AdditionalAttributes);
        __builder.CloseComponent();
    }
}
