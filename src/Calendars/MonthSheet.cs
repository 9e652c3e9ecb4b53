using System.Globalization;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Calendars;

/// <summary>
/// One month of a calendar, drawn as a month sheet: the seven days of a week on each row, one row
/// per week of the month, with the ISO 8601 number of every week the month reaches down the side.
///
/// <para>
/// Days before the month begins and after it ends continue the neighbouring months rather than
/// standing empty, because the weeks are whole weeks: a month that begins on a Thursday shows the
/// Monday, Tuesday and Wednesday before it. A day outside the month says which month it belongs to.
/// </para>
///
/// <para>
/// What can be said of a day lies on the day. A <see cref="CalendarDayMark"/> sits on its date as
/// its glyph, and its words are read with the date. The day that is today is marked aria-current
/// when the days are links. Days off, closed days and the page's own days are shaded. The legend
/// below lists, once each, every kind of day and every mark that occurs in the month.
/// </para>
///
/// <para>
/// The first day of the week is Monday.
/// </para>
///
/// <para>
/// Navigation between months is the caller's: the component draws the month it is given.
/// </para>
/// </summary>
public sealed class MonthSheet : ComponentBase
{
    /// <summary>The month to draw: the days of <see cref="Month"/> and those surrounding it that complete its weeks.</summary>
    [Parameter, EditorRequired]
    public CalendarPeriod Month { get; set; }

    /// <summary>The sheet's name, read once by a screen reader.</summary>
    [Parameter, EditorRequired]
    public string Label { get; set; } = string.Empty;

    /// <summary>What the page knows about individual days: their glyphs and words, listed once per kind in the legend.</summary>
    [Parameter]
    public IReadOnlyList<CalendarDayMark> Marks { get; set; } = [];

    /// <summary>The named days, whose names are shown beneath their dates.</summary>
    [Parameter]
    public IReadOnlyList<CalendarDay> Days { get; set; } = [];

    /// <summary>The days drawn as weekend. Defaults to Saturday and Sunday.</summary>
    [Parameter]
    public IReadOnlySet<DayOfWeek> Weekend { get; set; } = new HashSet<DayOfWeek> { DayOfWeek.Saturday, DayOfWeek.Sunday };

    /// <summary>The weekdays shaded as the page's own kind of day.</summary>
    [Parameter]
    public IReadOnlySet<DayOfWeek> OwnKindDays { get; set; } = new HashSet<DayOfWeek>();

    /// <summary>The body of a day, drawn below its first line.</summary>
    [Parameter]
    public RenderFragment<MonthSheetDay>? Day { get; set; }

    /// <summary>
    /// Links every day: when set, a day's date is a link to the address this returns for it.
    /// </summary>
    [Parameter]
    public Func<DateOnly, string?>? Href { get; set; }

    /// <summary>A figure set beside a day's number; an empty one is not drawn.</summary>
    [Parameter]
    public Func<DateOnly, string?>? Figure { get; set; }

    /// <summary>The day the sheet treats as today. When not given, the browser's date is used once the sheet is interactive.</summary>
    [Parameter]
    public DateOnly? Today { get; set; }

    /// <summary>Further attributes for the sheet's element.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object?>? AdditionalAttributes { get; set; }

    private IReadOnlyDictionary<string, object?>? Attributes =>
        ClassAttributes.With(AdditionalAttributes, "month-sheet");

    [Inject] private IJSRuntime JavaScript { get; set; } = null!;

    private DateOnly? browserToday;
    private readonly string Id = ElementIds.Next("month-sheet");

    private DateOnly? KnownToday => Today ?? browserToday;

    /// <summary>
    /// browserToday outlives parameter changes, so later calls to Lay keep marking the browser's
    /// today without asking again.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (string.IsNullOrWhiteSpace(Label))
            throw new InvalidOperationException("A month sheet says what it shows: give it a Label. It is the sheet's name to a screen reader.");

        if (Month == default)
            throw new InvalidOperationException("A month sheet shows a month the page owns: give it one, such as CalendarPeriod.Month(today).");

        // The layout only changes with the parameters, so it is worked out once per parameter set
        // rather than on every render.
        layout = Lay();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The browser's date needs JavaScript, which cannot run while prerendering. It is asked
        // for only once, on the first interactive render.
        if (!firstRender || !RendererInfo.IsInteractive) return;

        // A Today given by the caller always wins, so the browser is asked only when none was
        // given.
        if (KnownToday is null)
        {
            browserToday = await BrowserDay.TodayAsync(JavaScript);
            if (browserToday is not null)
            {
                // Whether a day is today is stored in the layout, so the layout has to be worked
                // out again before the new date can show.
                layout = Lay();
                StateHasChanged();
            }
        }
    }
    private static CultureInfo Culture => CultureInfo.CurrentCulture;
    private static CultureInfo Words => CultureInfo.CurrentUICulture;

    /// <summary>
    /// The layout the render tree is drawn from: the month's weeks with their numbers and days, and
    /// what the legend lists.
    /// </summary>
    private sealed record Layout(
        CalendarPeriod Month,
        IReadOnlyList<Week> Weeks,
        IReadOnlyList<CalendarDayMark> Kinds,
        bool HasToday,
        bool AnyOff,
        bool AnyClosed,
        bool AnyOwnKind,
        bool AnyOutside)
    {
        public static Layout Nothing { get; } = new(
            default, [], [], false, false, false, false, false);
    }

    private sealed record Week(int Number, IReadOnlyList<Drawn> Days);

    private sealed record Drawn(MonthSheetDay Day, IReadOnlyList<CalendarDayMark> Marks, CalendarDay? Name, bool Off, bool Closed, bool OwnKind);

    private Layout layout = Layout.Nothing;

    private Layout Lay()
    {
        // The period is rebuilt as the month of Month.First, so the grid always spans one whole
        // calendar month whatever period was passed in.
        var month = CalendarPeriod.Month(Month.First);
        // This steps back to the Monday on or before the first of the month. For a month beginning
        // on a Thursday it goes 3 days back, so the Monday, Tuesday and Wednesday before it fill
        // the first row.
        var first = month.First.AddDays(-DaysFromMonday(month.First));
        // This steps forward to the Sunday on or after the last of the month. A month ending on a
        // Tuesday (1) gets 5 more days, so every row holds exactly seven days.
        var last = month.Last.AddDays(6 - DaysFromMonday(month.Last));

        // Marks are kept for every day the grid shows, including days of the neighbouring months,
        // and dropped for dates outside it.
        var marks = Marks.Where(mark => mark.Date >= first && mark.Date <= last).ToList();
        var byDay = marks.ToLookup(mark => mark.Date);
        var named = CalendarDayKinds.Named(Days, first, last);

        var weeks = new List<Week>();
        for (var monday = first; monday <= last; monday = monday.AddDays(7))
        {
            var days = Enumerable.Range(0, 7)
                .Select(offset => monday.AddDays(offset))
                .Select(date => new Drawn(
                    new MonthSheetDay(date, month.Contains(date), KnownToday is { } knownToday && date == knownToday),
                    new List<CalendarDayMark>(byDay[date]),
                    named.GetValueOrDefault(date),
                    CalendarDayKinds.IsOff(date, named.GetValueOrDefault(date), Weekend),
                    CalendarDayKinds.IsClosed(named.GetValueOrDefault(date)),
                    CalendarDayKinds.IsOwnKind(date, named.GetValueOrDefault(date), Weekend, OwnKindDays)))
                .ToList();
            // Each week is numbered from its Monday. Because ISO weeks run Monday to Sunday, that
            // number holds for all seven days. Around New Year the number can be 52 or 53 in
            // January, or 1 in December.
            weeks.Add(new Week(ISOWeek.GetWeekOfYear(monday.ToDateTime(TimeOnly.MinValue)), days));
        }

        var drawn = weeks.SelectMany(week => week.Days).ToList();
        return new Layout(
            month,
            weeks,
            new List<CalendarDayMark>(marks.DistinctBy(mark => (mark.Glyph, mark.Words))),
            drawn.Any(day => day.Day.IsToday),
            drawn.Any(day => day.Off),
            drawn.Any(day => day.Closed),
            drawn.Any(day => day.OwnKind),
            drawn.Any(day => !day.Day.InMonth));
    }

    /// <summary>
    /// DayOfWeek counts Sunday as 0, so adding 6 and taking the remainder by 7 turns it into a
    /// count from Monday: Monday gives 0, Thursday (4) gives 3 and Sunday (0) gives 6.
    /// </summary>
    private static int DaysFromMonday(DateOnly date) => ((int)date.DayOfWeek + 6) % 7;

    private static IEnumerable<(string Weekday, string Words)> Weekdays() =>
        Enumerable.Range(0, 7)
            .Select(offset => (DayOfWeek)((offset + 1) % 7))
            .Select(day => (Weekday(day), Capitalised(Words.DateTimeFormat.GetDayName(day))));

    /// <summary>
    /// Some cultures end abbreviated day names with a period. It is trimmed so the headings stay
    /// short.
    /// </summary>
    private static string Weekday(DayOfWeek day) => Capitalised(Words.DateTimeFormat.GetAbbreviatedDayName(day).TrimEnd('.'));

    /// <summary>
    /// An empty name is returned as it is, because there is no first letter to raise.
    /// </summary>
    private static string Capitalised(string name) => name.Length == 0 ? name : Words.TextInfo.ToUpper(name[0]) + name[1..];

    /// <summary>
    /// The month name is trimmed of its period the same way, and it is shown only on days outside
    /// the month.
    /// </summary>
    private static string MonthAbbreviation(DateOnly date) => Words.DateTimeFormat.GetAbbreviatedMonthName(date.Month).TrimEnd('.');

    private string DayState(Drawn day)
    {
        var said = new List<string>();
        // Today is said first.
        if (day.Day.IsToday) said.Add(Text["MonthCalendar.TodaySaid"]);
        // The day's own name comes before its marks, unless a mark already carries it.
        if (day.Name is { } name && !day.Marks.Any(mark => mark.Name == name.Name))
            said.Add(name.Name);
        // A mark without a name is read by its words alone. A named mark's words and name are read
        // through the localized NamedMark text.
        said.AddRange(day.Marks.Select(mark => string.IsNullOrWhiteSpace(mark.Name) ? mark.Words : Text["MonthCalendar.NamedMark", [mark.Words, mark.Name]]));

        return string.Join(", ", said);
    }

    private static string DateSaid(Drawn day) => day.Day.Date.ToString("D", Words);

    /// <summary>
    /// The strongest tone among a day's marks, or none for a day without marks.
    /// </summary>
    private static MarkerTone? Band(Drawn day)
    {
        if (day.Marks.Count == 0) return null;

        // "Strongest" follows the order of the MarkerTone values: the mark whose value is greatest
        // sets the day's band.
        return day.Marks.Max(mark => mark.Tone);
    }

    private static string DayClasses(Drawn day)
    {
        var classes = "month-sheet__day"
            + (day.Day.InMonth ? string.Empty : " month-sheet__day--outside")
            + (day.Day.IsToday ? " month-sheet__day--today" : string.Empty)
            + (day.Off ? " month-sheet__day--off" : string.Empty)
            + (day.Closed ? " month-sheet__day--closed" : string.Empty)
            + (day.OwnKind ? " month-sheet__day--own-kind" : string.Empty)
            + (day.Marks.Count > 0 ? " month-sheet__day--marked" : string.Empty);

        return Band(day) is { } tone ? classes + " month-sheet__day--" + ToneName(tone) : classes;
    }

    private static string ToneName(MarkerTone tone) => tone switch
    {
        MarkerTone.Positive => "positive",
        MarkerTone.Attention => "attention",
        MarkerTone.Urgent => "urgent",
        _ => "neutral",
    };

    private static string MarkClass(MarkerTone tone) => "month-sheet__mark month-sheet__mark--" + ToneName(tone);

    /// <summary>
    /// Once the page has its own kind of day, the days-off entry names the weekend days, so the two
    /// legend entries can be told apart.
    /// </summary>
    private string DayOffWords => OwnKindDays.Count == 0 ? Text["LaneCalendar.DayOff"] : Text["Calendar.DaysOffNamed", CalendarDayKinds.DayNames(Weekend, Words)];

    private string WeekLabel(Week week) => Text["MonthCalendar.Week", week.Number.ToString(Culture)];

    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddMultipleAttributes(1, Attributes!);
        builder.AddAttribute(2, "id", Id);
        builder.AddAttribute(3, "aria-label", Label);

        // The weekday headings, with the week-number column first.
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "month-sheet__weekdays");
        builder.AddAttribute(6, "aria-hidden", "true");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "month-sheet__week-heading");
        builder.AddContent(9, Text["MonthCalendar.WeekHeading"].Value);
        builder.CloseElement();
        foreach (var (weekday, words) in Weekdays())
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "month-sheet__weekday-heading");
            builder.AddAttribute(12, "title", words);
            builder.AddContent(13, weekday);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(14, "ol");
        builder.AddAttribute(15, "class", "month-sheet__weeks");
        foreach (var week in layout.Weeks)
        {
            builder.OpenElement(16, "li");
            builder.AddAttribute(17, "class", "month-sheet__week");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "month-sheet__week-number");
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "month-sheet__week-short");
            // The short week number is for sight only. The long label beside it is what gets read.
            builder.AddAttribute(22, "aria-hidden", "true");
            builder.AddContent(23, week.Number.ToString(Culture));
            builder.CloseElement();
            builder.AddContent(24, " ");
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "month-sheet__week-long");
            builder.AddContent(27, WeekLabel(week));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(28, "ol");
            builder.AddAttribute(29, "class", "month-sheet__days");
            // Each week's list is named by its week label, so a screen reader can say which week
            // it is in.
            builder.AddAttribute(30, "aria-label", WeekLabel(week));
            foreach (var day in week.Days)
            {
                builder.OpenElement(31, "li");
                builder.AddAttribute(32, "class", DayClasses(day));
                // Each day is keyed by its date, so when the month changes, Blazor matches day
                // elements by date rather than by position.
                builder.SetKey(day.Day.Date);

                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", Href is null ? "month-sheet__line" : "month-sheet__line month-sheet__line--link");
                if (Href is not null)
                {
                    builder.OpenElement(35, "a");
                    builder.AddAttribute(36, "class", "month-sheet__date");
                    builder.AddAttribute(37, "href", Href(day.Day.Date));
                    // aria-current is written only for today. A null value drops the attribute.
                    builder.AddAttribute(38, "aria-current", day.Day.IsToday ? "date" : null);
                    builder.AddContent(39, Face(day));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(40, "span");
                    builder.AddAttribute(41, "class", "month-sheet__date");
                    // Without links, only marked days can be reached by keyboard, so a screen
                    // reader can land on their state words. A null value leaves the attribute out.
                    builder.AddAttribute(42, "tabindex", day.Marks.Count > 0 ? "0" : null);
                    builder.AddContent(43, Face(day));
                    builder.CloseElement();
                }

                var figure = Figure?.Invoke(day.Day.Date);
                if (!string.IsNullOrEmpty(figure))
                {
                    builder.OpenElement(44, "span");
                    builder.AddAttribute(45, "class", "month-sheet__figure");
                    builder.AddContent(46, figure);
                    builder.CloseElement();
                }
                builder.CloseElement();

                if (day.Name is { } name)
                {
                    builder.OpenElement(47, "p");
                    builder.AddAttribute(48, "class", "month-sheet__name");
                    // The name is hidden from screen readers because DayState already reads it
                    // with the date.
                    builder.AddAttribute(49, "aria-hidden", "true");
                    builder.AddContent(50, name.Name);
                    builder.CloseElement();
                }

                if (Day is not null)
                {
                    builder.OpenElement(51, "div");
                    builder.AddAttribute(52, "class", "month-sheet__content");
                    builder.AddContent(53, Day(day.Day));
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        // The legend is drawn only when at least one kind of day or mark appears on the sheet.
        if (layout.Kinds.Count > 0 || layout.HasToday || layout.AnyOff || layout.AnyClosed || layout.AnyOwnKind || layout.AnyOutside)
        {
            builder.OpenElement(54, "ul");
            builder.AddAttribute(55, "class", "month-sheet__legend");
            builder.AddAttribute(56, "aria-label", Text["MonthCalendar.Legend"].Value);

            if (layout.HasToday)
            {
                // A region gives LegendKey its own sequence numbers, so its 0 to 7 do not clash
                // with the numbers used here. Each call uses its own region number.
                builder.OpenRegion(57);
                LegendKey(builder, "today", Text["MonthCalendar.Today"]);
                builder.CloseRegion();
            }

            foreach (var kind in layout.Kinds)
            {
                builder.OpenElement(58, "li");
                builder.AddAttribute(59, "class", "month-sheet__key");
                builder.OpenElement(60, "span");
                builder.AddAttribute(61, "class", MarkClass(kind.Tone));
                builder.AddAttribute(62, "aria-hidden", "true");
                builder.OpenComponent<Icon>(63);
                builder.AddComponentParameter(64, "Glyph", kind.Glyph);
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddContent(65, " ");
                builder.OpenElement(66, "span");
                builder.AddContent(67, kind.Words);
                builder.CloseElement();
                builder.CloseElement();
            }

            if (layout.AnyOff)
            {
                builder.OpenRegion(68);
                LegendKey(builder, "off", DayOffWords);
                builder.CloseRegion();
            }

            if (layout.AnyOwnKind)
            {
                builder.OpenRegion(69);
                LegendKey(builder, "own-kind", CalendarDayKinds.DayNames(OwnKindDays, Words));
                builder.CloseRegion();
            }

            if (layout.AnyClosed)
            {
                builder.OpenRegion(70);
                LegendKey(builder, "closed", Text["LaneCalendar.Closed"]);
                builder.CloseRegion();
            }

            if (layout.AnyOutside)
            {
                builder.OpenRegion(71);
                LegendKey(builder, "outside", Text["MonthSheet.Outside"]);
                builder.CloseRegion();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private static void LegendKey(RenderTreeBuilder builder, string swatch, string words)
    {
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", "month-sheet__key");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "month-sheet__swatch month-sheet__swatch--" + swatch);
        builder.AddAttribute(4, "aria-hidden", "true");
        builder.CloseElement();
        builder.AddContent(5, " ");
        builder.OpenElement(6, "span");
        builder.AddContent(7, words);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// A day's first line: the weekday, number, month when outside it and the marks' glyphs as seen,
    /// with the date and its state as read.
    /// </summary>
    private RenderFragment Face(Drawn day) => builder =>
    {
        // The visible face is hidden from screen readers. The spans after it read the full date
        // and state in its place.
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "month-sheet__face");
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "month-sheet__weekday");
        builder.AddContent(5, Weekday(day.Day.Date.DayOfWeek));
        builder.CloseElement();
        builder.AddContent(6, " ");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "month-sheet__number");
        builder.AddContent(9, day.Day.Date.Day.ToString(Culture));
        builder.CloseElement();
        if (!day.Day.InMonth)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "month-sheet__month");
            builder.AddContent(12, MonthAbbreviation(day.Day.Date));
            builder.CloseElement();
        }
        foreach (var mark in day.Marks)
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", MarkClass(mark.Tone));
            builder.OpenComponent<Icon>(15);
            builder.AddComponentParameter(16, "Glyph", mark.Glyph);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();

        var state = DayState(day);
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "month-sheet__words");
        builder.OpenElement(19, "span");
        builder.AddAttribute(20, "class", "month-sheet__date-said");
        builder.AddContent(21, DateSaid(day));
        // The comma between the date and the state is written only when there is a state to follow
        // it.
        builder.AddContent(22, state.Length > 0 ? ", " : "");
        builder.CloseElement();
        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "class", "month-sheet__state");
        builder.AddContent(25, state);
        builder.CloseElement();
        builder.CloseElement();
    };
}
