using System.Globalization;
using Misadex.Application.Numbers;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// A span of decimals — from, to — bound to a <see cref="NumberRange"/>. <see cref="NumberRange"/>
/// is blank on either side that has nothing, so either end may stand alone.
/// </summary>
/// <remarks>
/// The refusal of unreadable text is cascaded to the field around the control, and announced
/// beside it.
/// </remarks>
public class NumberRangeField : RangeFieldBase<NumberRange>
{
    private const string ControlClass = "field-control";
    private const int DefaultDecimals = 2;
    private const int ThousandsDecimals = 3;

    /// <summary>The most decimals the field shows and keeps when nothing of its own is given.</summary>
    [Parameter] public int? Decimals { get; set; }

    /// <summary>
    /// Whether a bound below zero is taken rather than refused. Off by default.
    /// </summary>
    [Parameter] public bool AllowNegative { get; set; }

    /// <summary>Whether thousands separators are shown. On by default.</summary>
    [Parameter] public bool GroupsThousands { get; set; } = true;

    /// <summary>
    /// The decimals in force: what was given, or two by default.
    /// </summary>
    private int EffectiveDecimals => Decimals ?? DefaultDecimals;

    private protected override string NotARange => "Fields.NotANumberRange";

    protected override void OnParametersSet()
    {
        // The upper bound is 28 because decimal.Round accepts at most 28 decimals and throws
        // beyond that. Checking here fails the field as soon as it is given a bad value, not on
        // the first reading.
        if (Decimals is < 0 or > 28)
        {
            throw new InvalidOperationException(
                $"A number range field shows 0 to {28} decimals, not {Decimals}.");
        }

        if (Decimals == ThousandsDecimals)
        {
            throw new InvalidOperationException(
                $"A number range field never shows exactly {ThousandsDecimals} decimals: one mark " +
                $"before three digits reads back as thousands, so 1,125 would become 1125. Give 2 or 4.");
        }
    }

    /// <summary>
    /// Unreadable text is refused, a bound below zero is refused unless <see cref="AllowNegative"/>
    /// is set, and both bounds are rounded to the decimals in force.
    /// </summary>
    private protected override RangeReading Read(string? text, out NumberRange range)
    {
        // The out value must be assigned on every path, so both refusal paths leave the range at
        // its default.
        range = default;

        if (NumberRange.Read(text) is not { } taken)
        {
            // The same reader is handed along as the test, so text typed later is judged by
            // exactly the rule that refused this one.
            return Refused(
                text,
                read => NumberRange.Read(read) is not null);
        }

        // A blank end is a null decimal, and a lifted comparison with null is false, so an end
        // that is missing never counts as negative. A single negative end refuses the whole range.
        if (!AllowNegative && (taken.Min < 0m || taken.Max < 0m))
        {
            return RangeReading.Negative;
        }

        // The sign is checked before rounding, so -0.001 is refused even though it would round to
        // zero. Away from zero, 1.005 at two decimals becomes 1.01 and -1.005 becomes -1.01.
        range = new NumberRange(Rounded(taken.Min), Rounded(taken.Max));
        return RangeReading.Taken;
    }

    private protected override bool IsOpen(NumberRange range) => range.IsOpen;

    /// <summary>Both ends, <i>from</i> and <i>to</i>, each shown only where there is one.</summary>
    private protected override string? Write(NumberRange range, bool shown) =>
        Joined(Number(range.Min), Number(range.Max));

    /// <summary>
    /// A blank end stays null and so stays blank.
    /// </summary>
    private decimal? Rounded(decimal? number) =>
        number is { } value ? decimal.Round(value, EffectiveDecimals, MidpointRounding.AwayFromZero) : null;

    /// <summary>
    /// The number is shown with the same decimals it was rounded to, so the text shown reads back
    /// to the value that was kept.
    /// </summary>
    private string? Number(decimal? number) =>
        number is { } value
            ? TypedNumber.Write(value, CultureInfo.CurrentCulture, EffectiveDecimals, GroupsThousands)
            : null;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        #pragma warning disable 1998
        // IsFixed holds because Unreadable is the same instance for the field's whole life.
        // Descendants find it by the name "Misadex.Fields.Refusal", so the name must match where
        // it is received.
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.CascadingValue<global::Misadex.Web.Components.Fields.UnreadableEntry>>(0);
        __builder.AddComponentParameter(1, "Name", "Misadex.Fields.Refusal");
        __builder.AddComponentParameter(2, "Value", Unreadable);
        __builder.AddComponentParameter(3, "IsFixed", true);
        __builder.AddComponentParameter(4, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<global::Misadex.Web.Components.Fields.FormField>(5);
            __builder2.AddComponentParameter(6, "Change", Change);
            __builder2.AddComponentParameter(7, "Label", Label);
            __builder2.AddComponentParameter(8, "Hint", Hint);
            __builder2.AddComponentParameter(9, "Note", Note);
            __builder2.AddComponentParameter(10, "Error", Error);
            __builder2.AddComponentParameter(11, "Errors", Errors);
            __builder2.AddComponentParameter(12, "Field", Field);
            __builder2.AddComponentParameter(13, "Id", ControlId);
            __builder2.AddComponentParameter(14, "EditMode", EditMode);
            __builder2.AddComponentParameter(15, "Width", EffectiveWidth);
            __builder2.AddComponentParameter(16, "DisplayText", DisplayText);
            __builder2.AddComponentParameter(17, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Misadex.Web.Components.Fields.FieldControl>)((context) => __builder3 =>
            {
                __builder3.OpenElement(18, "input");
                __builder3.AddAttribute(19, "type", "text");
                __builder3.AddAttribute(20, "autocomplete", "off");
                __builder3.AddMultipleAttributes(21, AttributesFor(context, ControlClass, Unreadable));
                // Written is bound rather than the range, so the control shows the rounded,
                // formatted text and not what was typed.
                __builder3.AddAttribute(22, "value", Written);
                __builder3.AddAttribute(23, "disabled", Disabled);
                // Turn is put on the element so that each refusal shows up as a change in the
                // markup, even when the refused text is the same as before.
                __builder3.AddAttribute(24, "data-unreadable", Unreadable.Turn);
                // The text is read on change rather than on input, so half-typed text such as "1
                // -" is not refused while the user is still typing.
                __builder3.AddAttribute(25, "onchange", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.ChangeEventArgs>(this, ReadAsync));
                __builder3.CloseElement();
                __builder3.AddMarkupContent(26, "\n        ");
                __builder3.OpenElement(27, "span");
                __builder3.AddAttribute(28, "class", "field-announcement");
                // A status role makes the span a polite live region: screen readers announce a new
                // refusal without moving focus.
                __builder3.AddAttribute(29, "role", "status");
                __builder3.AddContent(30, Unreadable.Announcement);
                __builder3.CloseElement();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        #pragma warning restore 1998
    }
}
