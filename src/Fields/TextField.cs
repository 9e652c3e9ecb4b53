/*
 * Renders a single-line text input inside a FormField, passing through the base field's label,
 * hint, note, errors, width and edit state. The input takes its attributes from the FieldControl
 * context FormField supplies, and it is read on every keystroke through oninput.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// A single-line text field bound to a <see cref="string"/>, read on input.
/// </summary>
public class TextField : FieldBase<string>
{
    private const string ControlClass = "field-control";

    /// <summary>
    /// A non-string event value is passed on as null.
    /// </summary>
    private Task TypeAsync(ChangeEventArgs typed) => ChangeAsync(typed.Value as string);

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        #pragma warning disable 1998
        __builder.OpenComponent<global::Misadex.Web.Components.Fields.FormField>(0);
        __builder.AddComponentParameter(1, "Change", Change);
        __builder.AddComponentParameter(2, "Label", Label);
        __builder.AddComponentParameter(3, "Hint", Hint);
        __builder.AddComponentParameter(4, "Note", Note);
        __builder.AddComponentParameter(5, "Error", Error);
        __builder.AddComponentParameter(6, "Errors", Errors);
        __builder.AddComponentParameter(7, "Field", Field);
        __builder.AddComponentParameter(8, "Id", ControlId);
        __builder.AddComponentParameter(9, "EditMode", EditMode);
        __builder.AddComponentParameter(10, "Width", EffectiveWidth);
        __builder.AddComponentParameter(11, "DisplayText", DisplayText);
        __builder.AddComponentParameter(12, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Misadex.Web.Components.Fields.FieldControl>)((context) => __builder2 =>
        {
            __builder2.OpenElement(13, "input");
            __builder2.AddAttribute(14, "type", "text");
            // Attributes added later override same-named ones splatted here, so the explicit
            // value, disabled and oninput below win over any the context supplies.
            __builder2.AddMultipleAttributes(15, AttributesFor(context, ControlClass));
            __builder2.AddAttribute(16, "value", Value);
            __builder2.AddAttribute(17, "disabled", Disabled);
            __builder2.AddAttribute(18, "oninput", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.ChangeEventArgs>(this, TypeAsync));
            // Marks value as the attribute oninput updates, so the renderer keeps the typed text
            // rather than resetting it from a stale render.
            __builder2.SetUpdatesAttributeName("value");
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        #pragma warning restore 1998
    }
}
