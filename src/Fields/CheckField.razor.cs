using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// A yes-or-no answer as <c>FormField</c>: the <c>bool</c> counterpart of <c>TextField</c>.
/// <para>
/// The control is a checkbox with the role of a switch. A track beside it shows the position, and the state's word stands next
/// to the track. The word is hidden from assistive technology, which reads the switch's own state instead.
/// </para>
/// </summary>
public class CheckField : FieldBase<bool>
{
    /// <summary>The control's own class.</summary>
    private const string ControlClass = "field-toggle__input";

    /// <summary>
    /// <c>field__shown--toggle</c>: the class of the shown value for this component.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, object> ShownAttributes =
        new Dictionary<string, object> { ["class"] = "field__shown--toggle" };

    /// <summary>
    /// The shown value reads as the localized yes or no, never as true or false.
    /// </summary>
    protected override string TextOf(bool value) => Text[value ? "Fields.Yes" : "Fields.No"];

    /// <summary>
    /// Blazor hands a checkbox's change as a bool in Value; anything that is not a bool, including
    /// null, is taken as unchecked.
    /// </summary>
    private Task CheckAsync(ChangeEventArgs checkedOrNot)
    {
        // Equal to "value is true": a missing or non-bool value becomes false rather than
        // throwing.
        return ChangeAsync(checkedOrNot.Value is bool answer && answer);
    }

    [Inject]
    private IStringLocalizer<Components.Localization.ComponentText> Text { get; set; } = default!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Marks the field as the narrow kind for everything inside it.
        __builder.OpenComponent<CascadingValue<bool>>(0);
        // IsFixed with a constant true means the value never changes, so descendants are not
        // re-rendered when this field re-renders.
        __builder.AddComponentParameter(1, nameof(CascadingValue<bool>.Name), "Misadex.Fields.NarrowKind");
        __builder.AddComponentParameter(2, nameof(CascadingValue<bool>.Value), true);
        __builder.AddComponentParameter(3, nameof(CascadingValue<bool>.IsFixed), true);
        __builder.AddComponentParameter(4, nameof(CascadingValue<bool>.ChildContent),
            (RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
            {
                __builder2.OpenComponent<FormField>(5);
                __builder2.AddComponentParameter(6, nameof(FormField.Change), Change);
                __builder2.AddComponentParameter(7, nameof(FormField.Label), Label);
                __builder2.AddComponentParameter(8, nameof(FormField.Hint), Hint);
                __builder2.AddComponentParameter(9, nameof(FormField.Note), Note);
                __builder2.AddComponentParameter(10, nameof(FormField.Error), Error);
                __builder2.AddComponentParameter(11, nameof(FormField.Errors), Errors);
                __builder2.AddComponentParameter(12, nameof(FormField.Field), Field);
                __builder2.AddComponentParameter(13, nameof(FormField.Id), ControlId);
                __builder2.AddComponentParameter(14, nameof(FormField.EditMode), EditMode);
                __builder2.AddComponentParameter(15, nameof(FormField.Width), EffectiveWidth);
                __builder2.AddComponentParameter(16, nameof(FormField.DisplayText), DisplayText);
                // Passed as one static dictionary, so every CheckField shares the same instance
                // and it must never be mutated.
                __builder2.AddComponentParameter(17, nameof(FormField.ValueAttributes), ShownAttributes);
                __builder2.AddAttribute(18, nameof(FormField.ChildContent), (RenderFragment<FieldControl>)((context) => (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) =>
                {
                    __builder3.OpenElement(19, "span");
                    __builder3.AddAttribute(20, "class", "field-toggle");
                    __builder3.OpenElement(21, "input");
                    __builder3.AddAttribute(22, "type", "checkbox");

                    // The page's own attributes, with the control's own class.
                    __builder3.AddMultipleAttributes(23, AttributesFor(context, ControlClass));
                    __builder3.AddAttribute(24, "role", "switch"); // A toggle is a switch (WAI-ARIA 1.2).
                    // Value is the bool itself; Blazor renders checked only when it is true.
                    __builder3.AddAttribute(25, "checked", Value);
                    __builder3.AddAttribute(26, "disabled", Disabled);
                    __builder3.AddAttribute(27, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, CheckAsync));
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(28, "\n            ");

                    // The track and thumb are drawing only, hidden from assistive technology; the
                    // switch role and checked state carry the meaning.
                    __builder3.AddMarkupContent(29, "<span class=\"field-toggle__track\" aria-hidden=\"true\"><span class=\"field-toggle__thumb\"></span></span>\n            ");

                    // The state's word beside the track, hidden from assistive technology: the switch's own state is read instead.
                    __builder3.OpenElement(30, "span");
                    __builder3.AddAttribute(31, "class", "field-toggle__state");
                    __builder3.AddAttribute(32, "aria-hidden", "true");
                    // DisplayText is what TextOf gives, so the word matches the shown value
                    // outside edit mode.
                    __builder3.AddContent(33, DisplayText);
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }));

                __builder2.CloseComponent();
            }));
        __builder.CloseComponent();
    }
}
