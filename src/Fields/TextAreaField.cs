/*
 * Renders a multi-line text field. A FormField shell receives the base field's label, hint, note,
 * errors, width and edit state, and hands back a FieldControl context from which the textarea
 * takes its attributes. Each keystroke raises oninput, which passes the typed string to
 * ChangeAsync.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// A multi-line text field bound to a <see cref="string"/>, read on input, on a <c>textarea</c>.
/// </summary>
public class TextAreaField : FieldBase<string>
{
    private const string ControlClass = "field-control";

    /// <summary>
    /// A text area is full width.
    /// </summary>
    protected override FieldWidth KindWidth => FieldWidth.Full;

    /// <summary>
    /// An event value that is not a string reaches ChangeAsync as null, because the as cast yields
    /// null rather than throwing.
    /// </summary>
    private Task TypeAsync(ChangeEventArgs typed) => ChangeAsync(typed.Value as string);

    protected override bool ShowsTheirs => false;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        #pragma warning disable 1998
        // The sequence numbers are fixed literals so the renderer can match frames between
        // renders, so any new builder call needs its own unused number.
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
            __builder2.OpenElement(13, "textarea");
            __builder2.AddMultipleAttributes(14, AttributesFor(context, ControlClass));
            __builder2.AddAttribute(15, "value", Value);
            __builder2.AddAttribute(16, "disabled", Disabled);
            __builder2.AddAttribute(17, "oninput", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.ChangeEventArgs>(this, TypeAsync));
            // Pairs the oninput handler with the value attribute, as Blazor's two-way binding
            // does, so text the browser already shows is not overwritten by an older render.
            __builder2.SetUpdatesAttributeName("value");
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        #pragma warning restore 1998
    }
}
