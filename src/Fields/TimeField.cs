using Misadex.Application.Dates;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// A time of day bound to a <see cref="TimeOnly"/> or a <see cref="TimeOnly"/>?. Read
/// <b>on change</b> by <see cref="SmartTime"/>, relative to the current time.
/// </summary>
/// <remarks>
/// Text that cannot be read is refused: the refusal is cascaded to the field around the control
/// and announced beside it.
/// </remarks>
public partial class TimeField<TValue> : FieldBase<TValue>
{
    /// <summary>
    /// This is worked out once for each closed type: only TimeOnly? can hold an empty value.
    /// </summary>
    private static readonly bool CanBeEmpty = typeof(TValue) == typeof(TimeOnly?);

    /// <summary>
    /// The template is built once. Only {Label} is a placeholder, and it is filled from the field's
    /// Label when the warning is logged.
    /// </summary>
    private static readonly Action<ILogger, string, Exception?> EmptyOnInvalidHasNoEffect =
        LoggerMessage.Define<string>(
            LogLevel.Warning,
            new EventId(1, nameof(EmptyOnInvalidHasNoEffect)),
            $"{nameof(EmptyOnInvalid)} has no effect on a {nameof(TimeField<TValue>)} whose value cannot " +
            $"be empty ({nameof(TimeOnly)}); it keeps its time. Bind a {nameof(TimeOnly)}? or remove it. " +
            "Field: {Label}");

    private const string ControlClass = "field-control";
    /// <summary>
    /// There is one entry per field instance, which lets it be cascaded as fixed.
    /// </summary>
    private readonly UnreadableEntry unreadable = new();
    private bool writingBack;
    /// <summary>
    /// This keeps the warning to once per instance, even though parameters are set again on every
    /// parent render.
    /// </summary>
    private bool emptyOnInvalidWarned;

    /// <summary>
    /// The instant the reading is relative to — <see cref="TimeProvider.GetLocalNow"/> of the
    /// injected time provider when left unset.
    /// </summary>
    [Parameter] public DateTimeOffset? Now { get; set; }

    /// <summary>
    /// Whether text that cannot be read empties the bound value. Only meaningful where the value
    /// can be empty (<see cref="TimeOnly"/>?); on a <see cref="TimeOnly"/> a warning is logged once.
    /// </summary>
    [Parameter] public bool EmptyOnInvalid { get; set; }

    /// <inheritdoc />
    protected override string TextOf(TValue value) => Write(value);

    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private TimeProvider Time { get; set; } = null!;
    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <summary>Now, which is the time provider's local time when left unset.</summary>
    private DateTimeOffset EffectiveNow => Now ?? Time.GetLocalNow();

    /// <summary>
    /// The text of <see cref="Value"/>; while writing back, a different one, so the control is
    /// refreshed with the bound value's text afterwards.
    /// </summary>
    private string? Written => writingBack ? Write(Value) is not null ? null : string.Empty : Write(Value);

    /// <summary>The time as <see cref="SmartTime"/> writes it, or null where there is none.</summary>
    private static string? Write(TValue value) => value is TimeOnly time ? SmartTime.Write(time) : null;

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // Any other type would fail at the boxing casts in ReadAsync, so it is refused up front.
        if (typeof(TValue) != typeof(TimeOnly) && typeof(TValue) != typeof(TimeOnly?))
        {
            throw new InvalidOperationException(
                $"A time field binds a {nameof(TimeOnly)} or a {nameof(TimeOnly)}?, not {typeof(TValue).Name}.");
        }

        if (EmptyOnInvalid && !CanBeEmpty && !emptyOnInvalidWarned)
        {
            emptyOnInvalidWarned = true;
            // A logger is optional: without one registered, the warning goes to the null logger
            // instead of failing the field.
            EmptyOnInvalidHasNoEffect(
                Services.GetService<ILogger<TimeField<TValue>>>() ?? NullLogger<TimeField<TValue>>.Instance,
                Label, null);
        }
    }

    /// <summary>
    /// Reads the changed text: an understood time is bound; text that cannot be read is refused,
    /// and empties the value where <see cref="EmptyOnInvalid"/> allows it.
    /// </summary>
    private async Task ReadAsync(ChangeEventArgs typed)
    {
        string? text = typed.Value as string;
        var empty = string.IsNullOrWhiteSpace(text);
        TimeOnly? readTime = SmartTime.Read(text, EffectiveNow);
        // && binds tighter than ||, so blank text counts as understood only on a TimeOnly?. On a
        // TimeOnly, blank text is refused.
        bool understood = readTime.HasValue || empty && CanBeEmpty;
        var emptied = !understood && EmptyOnInvalid && CanBeEmpty;

        if (understood)
        {
            unreadable.Forget();

            // readTime is null only when the text is blank on a TimeOnly?, so default here is the
            // empty value.
            TValue? bound = readTime is { } time ? (TValue)(object)time : default;

            // A changed value re-renders with its own text, so there is nothing to write back.
            // When the value is unchanged (for example "9.30" read as the time already bound), the
            // write-back below normalises the text.
            if (!EqualityComparer<TValue>.Default.Equals(bound, Value))
            {
                await ChangeAsync(bound);
                return;
            }
        }
        else
        {
            unreadable.Happened();

            // An empty value is not set again, so no change is raised for a value that is already
            // empty.
            if (emptied && Value is not null)
            {
                await ChangeAsync(default);
            }
        }

        // The bound value's text is written back into the control.
        writingBack = true;
        // Yielding lets a render happen while writingBack is true. Clearing the flag afterwards
        // makes the next render restore the bound value's text.
        await Task.Yield();
        writingBack = false;

        // The announcement is made after the write-back, so the refusal is spoken once the control
        // shows its final text.
        if (!understood)
        {
            // The emptied wording is used whenever the field ends up empty, whether it was just
            // emptied or was already empty.
            unreadable.Announce(
                Text[emptied || Value is null ? "Fields.NotATimeEmptied" : "Fields.NotATime"]);
        }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        #pragma warning disable 1998
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.CascadingValue<bool>>(0);
        __builder.AddComponentParameter(1, "Name", "Misadex.Fields.NarrowKind");
        __builder.AddComponentParameter(2, "Value", true);
        __builder.AddComponentParameter(3, "IsFixed", true);
        __builder.AddComponentParameter(4, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.CascadingValue<global::Misadex.Web.Components.Fields.UnreadableEntry>>(5);
            __builder2.AddComponentParameter(6, "Name", "Misadex.Fields.Refusal");
            __builder2.AddComponentParameter(7, "Value", unreadable);
            // The refusal entry never changes for the field's life, so the cascade is fixed and
            // sends no change notices. It is found by the name "Misadex.Fields.Refusal".
            __builder2.AddComponentParameter(8, "IsFixed", true);
            __builder2.AddComponentParameter(9, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<global::Misadex.Web.Components.Fields.FormField>(10);
                __builder3.AddComponentParameter(11, "Change", Change);
                __builder3.AddComponentParameter(12, "Label", Label);
                __builder3.AddComponentParameter(13, "Hint", Hint);
                __builder3.AddComponentParameter(14, "Note", Note);
                __builder3.AddComponentParameter(15, "Error", Error);
                __builder3.AddComponentParameter(16, "Errors", Errors);
                __builder3.AddComponentParameter(17, "Field", Field);
                __builder3.AddComponentParameter(18, "Id", ControlId);
                __builder3.AddComponentParameter(19, "EditMode", EditMode);
                __builder3.AddComponentParameter(20, "Width", EffectiveWidth);
                __builder3.AddComponentParameter(21, "DisplayText", DisplayText);
                __builder3.AddComponentParameter(22, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Misadex.Web.Components.Fields.FieldControl>)((context) => __builder4 =>
                {
                    __builder4.OpenElement(23, "input");
                    __builder4.AddAttribute(24, "type", "text");
                    __builder4.AddAttribute(25, "autocomplete", "off");
                    __builder4.AddMultipleAttributes(26, AttributesFor(context, ControlClass, unreadable));
                    __builder4.AddAttribute(27, "value", Written);
                    __builder4.AddAttribute(28, "disabled", Disabled);
                    __builder4.AddAttribute(29, "data-unreadable", unreadable.Turn);
                    // The text is read on change, and relative to the current time at that moment,
                    // so partial text is not refused mid-typing.
                    __builder4.AddAttribute(30, "onchange", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.ChangeEventArgs>(this, ReadAsync));
                    __builder4.CloseElement();
                    __builder4.AddMarkupContent(31, "\n        ");
                    __builder4.OpenElement(32, "span");
                    __builder4.AddAttribute(33, "class", "field-announcement");
                    // A status role makes the span a polite live region, so screen readers
                    // announce the refusal without moving focus.
                    __builder4.AddAttribute(34, "role", "status");
                    __builder4.AddContent(35, unreadable.Announcement);
                    __builder4.CloseElement();
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        #pragma warning restore 1998
    }
}
