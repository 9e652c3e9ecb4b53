using Misadex.Application.Dates;
using Misadex.Web.Components.Calendars;
using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Globalization;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// A field that reads a date range.
/// </summary>
/// <remarks>
/// One box, and a button that opens a calendar. The box reads both kinds of range: a stretch of
/// days, or a named period. The calendar reaches both too: a grid of days that is picked first and
/// then finished, whole weeks and the shown month, and a table of the named periods.
/// </remarks>
public partial class DateRangeField : RangeFieldBase<DateRange>, IAsyncDisposable
{
    private const string ControlClass = "field-control";
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    // The named periods' table: its rows, which period of a unit, then its columns, the unit.
    private static readonly NamedPart[] Whiches =
    [
        new("l", "RangeCalendar.Last"),
        new("t", "RangeCalendar.This"),
        new("n", "RangeCalendar.Next"),
    ];

    private static readonly NamedPart[] Units =
    [
        new("w", "RangeCalendar.WeekUnit"),
        new("m", "RangeCalendar.MonthUnit"),
        new("q", "RangeCalendar.QuarterUnit"),
        new("y", "RangeCalendar.YearUnit"),
    ];

    /// <summary>A row or column of the named periods' table: its letter and its heading's key.</summary>
    private sealed record NamedPart(string Letter, string Heading);

    // How a day of the grid stands to the range: none, one of its ends, or between them.
    private enum DayState
    {
        None,
        End,
        Between
    }

    /// <summary>The day the field counts as today.</summary>
    /// <remarks>
    /// Unset, the local date of <see cref="Time"/> is used.
    /// </remarks>
    [Parameter]
    public DateOnly? Today { get; set; }

    /// <summary>How a date the field writes out is shown.</summary>
    /// <remarks>
    /// Unset, the box shows a date in its short form and reads with the culture's short date
    /// pattern. A pattern here pins the box to one shape — "dd/MM/yyyy" shows "01/05/2025".
    /// </remarks>
    [Parameter]
    public string? Format { get; set; }

    /// <summary>The day the calendar opens on when no range is chosen yet.</summary>
    [Parameter]
    public DateOnly? PickFrom { get; set; }

    private static CultureInfo Culture => CultureInfo.CurrentCulture;
    private static CultureInfo Words => CultureInfo.CurrentUICulture;
    /// <summary>
    /// The local date is taken from the injected TimeProvider, so tests can fix the clock. An
    /// explicit Today takes precedence.
    /// </summary>
    private DateOnly EffectiveToday => Today ?? DateOnly.FromDateTime(Time.GetLocalNow().DateTime);
    /// <summary>
    /// The read format follows CurrentCulture, so typed dates are parsed the same way that Date
    /// writes them when no Format is given.
    /// </summary>
    private string EffectiveFormat => Format ?? CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
    private string CalendarId => ControlId + "-calendar";
    private protected override string NotARange => "Fields.NotAPeriod";

    // The days the calendar is showing — the first of their month, always.
    private DateOnly shownMonth;

    // The day a range is being begun with, the other end still to come. One click is not a
    // range: the first day only says where it starts, and the calendar stays open until a day on
    // or after it is picked.
    private DateOnly? pending;

    /// <summary>The script module that places the calendar under the box.</summary>
    private IJSObjectReference? script;

    /// <summary>The calendar opens on the chosen range, so scrolling back is never needed to find it.</summary>
    protected override void OnInitialized()
    {
        // shownMonth must always be the first of a month. Step and PickMonth add months to it, and
        // PickMonth counts on it as the range's start.
        shownMonth = MonthOf(OpensAt);
    }

    /// <summary>
    /// Loads the calendar's script and lets it watch the page's range calendars.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The module is loaded once, after the first render. That is when the calendar's markup
        // exists in the page and JavaScript interop is available.
        if (!firstRender)
        {
            return;
        }

        // Set script before the next await, so DisposeAsync can release the module even if
        // watchRangeCalendars fails.
        script = await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
        await script.InvokeVoidAsync("watchRangeCalendars");
    }

    public async ValueTask DisposeAsync()
    {
        if (script is null)
        {
            return;
        }

        // The circuit can be gone by disposal. Releasing the module then throws
        // JSDisconnectedException, which is swallowed here.
        try
        {
            await script.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // The page is already gone — there is no script to let go of.
        }
    }

    /// <summary>The box's typed text read as a range — a stretch of days or a named period.</summary>
    private protected override RangeReading Read(string text, out DateRange range)
    {
        // The box reads against EffectiveToday, so a named period typed in resolves relative to
        // the Today parameter when it is set.
        if (DateRange.Read(text, EffectiveToday, EffectiveFormat) is { } entered)
        {
            range = entered;
            return RangeReading.Taken;
        }

        range = default;
        // Text that fails to read is refused: as a range that ends before it starts where both of
        // its ends read as dates, otherwise as no period.
        return Refused(text, end => SmartDate.Read(end, EffectiveToday, EffectiveFormat) is not null);
    }

    private protected override bool IsOpen(DateRange range) => range.IsOpen;

    /// <summary>The box's own sentence — both ends of the range, joined.</summary>
    private protected override string Write(DateRange range, bool shown) =>
        Joined(Date(range.First, shown), Date(range.Last, shown));

    /// <summary>
    /// One end of the range written out. With a <see cref="Format"/>, or when not shown, the date is
    /// written in the effective format; otherwise in its short form, relative to today.
    /// </summary>
    private string? Date(DateOnly? date, bool shown) =>
        date is { } day
            ? shown && Format is null
                ? ShortDate.Shown(day, EffectiveToday, Culture)
                : day.ToString(EffectiveFormat, Culture)
            : null;

    /// <summary>
    /// The day the calendars open on — the first day already chosen when there is one, so the
    /// calendar never opens on a month that shows none of the range it is asked about.
    /// </summary>
    /// <remarks>
    /// The start of the range when it has one; the end when the range only has an end; failing
    /// both, <see cref="PickFrom"/>, and then today.
    /// </remarks>
    private DateOnly OpensAt =>
        Value?.First ?? Value?.Last ?? PickFrom ?? EffectiveToday;

    private void OpenCalendar()
    {
        // Opening the calendar drops any half-picked range from an earlier opening. It also jumps
        // back to the month of the chosen range, away from wherever it was stepped to.
        pending = null;
        shownMonth = MonthOf(OpensAt);
    }

    private void Step(int months)
    {
        // AddMonths keeps the day, and since it is always the 1st, stepping never lands on a
        // clamped month end.
        shownMonth = shownMonth.AddMonths(months);
    }

    /// <summary>
    /// A grid day, and the second day of one being begun.
    /// </summary>
    /// <remarks>
    /// The first day is only remembered, as <see cref="pending"/> — the calendar goes on showing
    /// month after month until the second day comes. When both ends are chosen the range replaces
    /// whatever was picked before.
    /// </remarks>
    private async Task PickDay(DateOnly day)
    {
        // A day before the first one begins the range again from there.
        if (pending is not { } start || day < start)
        {
            // Picking a day before the pending start, or with nothing pending, restarts the range
            // there rather than swapping the ends. So a range's First is never after its Last.
            pending = day;
            return;
        }

        // Clear pending before awaiting Choose. The re-render that ChangeAsync triggers must draw
        // the finished range, not a half with one end.
        pending = null;
        await Choose(new DateRange(start, day));
    }

    /// <summary>A week of the calendar — the whole of it, from the day the row starts on.</summary>
    private Task PickWeek(DateOnly monday)
    {
        pending = null;
        // The row starts on its Monday, so adding six days gives the Sunday and the range always
        // covers seven days.
        return Choose(new DateRange(monday, monday.AddDays(6)));
    }

    /// <summary>One of the named periods.</summary>
    private Task PickNamed(DateRange period)
    {
        pending = null;
        return Choose(period);
    }

    /// <summary>The month the calendar is showing — picked as a whole.</summary>
    private Task PickMonth()
    {
        pending = null;
        // The first of the next month less one day gives the shown month's last day, whatever its
        // length. For February 2024 that is 2024-02-01 to 2024-02-29.
        return Choose(new DateRange(shownMonth, shownMonth.AddMonths(1).AddDays(-1)));
    }

    /// <summary>Chosen — the unreadable text is forgotten, and the range set when it is a change.</summary>
    private async Task Choose(DateRange period)
    {
        // Any pick from the calendar replaces the typed text, so the refusal message for it is
        // dropped first.
        Unreadable.Forget();

        // Picking the range that is already chosen raises no change, though the unreadable text is
        // still forgotten.
        if (period != Value)
        {
            await ChangeAsync(period);
        }
    }

    /// <summary>The first of the month a day falls in.</summary>
    private static DateOnly MonthOf(DateOnly day) => CalendarMonth.Of(day);

    /// <summary>The short label a named period's button shows — the week's number, the month, the quarter or the year.</summary>
    private string NamedShort(NamedPart unit, DateRange period)
    {
        // Named periods always have both ends, so First is taken without a check. The label
        // describes the period's first day.
        var day = period.First!.Value;

        return unit.Letter switch
        {
            "w" => CalendarWeeks.Number(day, Culture).ToString(CultureInfo.InvariantCulture),
            "m" => Capitalised(Words.DateTimeFormat.GetAbbreviatedMonthName(day.Month).TrimEnd('.')),
            "q" => Text["RangeCalendar.QuarterShort", Quarter(day)],
            _ => day.Year.ToString(CultureInfo.InvariantCulture),
        };
    }

    /// <summary>
    /// The words a named period's button is read out as — its row, its unit, then which one it is.
    /// </summary>
    private string NamedWords(NamedPart which, NamedPart unit, DateRange period)
    {
        var day = period.First!.Value;
        var year = day.Year.ToString(CultureInfo.InvariantCulture);

        var whichOne = unit.Letter switch
        {
            "w" => Text["MonthCalendar.Week", CalendarWeeks.Number(day, Culture)].Value.ToLower(Words),
            "m" => MonthInSentence(day),
            "q" => Text["RangeCalendar.QuarterShort", Quarter(day)] + " " + year,
            _ => year,
        };

        // The row heading comes first, then the unit lowercased in the UI culture, then which one
        // it is. For example: "Last" + " " + "month" + ", " + month name.
        return Text[which.Heading] + " " + Text[unit.Heading].Value.ToLower(Words) + ", " + whichOne;
    }

    /// <summary>The number of the quarter a day falls in — one to four.</summary>
    private static int Quarter(DateOnly day) => (day.Month - 1) / 3 + 1;

    /// <summary>The Mondays the shown calendar's rows belong to.</summary>
    private IEnumerable<DateOnly> Mondays() => CalendarMonth.Mondays(shownMonth);

    private string DayClass(DateOnly day)
    {
        var classes = "range-calendar__day";

        // Only the month is compared. Grid days are at most a week from the shown month, so a
        // matching month number means the same month.
        if (day.Month != shownMonth.Month)
        {
            classes += " range-calendar__day--outside";
        }

        if (day == EffectiveToday)
        {
            classes += " range-calendar__day--today";
        }

        return State(day) switch
        {
            DayState.End => classes + " range-calendar__day--end",
            DayState.Between => classes + " range-calendar__day--between",
            _ => classes,
        };
    }

    /// <summary>Which of the things a day might be to the range being read.</summary>
    /// <remarks>
    /// Shown while a range is being begun as well: the first day is already an end of the half —
    /// the calendar has to say so, from there on.
    /// </remarks>
    private DayState State(DateOnly day)
    {
        // While a range is half picked, only its first day is marked. The old Value is ignored, so
        // the grid doesn't show two ranges at once.
        if (pending is { } start)
        {
            return day == start ? DayState.End : DayState.None;
        }

        if (Value is not { } current || !current.Contains(day))
        {
            return DayState.None;
        }

        // A one-day range is both First and Last, and it is drawn as an end.
        return day == current.First || day == current.Last
            ? DayState.End
            : DayState.Between;
    }

    /// <summary>
    /// What the calendar says a day is — "Tuesday, 22 May, today", "…, first day", "…, in the period".
    /// </summary>
    private string DayWords(DateOnly day)
    {
        var words = CalendarMonth.Said(day);

        if (day == EffectiveToday)
        {
            words += ", " + Text["MonthCalendar.TodaySaid"];
        }

        // While a range is being begun, only its first day gets a part. The chosen Value's ends
        // and inside aren't read out until pending is cleared.
        var part = pending is { } begun && day == begun
            ? "RangeCalendar.FirstDay"
            : pending is null && Value is { } range
                ? range.First == day && range.Last == day
                    ? "RangeCalendar.OnlyDay"
                    : range.First == day
                        ? "RangeCalendar.FirstDay"
                        : range.Last == day
                            ? "RangeCalendar.LastDay"
                            : range.Contains(day)
                                ? "RangeCalendar.InPeriod"
                                : null
                : null;

        return part is null ? words : words + ", " + Text[part];
    }

    private static IEnumerable<string> Weekdays() => CalendarMonth.Weekdays();
    private static string MonthName(DateOnly month) => CalendarMonth.Name(month);

    /// <summary>
    /// The month's name as it stands in a sentence.
    /// </summary>
    private static string MonthInSentence(DateOnly month) =>
        CalendarMonth.InSentence(month);

    private static string Capitalised(string name) => CalendarMonth.Capitalised(name);

    /// <summary>The day as yyyy-MM-dd — what the calendar cell tells the pick script to remember.</summary>
    private static string? Iso(DateOnly? day) =>
        day?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>The browser's script runtime, to load the calendar's script.</summary>
    [Inject] private IJSRuntime JavaScript { get; set; } = null!;

    /// <summary>The clock today is read from when <see cref="DateRangeField.Today"/> isn't set.</summary>
    [Inject] private TimeProvider Time { get; set; } = null!;
}
