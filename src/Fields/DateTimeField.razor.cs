using System.Globalization;
using Misadex.Application.Dates;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// A field for a moment: <see cref="DateTime"/>, or <see cref="DateTime"/>? to let it be empty.
/// <para>
/// It keeps its value in <b>UTC</b> and shows it as a date and a time in this component's
/// <see cref="TimeZone"/>, each in its own box, with the zone's offset beside them.
/// </para>
/// <para>
/// A box that cannot be read raises <see cref="UnreadableEntry.Happened"/> and announces the refusal;
/// with <see cref="EmptyOnInvalid"/> a field whose value may be empty becomes
/// <see langword="null"/>.
/// </para>
/// </summary>
public partial class DateTimeField<TValue> : FieldBase<TValue>, IAsyncDisposable
{
    /// <summary>
    /// The class the date box is given.
    /// </summary>
    private const string ControlClass = "field-control";

    /// <summary>
    /// The class the time box is given.
    /// </summary>
    private const string TimeClass = "field-control field-date-time__time";

    /// <summary>
    /// The client's module, imported once after the first render.
    /// </summary>
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    /// <summary>
    /// The step, in minutes, between the clock's minute buttons.
    /// </summary>
    private const int MinuteStep = 5;

    /// <summary>
    /// Whether the bound value may be empty.
    /// </summary>
    private static readonly bool CanBeEmpty = typeof(TValue) == typeof(DateTime?);

    /// <summary>
    /// The refusal a box is given while the refusal is not its own.
    /// </summary>
    private static readonly UnreadableEntry NoRefusal = new();

    /// <summary>
    /// Logged when DefaultDate is set on a DateTime? field, where an emptied date box empties the
    /// value and DefaultDate is never read.
    /// </summary>
    private static readonly Action<ILogger, string, Exception?> DefaultDateHasNoEffect =
        LoggerMessage.Define<string>(
            LogLevel.Warning,
            new EventId(1, "DefaultDateHasNoEffect"),
            "DefaultDate has no effect on a DateTimeField whose value may be empty (DateTime?); remove it. Field: {Label}");

    /// <summary>
    /// Logged when EmptyOnInvalid is set on a DateTime field, which keeps its moment on a refusal.
    /// </summary>
    private static readonly Action<ILogger, string, Exception?> EmptyOnInvalidHasNoEffect =
        LoggerMessage.Define<string>(
            LogLevel.Warning,
            new EventId(2, "EmptyOnInvalidHasNoEffect"),
            "EmptyOnInvalid has no effect on a DateTimeField whose value cannot be empty (DateTime); it keeps its moment. Bind a DateTime? or remove it. Field: {Label}");

    /// <summary>
    /// Logged when PickFrom is set on a DateTime field, whose calendar always opens at its held
    /// date.
    /// </summary>
    private static readonly Action<ILogger, string, Exception?> PickFromHasNoEffect =
        LoggerMessage.Define<string>(
            LogLevel.Warning,
            new EventId(3, "PickFromHasNoEffect"),
            "PickFrom has no effect on a DateTimeField whose value cannot be empty (DateTime); its calendar opens at its date. Bind a DateTime? or remove it. Field: {Label}");

    /// <summary>
    /// The field's calendar, opened when the date's picking button is clicked.
    /// </summary>
    private DateCalendar? calendar;

    /// <summary>
    /// The client's script, loaded after the first render.
    /// </summary>
    private IJSObjectReference? script;

    /// <summary>
    /// The box that could not be read, and <see cref="Box.None"/> when none.
    /// </summary>
    private Box refused = Box.None;

    /// <summary>
    /// The two boxes by their elements, selected again after a write-back.
    /// </summary>
    private ElementReference dateBox;
    /// <summary>
    /// Filled in by the render's element capture; both are needed before the boxes can be selected.
    /// </summary>
    private ElementReference timeBox;

    /// <summary>
    /// Whether the boxes are to be selected again after the next render.
    /// </summary>
    private bool selectAfterRender;

    /// <summary>
    /// Whether the boxes are being written back: for one render they are cleared, so the
    /// following render writes the value's own text into them.
    /// </summary>
    private bool writingBack;

    /// <summary>
    /// Whether the component has been warned that <see cref="DefaultDate"/> has no effect.
    /// </summary>
    private bool defaultDateWarned;

    /// <summary>
    /// Whether the component has been warned that <see cref="EmptyOnInvalid"/> has no effect.
    /// </summary>
    private bool emptyOnInvalidWarned;

    /// <summary>
    /// Whether the component has been warned that <see cref="PickFrom"/> has no effect.
    /// </summary>
    private bool pickFromWarned;

    /// <summary>
    /// The refusal of this field, cascaded to its parts.
    /// </summary>
    private readonly UnreadableEntry unreadable = new();

    /// <summary>
    /// The zone the moment is shown and typed in; unset, the local zone of <see cref="Time"/>.
    /// </summary>
    [Parameter] public TimeZoneInfo? TimeZone { get; set; }

    /// <summary>
    /// The zone's name shown as the offset's title; unset, the name <see cref="LocalMoment"/> gives it.
    /// </summary>
    [Parameter] public string? ZoneName { get; set; }

    /// <summary>
    /// The present moment the field reads against; unset, the time provider's.
    /// </summary>
    [Parameter] public DateTimeOffset? Now { get; set; }

    /// <summary>
    /// The time taken when no time is given; unset, midnight.
    /// </summary>
    [Parameter] public TimeOnly? DefaultTime { get; set; }

    /// <summary>
    /// The date taken when the date box of a field that cannot be empty is cleared; unset, today.
    /// </summary>
    [Parameter] public DateOnly? DefaultDate { get; set; }

    /// <summary>
    /// Whether an unreadable entry empties a field whose value may be empty.
    /// </summary>
    [Parameter] public bool EmptyOnInvalid { get; set; }

    /// <summary>
    /// The day the calendar opens at while a field whose value may be empty holds none.
    /// </summary>
    [Parameter] public DateOnly? PickFrom { get; set; }

    /// <summary>
    /// How the date box writes and reads a date, as a format string; unset, the culture's
    /// short-date pattern.
    /// </summary>
    [Parameter] public string? Format { get; set; }

    /// <summary>
    /// Used to look up the logger optionally, so the field works when no logging is registered.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;

    [Inject] private IJSRuntime JavaScript { get; set; } = default!;

    [Inject] private TimeProvider Time { get; set; } = default!;

    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = default!;

    /// <summary>
    /// What the reader sees — the date, the time and the zone's offset — and
    /// <see langword="null"/> while the field holds no moment.
    /// </summary>
    private RenderFragment? Shown
        => Parts is (var day, var time) ? ShownMoment((day, time)) : null;

    /// <summary>
    /// The zone the moment is shown in.
    /// </summary>
    private TimeZoneInfo Zone => TimeZone ?? Time.LocalTimeZone;

    /// <summary>
    /// The zone's name as shown beside the offset.
    /// </summary>
    private string EffectiveZoneName => ZoneName ?? LocalMoment.ZoneName(Zone);

    /// <summary>
    /// The moment now, in the field's zone.
    /// </summary>
    private DateTimeOffset EffectiveNow => TimeZoneInfo.ConvertTime(Now ?? Time.GetUtcNow(), Zone);

    /// <summary>
    /// The date of the present moment in the field's zone, not in UTC, so near midnight it can
    /// differ from the UTC date.
    /// </summary>
    private DateOnly Today => DateOnly.FromDateTime(EffectiveNow.DateTime);

    /// <summary>
    /// The time taken when the time box is left empty — the day's beginning unless told otherwise.
    /// </summary>
    private TimeOnly EffectiveDefaultTime => DefaultTime ?? TimeOnly.MinValue;

    /// <summary>
    /// The date format — the culture's short-date, or <see cref="Format"/> when given.
    /// </summary>
    private string EffectiveFormat => Format ?? CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

    /// <summary>
    /// The offset's own id.
    /// </summary>
    private string ZoneId => ControlId + "-zone";

    /// <summary>
    /// The time box's own id beside the date box's <see cref="ControlId"/>.
    /// </summary>
    private string TimeId => ControlId + "-time";

    /// <summary>
    /// The zone's offset at the held moment, or at now while the field is empty.
    /// </summary>
    private string Offset
        => LocalMoment.Offset(AsInstant(Value) ?? EffectiveNow.UtcDateTime, Zone);

    /// <summary>
    /// The held moment as a day and a time in the field's zone, and <see langword="null"/> while
    /// the field holds none.
    /// </summary>
    private (DateOnly Day, TimeOnly Time)? Parts
        => AsInstant(Value) is { } instant ? LocalMoment.FromUtc(instant, Zone) : null;

    /// <summary>
    /// The held moment in UTC, and <see langword="null"/> for an empty <see cref="DateTime"/>?.
    /// </summary>
    private static DateTime? AsInstant(TValue value) => value is DateTime instant ? instant : null;

    /// <inheritdoc />
    protected override string? TextOf(TValue value)
    {
        // A null DateTime? has no text.
        if (AsInstant(value) is not { } instant)
            return null;

        var (day, time) = LocalMoment.FromUtc(instant, Zone);

        // The same date, time and offset that ShownMoment renders, as plain text.
        return $"{ShownDate(day)} {SmartTime.Write(time)} {LocalMoment.Offset(instant, Zone)}";
    }

    /// <summary>
    /// The text the date box is given. While writing back it is cleared for an empty field and
    /// left unset otherwise.
    /// </summary>
    private string? WrittenDate
        => writingBack
            ? Parts is null ? string.Empty : null
            : Parts is (var day, _) ? day.ToString(EffectiveFormat, CultureInfo.CurrentCulture) : null;

    /// <summary>
    /// The text the time box is given. While writing back it is cleared for an empty field and
    /// left unset otherwise.
    /// </summary>
    private string? WrittenTime
        => writingBack
            ? Parts is null ? string.Empty : null
            : Parts is (_, var time) ? SmartTime.Write(time) : null;

    private string CalendarId => ControlId + "-calendar";
    private string ClockId => ControlId + "-clock";

    /// <summary>
    /// The day the calendar opens at — the held date, else <see cref="PickFrom"/>, else today.
    /// </summary>
    private DateOnly OpensAt => Parts?.Day ?? PickFrom ?? Today;

    /// <summary>
    /// The refusal the date box is given — only while the refusal is the date's own.
    /// </summary>
    private UnreadableEntry DateRefusal => refused == Box.Date ? unreadable : NoRefusal;

    /// <summary>
    /// How a day is shown — in <see cref="Format"/> when given, else in the culture's short form
    /// relative to today.
    /// </summary>
    private string ShownDate(DateOnly date)
        => Format is null
            ? ShortDate.Shown(date, Today, CultureInfo.CurrentCulture)
            : date.ToString(Format, CultureInfo.CurrentCulture);

    /// <summary>
    /// The time box's attributes: its own id, class and label, its invalid state, the zone and
    /// its description, and its refusal while the refusal is the time's own.
    /// </summary>
    private Dictionary<string, object?> TimeAttributes(FieldControl control)
    {
        var describedBy = new List<string>();

        if (control.DescribedBy is { } described)
            describedBy.Add(described);

        // The offset is always part of the time box's description, after any description the field
        // gives.
        describedBy.Add(ZoneId);

        var attributes = new Dictionary<string, object?>
        {
            ["id"] = TimeId,
            ["class"] = TimeClass,
            ["aria-label"] = Text["Fields.TimeOf", Label].Value,
        };

        if (control.IsInvalid)
            attributes["aria-invalid"] = "true";

        // The time box is described by the refusal and reacts to editing it only while the refusal
        // belongs to the time box and has a mark; the date box gets the same through DateRefusal.
        if (refused == Box.Time && unreadable.Mark is not null)
        {
            describedBy.Add(FieldIds.RefusalOf(ControlId));

            attributes["oninput"] = EventCallback.Factory.Create<ChangeEventArgs>(this, unreadable.Edited);
        }

        attributes["aria-describedby"] = string.Join(' ', describedBy);

        return attributes;
    }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // Any other type is refused here, before the casts in ToValue can fail.
        if (typeof(TValue) != typeof(DateTime) && typeof(TValue) != typeof(DateTime?))
            throw new InvalidOperationException(
                $"A date and time field binds a DateTime or a DateTime?, not {typeof(TValue).Name}.");

        // Each warning is logged at most once per component, however often the parameters are set
        // again.
        if (CanBeEmpty && DefaultDate is not null && defaultDateWarned is false)
        {
            defaultDateWarned = true;

            DefaultDateHasNoEffect(Logger, Label, null);
        }

        if (EmptyOnInvalid && CanBeEmpty is false && emptyOnInvalidWarned is false)
        {
            emptyOnInvalidWarned = true;

            EmptyOnInvalidHasNoEffect(Logger, Label, null);
        }

        if (PickFrom is not null && CanBeEmpty is false && pickFromWarned is false)
        {
            pickFromWarned = true;

            PickFromHasNoEffect(Logger, Label, null);
        }
    }

    /// <summary>
    /// Resolved on each use, falling back to a logger that writes nothing when no logger is
    /// registered.
    /// </summary>
    private ILogger Logger
        => Services.GetService<ILogger<DateTimeField<TValue>>>() ?? NullLogger<DateTimeField<TValue>>.Instance;

    /// <summary>
    /// Loads the client's script after the first render, and selects the boxes again after a
    /// write-back.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The script can be imported only after the first render, when the JavaScript runtime
            // can be reached; before that, script is null and any pending selection waits.
            script = await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);

            await script.InvokeVoidAsync("watchMomentBoxes");
        }

        if (selectAfterRender && script is not null)
        {
            // The flag is cleared before the call, so a render that happens while the call runs
            // does not select the boxes again.
            selectAfterRender = false;

            await script.InvokeVoidAsync("selectEnteredMomentBox", dateBox, timeBox);
        }
    }

    /// <summary>
    /// Frees the client's script — unless the connection is already gone.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // Before the first render, or when the import never finished, there is nothing to free.
        if (script is null)
            return;

        try
        {
            await script.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // The connection is gone, and the script with it.
        }
    }

    /// <summary>
    /// Reads what the date box holds into the value, keeping the held time.
    /// </summary>
    private Task ReadDateAsync(ChangeEventArgs typed)
    {
        var input = typed.Value as string;

        // An emptied date box empties a field that may be empty; otherwise it takes the default date.
        if (string.IsNullOrWhiteSpace(input))
        {
            // A field that may be empty becomes null; one that cannot takes DefaultDate, else
            // today, with the held time or the default time, so a cleared date box never leaves a
            // DateTime without a moment.
            return TakeAsync(CanBeEmpty ? null : ((DateOnly day, TimeOnly time)?)(DefaultDate ?? Today, Parts?.Time ?? EffectiveDefaultTime));
        }

        if (SmartDate.Read(input, Today, EffectiveFormat) is not { } day)
            return RefuseAsync(Box.Date);

        return TakeAsync(((DateOnly day, TimeOnly time)?)(day, Parts?.Time ?? EffectiveDefaultTime));
    }

    /// <summary>
    /// Reads what the time box holds into the moment, over the day the field holds.
    /// </summary>
    private Task ReadTimeAsync(ChangeEventArgs typed)
    {
        var input = typed.Value as string;

        if (string.IsNullOrWhiteSpace(input))
        {
            // An emptied time box keeps the held day at the default time; with no held day the
            // moment is null, which empties a field that may be empty and leaves a DateTime
            // unchanged.
            return TakeAsync(Parts is (var heldDay, _) ? (heldDay, EffectiveDefaultTime) : null);
        }

        if (SmartTime.ReadOnDay(input, EffectiveNow) is not { } time)
            return RefuseAsync(Box.Time);

        // A time that names its own day takes that day; otherwise the held day, else today.
        var day = time.Day ?? Parts?.Day ?? Today;

        return TakeAsync((day, time.Time));
    }

    /// <summary>
    /// Holds the day picked in the calendar, keeping the held time.
    /// </summary>
    private Task PickAsync(DateOnly day)
        => TakeAsync((day, Parts?.Time ?? EffectiveDefaultTime));

    /// <summary>
    /// Holds an hour picked on the clock, keeping the held minute.
    /// </summary>
    private Task PickHourAsync(int hour)
        => TakeAsync((Parts?.Day ?? Today, new TimeOnly(hour, (Parts?.Time ?? EffectiveDefaultTime).Minute)));

    /// <summary>
    /// Holds a minute picked on the clock, keeping the held hour.
    /// </summary>
    private Task PickMinuteAsync(int minute)
        => TakeAsync((Parts?.Day ?? Today, new TimeOnly((Parts?.Time ?? EffectiveDefaultTime).Hour, minute)));

    /// <summary>
    /// Takes a read moment: forgets any refusal, changes the value unless it is already the one
    /// held, and writes the value back into the boxes.
    /// </summary>
    private async Task TakeAsync((DateOnly Day, TimeOnly Time)? moment)
    {
        // The refusal is forgotten before the value changes, so the render that the change causes
        // no longer marks either box.
        refused = Box.None;
        unreadable.Forget();

        var value = ToValue(moment);

        // An unchanged value is not sent again, but the boxes are still written back so that text
        // typed differently is replaced by the value's own form.
        if (EqualityComparer<TValue>.Default.Equals(value, Value) is false)
            await ChangeAsync(value);

        await WriteBackAsync();
    }

    /// <summary>
    /// Refuses a box that could not be read: marks it, empties the value when
    /// <see cref="EmptyOnInvalid"/> applies, writes the value back and announces the refusal.
    /// </summary>
    private async Task RefuseAsync(Box box)
    {
        refused = box;

        unreadable.Happened();

        var emptied = EmptyOnInvalid && CanBeEmpty;

        // Only a field that may be empty is emptied; a DateTime field keeps its moment whatever
        // EmptyOnInvalid says.
        if (emptied && Value is not null)
            await ChangeAsync(default);

        await WriteBackAsync();

        // The refusal is announced as emptied both when this refusal emptied the value and when
        // the field already held nothing.
        var empty = emptied || Value is null;

        unreadable.Announce(
            Text[box == Box.Date
                ? empty ? "Fields.NotADateEmptied" : "Fields.NotADate"
                : empty ? "Fields.NotATimeEmptied" : "Fields.NotATime"].Value,
            false);
    }

    /// <summary>
    /// Writes the value back through the boxes: one render clears them, the next writes the
    /// value's own text, after which the boxes are selected again.
    /// </summary>
    private async Task WriteBackAsync()
    {
        writingBack = true;

        // Yielding lets the render with the cleared boxes happen before writingBack is reset, so
        // the next render writes the value's text even when it equals what the box last held;
        // without the yield both flags would change before any render and the box could keep the
        // typed text.
        await Task.Yield();

        writingBack = false;
        // Set only after the clearing render, so the boxes are selected after the render that
        // writes the value's text back, not after the one that empties them.
        selectAfterRender = true;
    }

    /// <summary>
    /// What a date and a time become: the moment in UTC, converted from <see cref="Zone"/>. No
    /// moment empties a field whose value may be empty and keeps the value otherwise.
    /// </summary>
    private TValue ToValue((DateOnly Day, TimeOnly Time)? moment)
    {
        if (moment is not var (day, time))
        {
            // A DateTime field has no empty value, so no moment keeps the value it holds.
            return CanBeEmpty ? default! : Value;
        }

        // The day and time are read in the field's zone and stored in UTC; both casts are valid
        // because OnParametersSet allows only DateTime and DateTime?, and a DateTime converts to
        // either.
        return (TValue)(object)LocalMoment.ToUtc(day, time, Zone);
    }

    /// <summary>
    /// The field: a date box with its calendar, a time box with its clock of hours and minutes,
    /// and the zone's offset, inside a <see cref="FormField"/> that cascades the field's refusal.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<UnreadableEntry>>(0);
        builder.AddComponentParameter(1, "Name", "Misadex.Fields.Refusal");
        builder.AddComponentParameter(2, "Value", unreadable);
        // The refusal object is never replaced, only changed, so the cascade is fixed and its
        // subscribers are not tracked.
        builder.AddComponentParameter(3, "IsFixed", true);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(field =>
        {
            field.OpenComponent<FormField>(5);
            field.AddComponentParameter(6, "Change", Change);
            field.AddComponentParameter(7, "Label", Label);
            field.AddComponentParameter(8, "Hint", Hint);
            field.AddComponentParameter(9, "Note", Note);
            field.AddComponentParameter(10, "Error", Error);
            field.AddComponentParameter(11, "Errors", Errors);
            field.AddComponentParameter(12, "Field", Field);
            field.AddComponentParameter(13, "Id", ControlId);
            field.AddComponentParameter(14, "EditMode", EditMode);
            field.AddComponentParameter(15, "Width", (FieldWidth?)EffectiveWidth);
            field.AddComponentParameter(16, "Display", Shown);
            field.AddAttribute(17, "ChildContent", (RenderFragment<FieldControl>)(context => content =>
            {
                content.OpenElement(18, "span");
                content.AddAttribute(19, "class", "field-date-time");
                // Turn changes with each refusal, so the client can tell a new refusal from one it
                // has already seen.
                content.AddAttribute(20, "data-unreadable", unreadable.Turn);

                content.OpenElement(21, "span");
                content.AddAttribute(22, "class", "field-date");

                content.OpenElement(23, "input");
                content.AddAttribute(24, "type", "text");
                content.AddAttribute(25, "autocomplete", "off");
                content.AddMultipleAttributes(26, AttributesFor(context, ControlClass, DateRefusal));
                content.AddAttribute(27, "value", WrittenDate);
                content.AddAttribute(28, "disabled", Disabled);
                // Only the refused box carries the turn; the other box gets none.
                content.AddAttribute(29, "data-unreadable", refused == Box.Date ? unreadable.Turn : null);
                content.AddAttribute(30, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ReadDateAsync));
                content.AddElementReferenceCapture(31, reference => dateBox = reference);
                content.CloseElement();

                // The whitespace keeps the spacing between inline elements as it would be in
                // markup.
                content.AddMarkupContent(32, "\n                ");

                content.OpenElement(33, "button");
                content.AddAttribute(34, "type", "button");
                content.AddAttribute(35, "class", "field-date__open");
                // The picking buttons stay out of the tab order, so the keyboard moves from one
                // box to the next.
                content.AddAttribute(36, "tabindex", "-1");
                content.AddAttribute(37, "aria-label", Text["Fields.PickDate"].Value);
                content.AddAttribute(38, "popovertarget", CalendarId);
                content.AddAttribute(39, "disabled", Disabled);
                // The calendar is opened by this click as well as by the popover target.
                content.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { calendar?.Open(); }));
                content.OpenComponent<Icon>(41);
                content.AddComponentParameter(42, "Glyph", Glyph.Calendar);
                content.CloseComponent();
                content.CloseElement();

                content.AddMarkupContent(43, "\n                ");

                content.OpenComponent<DateCalendar>(44);
                content.AddComponentParameter(45, "Id", CalendarId);
                content.AddComponentParameter(46, "Held", Parts?.Day);
                content.AddComponentParameter(47, "OpensAt", OpensAt);
                content.AddComponentParameter(48, "Today", Today);
                content.AddComponentParameter(49, "Disabled", Disabled);
                content.AddComponentParameter(50, "Picked", EventCallback.Factory.Create<DateOnly>(this, PickAsync));
                content.AddComponentReferenceCapture(51, reference => calendar = (DateCalendar)reference);
                content.CloseComponent();

                content.CloseElement();

                content.AddMarkupContent(52, "\n            ");

                content.OpenElement(53, "span");
                content.AddAttribute(54, "class", "field-time");

                content.OpenElement(55, "input");
                content.AddAttribute(56, "type", "text");
                content.AddAttribute(57, "autocomplete", "off");
                content.AddMultipleAttributes(58, TimeAttributes(context));
                content.AddAttribute(59, "value", WrittenTime);
                content.AddAttribute(60, "disabled", Disabled);
                content.AddAttribute(61, "data-unreadable", refused == Box.Time ? unreadable.Turn : null);
                content.AddAttribute(62, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ReadTimeAsync));
                content.AddElementReferenceCapture(63, reference => timeBox = reference);
                content.CloseElement();

                content.AddMarkupContent(64, "\n                ");

                content.OpenElement(65, "button");
                content.AddAttribute(66, "type", "button");
                content.AddAttribute(67, "class", "field-time__open");
                content.AddAttribute(68, "tabindex", "-1");
                content.AddAttribute(69, "aria-label", Text["Fields.PickTime"].Value);
                content.AddAttribute(70, "popovertarget", ClockId);
                content.AddAttribute(71, "disabled", Disabled);
                content.OpenComponent<Icon>(72);
                content.AddComponentParameter(73, "Glyph", Glyph.Clock);
                content.CloseComponent();
                content.CloseElement();

                content.AddMarkupContent(74, "\n                ");

                content.OpenElement(75, "div");
                content.AddAttribute(76, "class", "time-picker");
                content.AddAttribute(77, "id", ClockId);
                content.AddAttribute(78, "popover", "auto");

                content.OpenElement(79, "div");
                content.AddAttribute(80, "class", "time-picker__part");
                content.AddAttribute(81, "role", "group");
                content.AddAttribute(82, "aria-labelledby", ClockId + "-hours");

                content.OpenElement(83, "p");
                content.AddAttribute(84, "class", "time-picker__heading");
                content.AddAttribute(85, "id", ClockId + "-hours");
                content.AddContent(86, Text["TimePicker.Hour"].Value);
                content.CloseElement();

                content.AddMarkupContent(87, "\n                        ");

                content.OpenElement(88, "div");
                content.AddAttribute(89, "class", "time-picker__hours");

                // picked copies the loop variable, so each button's callback keeps its own hour.
                for (var hour = 0; hour < 24; hour++)
                {
                    var picked = hour;
                    var held = Parts?.Time.Hour == hour;

                    content.OpenElement(90, "button");
                    content.AddAttribute(91, "type", "button");
                    content.AddAttribute(92, "class", held ? "time-picker__value time-picker__value--held" : "time-picker__value");
                    content.AddAttribute(93, "aria-pressed", held ? "true" : "false");
                    content.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickHourAsync(picked)));
                    content.AddContent(95, hour.ToString("00", CultureInfo.InvariantCulture));
                    content.CloseElement();
                }

                content.CloseElement();
                content.CloseElement();

                content.AddMarkupContent(96, "\n                    ");

                content.OpenElement(97, "div");
                content.AddAttribute(98, "class", "time-picker__part");
                content.AddAttribute(99, "role", "group");
                content.AddAttribute(100, "aria-labelledby", ClockId + "-minutes");

                content.OpenElement(101, "p");
                content.AddAttribute(102, "class", "time-picker__heading");
                content.AddAttribute(103, "id", ClockId + "-minutes");
                content.AddContent(104, Text["TimePicker.Minute"].Value);
                content.CloseElement();

                content.AddMarkupContent(105, "\n                        ");

                content.OpenElement(106, "div");
                content.AddAttribute(107, "class", "time-picker__minutes");

                // Minutes step by MinuteStep: with 5, the twelve buttons run 00 to 55, so a held
                // minute that is not a multiple of it marks no button.
                for (var minute = 0; minute < 60; minute += MinuteStep)
                {
                    var picked = minute;
                    var held = Parts?.Time.Minute == minute;

                    content.OpenElement(108, "button");
                    content.AddAttribute(109, "type", "button");
                    content.AddAttribute(110, "class", held ? "time-picker__value time-picker__value--held" : "time-picker__value");
                    content.AddAttribute(111, "aria-pressed", held ? "true" : "false");
                    // Picking a minute also closes the clock, which picking an hour does not.
                    content.AddAttribute(112, "popovertarget", ClockId);
                    content.AddAttribute(113, "popovertargetaction", "hide");
                    content.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickMinuteAsync(picked)));
                    content.AddContent(115, minute.ToString("00", CultureInfo.InvariantCulture));
                    content.CloseElement();
                }

                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();

                content.AddMarkupContent(116, "\n            ");

                content.OpenElement(117, "span");
                content.AddAttribute(118, "class", "field-date-time__zone");
                content.AddAttribute(119, "id", ZoneId);
                content.AddAttribute(120, "title", EffectiveZoneName);
                // The offset at the held moment, not at now, so it follows daylight saving time
                // for the date that is held.
                content.AddContent(121, Offset);
                content.CloseElement();

                content.CloseElement();

                content.AddMarkupContent(122, "\n        ");

                content.OpenElement(123, "span");
                content.AddAttribute(124, "class", "field-announcement");
                content.AddAttribute(125, "role", "status");
                content.AddContent(126, unreadable.Announcement);
                content.CloseElement();
            }));
            field.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The held moment as read: the date, the time, and the zone's offset with its name as title.
    /// </summary>
    private RenderFragment ShownMoment((DateOnly Day, TimeOnly Time) parts) => builder =>
    {
        builder.OpenElement(127, "span");
        builder.AddAttribute(128, "class", "field__text");
        builder.AddContent(129, ShownDate(parts.Day));
        builder.AddContent(130, " ");
        builder.AddContent(131, SmartTime.Write(parts.Time));
        builder.AddContent(132, " ");
        builder.OpenElement(133, "span");
        builder.AddAttribute(134, "class", "field-date-time__zone");
        builder.AddAttribute(135, "title", EffectiveZoneName);
        builder.AddContent(136, Offset);
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// The box a refusal belongs to.
    /// </summary>
    private enum Box
    {
        /// <summary>
        /// None is the default, and means neither box is refused.
        /// </summary>
        None = 0,
        Date = 1,
        Time = 2,
    }
}
