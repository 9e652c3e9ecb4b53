/*
 * Implements a text field for a time-of-day range on top of RangeFieldBase. Read parses the text
 * with TimeRange.Read, using EffectiveNow and AcrossMidnight. Write formats each present end with
 * SmartTime.Write and joins them. A refused text goes to Refused, with LooksLikeTime as the test
 * for its ends. The markup cascades the Unreadable state under a fixed name, wraps a text input in
 * a FormField and announces that state in a status span.
 */
using Misadex.Application.Dates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Fields;

/// <summary>A field that reads and writes a range between two times of day, such as working hours ("9:00-22:00"). Now decides the reading against a point in time and defaults to the injected clock; AcrossMidnight accepts a range that crosses midnight.</summary>
public partial class TimeRangeField : RangeFieldBase<Misadex.Application.Dates.TimeRange>
{
    private const string ControlClass = "field-control";

    [Parameter]
    public DateTimeOffset? Now { get; set; }

    [Parameter]
    public bool AcrossMidnight { get; set; }

    [Inject]
    private TimeProvider Time { get; set; } = default!;

    /// <summary>
    /// Evaluated on each access, so without Now every Read and LooksLikeTime call asks the
    /// TimeProvider again; giving Now makes parsing repeatable.
    /// </summary>
    private DateTimeOffset EffectiveNow => Now ?? Time.GetLocalNow();

    private protected override string NotARange => "Fields.NotATimeRange";

    /// <summary>
    /// Returns Taken with the parsed range when TimeRange.Read yields a value. Otherwise range is
    /// left at its default, and the outcome comes from Refused, which gets the raw text and
    /// LooksLikeTime to judge its ends.
    /// </summary>
    private protected override RangeReading Read(string text, out TimeRange range)
    {
        TimeRange? taken = Misadex.Application.Dates.TimeRange.Read(text, EffectiveNow, AcrossMidnight);
        if (taken != null)
        {
            range = taken.Value;
            return RangeReading.Taken;
        }

        range = default;
        return Refused(text, LooksLikeTime);
    }

    /// <summary>Whether one end of a refused text reads as a time of day.</summary>
    private bool LooksLikeTime(string text) => SmartTime.Read(text, EffectiveNow) is not null;

    private protected override bool IsOpen(TimeRange range) => range.IsOpen;

    /// <summary>
    /// Each end is written with SmartTime.Write only when present; an absent end passes null to
    /// Joined, which decides how an open end appears.
    /// </summary>
    private protected override string? Write(TimeRange range, bool shown) =>
        Joined(range.From is { } f ? SmartTime.Write(f) : null, range.Until is { } u ? SmartTime.Write(u) : null);

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // IsFixed true tells Blazor the cascaded Unreadable object never changes identity, so
        // descendants are not re-notified; changes within it show only when this component
        // re-renders.
        __builder.OpenComponent<CascadingValue<UnreadableEntry>>(0);
        __builder.AddComponentParameter(1, "Name", "Misadex.Fields.Refusal");
        __builder.AddComponentParameter(2, "Value", Unreadable);
        __builder.AddComponentParameter(3, "IsFixed", true);
        __builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<FormField>(5);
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
            __builder2.AddAttribute(17, "ChildContent", (RenderFragment<FieldControl>)(context => __builder3 =>
            {
                __builder3.OpenElement(18, "input");
                __builder3.AddAttribute(19, "type", "text");
                __builder3.AddAttribute(20, "autocomplete", "off");
                __builder3.AddMultipleAttributes(21, AttributesFor(context, ControlClass, Unreadable));
                __builder3.AddAttribute(22, "value", Written);
                __builder3.AddAttribute(23, "disabled", Disabled);
                __builder3.AddAttribute(24, "data-unreadable", Unreadable.Turn);
                // Text is read on the change event, i.e. when the input loses focus or Enter is
                // pressed, not on each keystroke; ReadAsync takes the new text.
                __builder3.AddAttribute(25, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ReadAsync));
                __builder3.CloseElement();

                __builder3.AddMarkupContent(26, "\n        ");

                __builder3.OpenElement(27, "span");
                __builder3.AddAttribute(28, "class", "field-announcement");
                // Role "status" lets assistive technology announce Unreadable.Announcement
                // politely when it changes, without moving focus.
                __builder3.AddAttribute(29, "role", "status");
                __builder3.AddContent(30, Unreadable.Announcement);
                __builder3.CloseElement();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
