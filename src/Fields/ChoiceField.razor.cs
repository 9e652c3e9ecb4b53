using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// Which option of a closed set: the <c>select</c> counterpart of <c>TextField</c>, rendered inside the same
/// <see cref="FormField"/> with its <see cref="DisplayText"/>.
/// </summary>
/// <remarks>
/// Options are values, and the <c>select</c> keeps each one as the string in its <c>value</c> attribute. Coming back to .NET is by
/// match: the change event's string is compared with the key of each option. The empty choice holds the empty string.
/// </remarks>
public class ChoiceField<TValue> : FieldBase<TValue>
{
    /// <summary>
    /// <c>field-control</c>: the control's own class.
    /// </summary>
    private const string ControlClass = "field-control";

    /// <summary>The choice with no value at all — <see cref="NoChoice"/>'s option.</summary>
    private const string NoChoiceKey = "";

    /// <summary>
    /// Any value whose key is empty is shown with NoChoice, which assumes NoChoice is set whenever
    /// such a value can arise; OnParametersSet refuses NoChoice only for kinds with no empty
    /// choice.
    /// </summary>
    protected override string TextOf(TValue value) =>
        KeyOf(value) == NoChoiceKey ? NoChoice! : OptionText(value);

    /// <summary>
    /// The word for the empty option, which is listed first under the empty key. Null leaves the option out.
    /// <para>
    /// Kinds that cannot hold an empty choice refuse this parameter
    /// (<see cref="Choices.RefuseNoChoiceWithoutNone{TValue}"/>).
    /// </para>
    /// </summary>
    [Parameter]
    public string? NoChoice { get; set; }

    /// <summary>
    /// Checked on every parameter set, not just the first, so a NoChoice handed later is refused
    /// too.
    /// </summary>
    protected override void OnParametersSet() =>
        Choices.RefuseNoChoiceWithoutNone<TValue>(NoChoice, "choice field");

    /// <summary>
    /// The option's key: the value the <c>select</c> carries for it.
    /// </summary>
    private static string KeyOf(TValue value) => Choices.KeyOf(value);

    /// <summary>
    /// Hands a pick to the change as the option whose key matches. The empty key, or a key that names no option, changes to the
    /// default value.
    /// </summary>
    private Task ChooseAsync(ChangeEventArgs chosen)
    {
        // A null or non-string value counts as the empty key.
        var key = chosen.Value as string ?? NoChoiceKey;
        foreach (var option in Options)
        {
            // The first option with a matching key wins, so two options with the same key can
            // never both be picked; the later one is unreachable.
            if (KeyOf(option) == key)
            {
                return ChangeAsync(option);
            }
        }

        // A key matching no option, the empty key included, becomes default(TValue): null for
        // reference and nullable kinds, zero or false for others.
        return ChangeAsync(default!);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<FormField>(0);
        __builder.AddComponentParameter(1, nameof(FormField.Change), Change);
        __builder.AddComponentParameter(2, nameof(FormField.Label), Label);
        __builder.AddComponentParameter(3, nameof(FormField.Hint), Hint);
        __builder.AddComponentParameter(4, nameof(FormField.Note), Note);
        __builder.AddComponentParameter(5, nameof(FormField.Error), Error);
        __builder.AddComponentParameter(6, nameof(FormField.Errors), Errors);
        __builder.AddComponentParameter(7, nameof(FormField.Field), Field);
        __builder.AddComponentParameter(8, nameof(FormField.Id), ControlId);
        __builder.AddComponentParameter(9, nameof(FormField.EditMode), EditMode);
        __builder.AddComponentParameter(10, nameof(FormField.Width), EffectiveWidth);
        __builder.AddComponentParameter(11, nameof(FormField.DisplayText), DisplayText);

        __builder.AddAttribute(12, nameof(FormField.ChildContent), (RenderFragment<FieldControl>)((context) => (RenderTreeBuilder __builder2) =>
        {
            // The page's own attributes, with the control's own class.
            __builder2.OpenElement(13, "select");
            __builder2.AddMultipleAttributes(14, AttributesFor(context, ControlClass));
            // The select's value is the key of the current Value; if that key names no rendered
            // option, the browser shows no matching choice.
            __builder2.AddAttribute(15, "value", KeyOf(Value));
            __builder2.AddAttribute(16, "disabled", Disabled);
            __builder2.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChooseAsync));

            // The empty option first, under the empty key.
            if (NoChoice is not null)
            {
                __builder2.OpenElement(18, "option");
                // The empty option shares the key "" with any option whose own key is empty;
                // ChooseAsync then picks that option rather than the default.
                __builder2.AddAttribute(19, "value", NoChoiceKey);
                __builder2.AddContent(20, NoChoice);
                __builder2.CloseElement();
            }

            // Options render in list order; the empty option, when present, always comes first.
            foreach (var option in Options)
            {
                __builder2.OpenElement(21, "option");
                __builder2.AddAttribute(22, "value", KeyOf(option));
                __builder2.AddContent(23, OptionText(option));
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
        }));

        __builder.CloseComponent();
    }

    /// <summary>The options, in the order shown.</summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<TValue> Options { get; set; } = Array.Empty<TValue>();

    /// <summary>The word an option is shown as — the value's own <c>ToString</c> unless a page hands a mapping.</summary>
    [Parameter]
    public Func<TValue, string> OptionText { get; set; } = static value => value?.ToString() ?? string.Empty;
}
