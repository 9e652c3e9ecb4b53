using System.Globalization;
using Misadex.Application;
using Misadex.Application.Dates;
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
/// A month on a grid: one day per cell, Monday first, the marks of each day laid under its
/// number, and the month's name to step it — back a month, forward a month, back to today.
/// </summary>
/// <exception cref="InvalidOperationException">when no <see cref="Label" /> was given, or when neither or both of <see cref="Href" /> and a bound <c>ChosenChanged</c> were given.</exception>
public sealed class MonthCalendar : ComponentBase, IAsyncDisposable
{
    /// <summary>The component library's script module, imported from its own static assets.</summary>
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    private readonly Dictionary<DateOnly, ElementReference> dayElements = [];

    private CalendarPeriod shown;
    private CalendarPeriod laidMonth;
    private bool shownIsGuess;
    private DateOnly? chosenAsGiven;
    private DateOnly? browserToday;
    private DateOnly? keyed;
    private bool focusPending;
    private Layout layout = Layout.Nothing;
    private IJSObjectReference? script;

    [Inject]
    private IJSRuntime JavaScript { get; set; } = null!;

    [Inject]
    private TimeProvider Time { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <summary>What choosing a day in the calendar is for; the calendar's name to a screen reader.</summary>
    [Parameter]
    [EditorRequired]
    public string Label { get; set; } = string.Empty;

    /// <summary>The marks to show; those outside the shown month are left out.</summary>
    [Parameter]
    public IReadOnlyList<CalendarDayMark> Marks { get; set; } = [];

    /// <summary>The chosen day, if any.</summary>
    [Parameter]
    public DateOnly? Chosen { get; set; }

    /// <summary>Invoked with the day when one is chosen, and the component is bound to <see cref="Chosen" />.</summary>
    [Parameter]
    public EventCallback<DateOnly?> ChosenChanged { get; set; }

    /// <summary>
    /// Where a day's link goes, asked once per shown day. Omit it and the component says what it
    /// chose by raising <see cref="ChosenChanged" /> rather than by navigating — a day is either
    /// a link or an event, not one loosely the other.
    /// </summary>
    [Parameter]
    public Func<DateOnly, string?>? Href { get; set; }

    /// <summary>
    /// Where the stepper stands when something other than the browser's clock is the truth, which
    /// is a page's own notion of "today".
    /// </summary>
    [Parameter]
    public DateOnly? Today { get; set; }

    /// <summary>The month shown, for a page that remembers which one it is in.</summary>
    [Parameter]
    public CalendarPeriod Month { get; set; }

    /// <summary>Invoked when the shown month changes, so the page can keep <see cref="Month" />.</summary>
    [Parameter]
    public EventCallback<CalendarPeriod> MonthChanged { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object?>? AdditionalAttributes { get; set; }

    private IReadOnlyDictionary<string, object?>? Attributes
    {
        get => AdditionalAttributes.With("month-calendar");
    }

    private string Id { get; } = ElementIds.Next("month-calendar");

    /// <summary>
    /// What today is, as far as anyone but the server knows it: the page's word first, because a
    /// page that knows the date does not ask the browser, and the browser's clock second.
    /// </summary>
    private DateOnly? KnownToday => Today ?? browserToday;

    private DateOnly StepperToday => KnownToday ?? ClockDay;

    private DateOnly ClockDay => DateOnly.FromDateTime(Time.GetLocalNow().DateTime);

    /// <summary>For the numbers and short dates the grid shows.</summary>
    private static CultureInfo Culture => CultureInfo.CurrentCulture;

    /// <summary>For every word the component writes about a day.</summary>
    private static CultureInfo Words => CultureInfo.CurrentUICulture;

    /// <summary>
    /// The one day of the grid that takes the tab stop, so the grid is one stop for keyboard
    /// users: the day they arrow-keyed to, else <see cref="Chosen"/>, else <see cref="KnownToday"/>,
    /// as long as it is in the shown month, and else the month's first day.
    /// </summary>
    private DateOnly TabStop =>
        keyed is { } arrowedTo && shown.Contains(arrowedTo) ? arrowedTo
        : Chosen is { } chosen && shown.Contains(chosen) ? chosen
        : KnownToday is { } today && shown.Contains(today) ? today
        : shown.First;

    private string GridLabel =>
        Text["MonthCalendar.GridLabel", Label, Text["PeriodStepper.Month", Capitalised(Words.DateTimeFormat.GetMonthName(shown.First.Month)), shown.First.Year].Value].Value;

    protected override void OnParametersSet()
    {
        if (string.IsNullOrWhiteSpace(Label))
        {
            throw new InvalidOperationException("A month calendar says what choosing a day in it is for: give it a Label. It is the calendar's name to a screen reader.");
        }

        // Href and ChosenChanged must be given one without the other: with both missing or both
        // given the two sides of this comparison are equal and the component throws.
        if ((Href is null) == !ChosenChanged.HasDelegate)
        {
            throw new InvalidOperationException("A month calendar chooses a day in one way: give it Href, so each day is a link and the day lives in the address, or bind Chosen (@bind-Chosen), so each day is a button — one of the two, not both.");
        }

        // The shown month: what the page says (MonthChanged round-trips it), what Chosen says
        // when it changes, else the one already shown or, failing that, today's.
        if (Month != default)
        {
            // Normalised through Month so a period the page hands back, whatever day it starts on,
            // always shows a whole month.
            shown = CalendarPeriod.Month(Month.First);
            shownIsGuess = false;
        }
        else if (Chosen is { } chosen && Chosen != chosenAsGiven)
        {
            shown = CalendarPeriod.Month(chosen);
            shownIsGuess = false;
        }
        else if (shown == default)
        {
            // The month is a guess only when nobody but the server's clock said what today is; the
            // first interactive render may then move it to the browser's month.
            shownIsGuess = KnownToday is null;
            shown = CalendarPeriod.Month(KnownToday ?? ClockDay);
        }

        // Recorded after the month is decided, so the next parameter pass can tell a new Chosen
        // from one merely passed again.
        chosenAsGiven = Chosen;
        layout = Lay();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Script calls wait for the first interactive render: prerendering and static rendering
        // have no browser to ask.
        if (firstRender && RendererInfo.IsInteractive)
        {
            script = await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
            await script.InvokeVoidAsync("watchMonthCalendars");

            // Without the page's word, the browser's clock says what today is; a month shown only
            // because of the server's clock moves to the browser's.
            if (Today is null)
            {
                browserToday = await BrowserDay.TodayAsync(script, CancellationToken.None);

                // The browser's day replaces the shown month only while it still rests on the
                // server's clock and the page has not named a month; a month the page or the user
                // chose stays.
                if (browserToday is { } day && shownIsGuess && Month == default)
                {
                    shown = CalendarPeriod.Month(day);
                }

                // Cleared even when the browser gave no day, so a later pass never moves the month
                // on its own.
                shownIsGuess = false;
                // Laid out again because today's cell, its class and the legend's today key all
                // depend on KnownToday, which has just changed.
                layout = Lay();
                StateHasChanged();
            }

            // Tells a bound page which month was settled on when it gave none, so its Month
            // parameter agrees with the grid from here on.
            if (Month == default && MonthChanged.HasDelegate)
            {
                await MonthChanged.InvokeAsync(shown);
            }
        }

        // Focus waits for a render after the key press: the element for the target day exists, and
        // its ref is captured, only once the grid has drawn it. If the day has no ref yet,
        // focusPending stays set for a later render.
        if (focusPending && dayElements.TryGetValue(TabStop, out var element))
        {
            // Cleared before the await so a render that comes in while focus is moving does not
            // focus again.
            focusPending = false;
            await element.FocusAsync();
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (script is null)
        {
            return;
        }

        // Disposing after the circuit has gone throws JSDisconnectedException; that case is
        // swallowed so disposal finishes.
        try
        {
            await script.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // The circuit is gone: there is nothing to give back to.
        }
    }

    /// <summary>Steps to another month and reports it through <see cref="MonthChanged"/>.</summary>
    private async Task StepAsync(CalendarPeriod period)
    {
        shown = CalendarPeriod.Month(period.First);
        // A day keyed in the month left behind would no longer be in the shown month; clearing it
        // lets TabStop fall back to Chosen, today or the first day.
        keyed = null;
        layout = Lay();
        await MonthChanged.InvokeAsync(shown);
    }

    /// <summary>
    /// The stepper's back-to-today button: shows today's month and chooses today, by its link
    /// where the page gave one, else through <see cref="ChosenChanged"/>.
    /// </summary>
    private async Task TodayAsync()
    {
        var today = StepperToday;
        await StepAsync(CalendarPeriod.Month(today));

        if (Href is not null)
        {
            // Href is asked for a link to any day; a null result here would reach NavigateTo.
            Navigation.NavigateTo(Href(today)!);
        }
        else
        {
            await ChooseAsync(today);
        }
    }

    /// <summary>Chooses a day and reports it back through <c>ChosenChanged</c>.</summary>
    private Task ChooseAsync(DateOnly day)
    {
        // Kept as the keyed day so the tab stop stays on the chosen day even before the page
        // passes Chosen back.
        keyed = day;
        return ChosenChanged.InvokeAsync(day);
    }

    /// <summary>
    /// Arrow keys move among the days as on a grid, Home and End to the first and last of the
    /// week, and page keys a month at a time; the tab stop follows, and focus moves to it once
    /// the grid has rendered.
    /// </summary>
    /// <remarks>Modified keys are left to the browser.</remarks>
    private async Task KeyAsync(KeyboardEventArgs key, DateOnly day)
    {
        // Ctrl, Alt and Meta combinations reach the browser untouched, so its own shortcuts keep
        // working on the grid.
        if (key.CtrlKey || key.AltKey || key.MetaKey)
        {
            return;
        }

        var arrowedTo = key.Key switch
        {
            "ArrowLeft" => day.AddDays(-1),
            "ArrowRight" => day.AddDays(1),
            "ArrowUp" => day.AddDays(-7),
            "ArrowDown" => day.AddDays(7),
            "Home" => day.AddDays(-DaysFromMonday(day)),
            "End" => day.AddDays(6 - DaysFromMonday(day)),
            "PageUp" => day.AddMonths(-1),
            "PageDown" => day.AddMonths(1),
            _ => (DateOnly?)null,
        };

        if (arrowedTo is not { } target)
        {
            return;
        }

        keyed = target;
        focusPending = true;

        // A key that leaves the month steps the grid to the target's month and reports it, just as
        // the stepper does.
        if (!shown.Contains(target))
        {
            shown = CalendarPeriod.Month(target);
            layout = Lay();
            await MonthChanged.InvokeAsync(shown);
        }
    }

    /// <summary>
    /// Derives the grid's cells from the shown month and the marks within it, with the kinds of
    /// mark for the legend and the named marks for the list under the grid.
    /// </summary>
    private Layout Lay()
    {
        // The refs collected for the month laid out a moment ago name days that are not on this
        // one, and would send a selected day's focus to an element this pass never rendered.
        if (laidMonth != shown)
        {
            dayElements.Clear();
            laidMonth = shown;
        }

        // Marks dated outside the shown month never reach the grid, the legend or the list.
        var shownMarks = Marks.Where(mark => shown.Contains(mark.Date)).ToList();
        var byDay = shownMarks.ToLookup(mark => mark.Date);

        // A month that starts mid-week still opens on a Monday, with the days it drags from the
        // month before and after it laid beyond the shown month's ends rather than numbered.
        var monday = shown.First.AddDays(-DaysFromMonday(shown.First));

        var weeks = new List<Week>();

        // One row for each week that touches the month, from four rows (a 28-day February starting
        // on a Monday) up to six.
        for (var beginning = monday; beginning <= shown.Last; beginning = beginning.AddDays(7))
        {
            var days = Enumerable.Range(0, 7)
                .Select(offset => beginning.AddDays(offset))
                .Select(date => shown.Contains(date)
                    ? new Day(date, [.. byDay[date]])
                    : null)
                .ToList();

            // Each row is numbered by ISO week, taken from its Monday; the ISO week of a Monday is
            // the week of every day in that row.
            weeks.Add(new Week(ISOWeek.GetWeekOfYear(beginning.ToDateTime(TimeOnly.MinValue)), days));
        }

        var kinds = shownMarks
            .DistinctBy(mark => (mark.Glyph, mark.Words))
            .ToList();

        var named = shownMarks
            .Where(mark => !string.IsNullOrWhiteSpace(mark.Name))
            .OrderBy(mark => mark.Date)
            .ToList();

        return new Layout(
            Weeks: weeks,
            Kinds: kinds,
            Named: named,
            HasToday: KnownToday is { } t && shown.Contains(t),
            HasChosen: Chosen is { } c && shown.Contains(c));
    }

    /// <summary>
    /// Maps DayOfWeek, where Sunday is 0, to Monday-first: Monday 0 up to Sunday 6.
    /// </summary>
    private static int DaysFromMonday(DateOnly date) => ((int)date.DayOfWeek + 6) % 7;

    /// <summary>The weekday column heads, Monday first: two letters to show and the full name to speak.</summary>
    private static IEnumerable<(string Abbreviated, string Spoken)> Weekdays() =>
        from offset in Enumerable.Range(0, 7)
        select ((DayOfWeek)((offset + 1) % 7)) into day
        select (
            TwoLetters(Words.DateTimeFormat.GetAbbreviatedDayName(day)),
            Capitalised(Words.DateTimeFormat.GetDayName(day)));

    private static string TwoLetters(string abbreviated)
    {
        // Trailing dots from abbreviations are dropped before cutting to two letters.
        var word = abbreviated.TrimEnd('.');
        return word.Length <= 2 ? word : word[..2];
    }

    private static string Capitalised(string name)
    {
        // An empty name is returned as is, because name[0] would throw.
        return name.Length is 0
            ? name
            : $"{Words.TextInfo.ToUpper(name[0])}{name[1..]}";
    }

    private static string DayInWords(DateOnly date)
    {
        return date.ToString("D", Words);
    }

    /// <summary>
    /// Short dates are shown relative to the stepper's day, which falls back to the server clock
    /// when nothing better is known.
    /// </summary>
    private string Shown(DateOnly date) => ShortDate.Shown(date, StepperToday, Culture);

    private string MarkWords(CalendarDayMark mark) =>
        string.IsNullOrWhiteSpace(mark.Name)
            ? mark.Words
            : Text["MonthCalendar.NamedMark", mark.Words, mark.Name];

    /// <summary>
    /// Everything a day is, in the order somebody arriving at it gets it told: which day,
    /// whether it is today, and then each mark it carries.
    /// </summary>
    private string DayWords(Day day)
    {
        var saying = new List<string> { DayInWords(day.Date) };

        if (KnownToday is { } today && day.Date == today)
        {
            saying.Add(Text["MonthCalendar.TodaySaid"]);
        }

        saying.AddRange(day.Marks.Select(MarkWords));

        return string.Join(", ", saying);
    }

    /// <summary>
    /// A day's cell classes: the cell itself, then <c>--chosen</c>, <c>--today</c> and
    /// <c>--marked</c> where they apply.
    /// </summary>
    private string DayClasses(Day day)
    {
        // Chosen and KnownToday are nullable, so a null one never matches a day and its class is
        // left off.
        return "month-calendar__day"
            + (day.Date == Chosen ? " month-calendar__day--chosen" : string.Empty)
            + (day.Date == KnownToday ? " month-calendar__day--today" : string.Empty)
            + (day.Marks.Count > 0 ? " month-calendar__day--marked" : string.Empty);
    }

    private static string ToneClass(MarkerTone tone) => tone switch
    {
        MarkerTone.Positive => "month-calendar__mark--positive",
        MarkerTone.Attention => "month-calendar__mark--attention",
        MarkerTone.Urgent => "month-calendar__mark--urgent",
        _ => "month-calendar__mark--neutral",
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddMultipleAttributes(1, Attributes);
        builder.AddAttribute(2, "id", Id);
        builder.AddAttribute(3, "aria-label", Label);

        builder.OpenComponent<PeriodStepper>(4);
        builder.AddComponentParameter(5, "Period", shown);
        builder.AddComponentParameter(6, "PeriodChanged", EventCallback.Factory.Create<CalendarPeriod>(this, StepAsync));
        builder.AddComponentParameter(7, "Today", StepperToday);
        builder.AddComponentParameter(8, "OnToday", EventCallback.Factory.Create(this, TodayAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\n\n    ");

        builder.OpenElement(10, "table");
        builder.AddAttribute(11, "class", "month-calendar__grid");
        builder.AddAttribute(12, "role", "grid");
        builder.AddAttribute(13, "aria-label", GridLabel);

        builder.OpenElement(14, "thead");
        builder.OpenElement(15, "tr");
        builder.OpenElement(16, "th");
        builder.AddAttribute(17, "class", "month-calendar__week-heading");
        builder.AddAttribute(18, "scope", "col");
        builder.OpenElement(19, "abbr");
        builder.AddAttribute(20, "title", Text["MonthCalendar.WeekHeadingFull"].Value);
        builder.AddContent(21, Text["MonthCalendar.WeekHeading"].Value);
        builder.CloseElement();
        builder.CloseElement();

        foreach (var (abbreviated, spoken) in Weekdays())
        {
            builder.OpenElement(22, "th");
            builder.AddAttribute(23, "class", "month-calendar__weekday");
            builder.AddAttribute(24, "scope", "col");
            builder.OpenElement(25, "abbr");
            builder.AddAttribute(26, "title", spoken);
            builder.AddContent(27, abbreviated);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(28, "\n        ");

        builder.OpenElement(29, "tbody");

        foreach (var week in layout.Weeks)
        {
            builder.OpenElement(30, "tr");
            builder.OpenElement(31, "th");
            builder.AddAttribute(32, "class", "month-calendar__week");
            builder.AddAttribute(33, "scope", "row");
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "aria-hidden", "true");
            builder.AddContent(36, week.Number.ToString(Culture));
            builder.CloseElement();
            builder.AddMarkupContent(37, "\n                        ");
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "month-calendar__unseen");
            builder.AddContent(40, Text["MonthCalendar.Week", week.Number.ToString(Culture)].Value);
            builder.CloseElement();
            builder.CloseElement();

            foreach (var day in week.Days)
            {
                if (day is null)
                {
                    // A fixed empty cell for days outside the month keeps each row seven columns
                    // wide under the weekday heads.
                    builder.AddMarkupContent(41, "<td class=\"month-calendar__place\"></td>");
                    continue;
                }

                var date = day.Date;
                builder.OpenElement(42, "td");
                builder.AddAttribute(43, "class", "month-calendar__place");
                // Keyed by date so that the renderer, when the month changes, replaces cells
                // rather than reusing another day's element, its ref and its handlers.
                builder.SetKey(date);

                if (Href is not null)
                {
                    builder.OpenElement(44, "a");
                    builder.AddAttribute(45, "class", DayClasses(day));
                    builder.AddAttribute(46, "href", Href(date));
                    // Only one day per grid takes tabindex 0; the rest get -1 and are reached with
                    // the arrow keys.
                    builder.AddAttribute(47, "tabindex", date == TabStop ? 0 : -1);
                    builder.AddAttribute(48, "aria-current", date == Chosen ? "date" : null);
                    builder.AddAttribute(49, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, key => KeyAsync(key, date)));
                    // The captured ref overwrites any earlier one for the same date, so focus goes
                    // to the element rendered last.
                    builder.AddElementReferenceCapture(50, element => dayElements[date] = element);
                    builder.AddContent(51, Face(day));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(52, "button");
                    builder.AddAttribute(53, "type", "button");
                    builder.AddAttribute(54, "class", DayClasses(day));
                    builder.AddAttribute(55, "tabindex", date == TabStop ? 0 : -1);
                    builder.AddAttribute(56, "aria-current", date == Chosen ? "date" : null);
                    builder.AddAttribute(57, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, key => KeyAsync(key, date)));
                    builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseAsync(date)));
                    builder.AddElementReferenceCapture(59, element => dayElements[date] = element);
                    builder.AddContent(60, Face(day));
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        // The legend appears only when there is something in it to explain.
        if (layout.Kinds.Count > 0 || layout.HasToday || layout.HasChosen)
        {
            builder.OpenElement(61, "ul");
            builder.AddAttribute(62, "class", "month-calendar__legend");
            builder.AddAttribute(63, "aria-label", Text["MonthCalendar.Legend"].Value);

            if (layout.HasToday)
            {
                builder.OpenElement(64, "li");
                builder.AddAttribute(65, "class", "month-calendar__key");
                builder.OpenElement(66, "span");
                builder.AddAttribute(67, "class", "month-calendar__swatch month-calendar__swatch--today");
                builder.AddAttribute(68, "aria-hidden", "true");
                // HasToday was computed with KnownToday set, so the value is present here.
                builder.AddContent(69, KnownToday!.Value.Day);
                builder.CloseElement();
                builder.AddMarkupContent(70, "\n                    ");
                builder.OpenElement(71, "span");
                builder.AddContent(72, Text["MonthCalendar.Today"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            if (layout.HasChosen)
            {
                builder.OpenElement(73, "li");
                builder.AddAttribute(74, "class", "month-calendar__key");
                builder.OpenElement(75, "span");
                builder.AddAttribute(76, "class", "month-calendar__swatch month-calendar__swatch--chosen");
                builder.AddAttribute(77, "aria-hidden", "true");
                // HasChosen was computed with Chosen set, so the value is present here.
                builder.AddContent(78, Chosen!.Value.Day);
                builder.CloseElement();
                builder.AddMarkupContent(79, "\n                    ");
                builder.OpenElement(80, "span");
                builder.AddContent(81, Text["MonthCalendar.Chosen"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            foreach (var kind in layout.Kinds)
            {
                builder.OpenElement(82, "li");
                builder.AddAttribute(83, "class", "month-calendar__key");
                builder.OpenElement(84, "span");
                builder.AddAttribute(85, "class", "month-calendar__mark " + ToneClass(kind.Tone));
                builder.AddAttribute(86, "aria-hidden", "true");
                builder.OpenComponent<Icon>(87);
                builder.AddComponentParameter(88, "Glyph", kind.Glyph);
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(89, "\n                    ");
                builder.OpenElement(90, "span");
                builder.AddContent(91, kind.Words);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        if (layout.Named.Count > 0)
        {
            builder.OpenElement(92, "ul");
            builder.AddAttribute(93, "class", "month-calendar__named");

            foreach (var mark in layout.Named)
            {
                builder.OpenElement(94, "li");
                builder.AddContent(95, Text["MonthCalendar.NamedDay", Shown(mark.Date), mark.Name].Value);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>A day's cell content: its number and marks for the eye, its words for everyone else.</summary>
    private RenderFragment Face(Day day) => builder =>
    {
        builder.AddMarkupContent(96, "\n            ");
        builder.OpenElement(97, "span");
        builder.AddAttribute(98, "class", "month-calendar__face");
        builder.AddAttribute(99, "aria-hidden", "true");
        builder.OpenElement(100, "span");
        builder.AddAttribute(101, "class", "month-calendar__number");
        builder.AddContent(102, day.Date.Day.ToString(Culture));
        builder.CloseElement();

        if (day.Marks.Count > 0)
        {
            builder.OpenElement(103, "span");
            builder.AddAttribute(104, "class", "month-calendar__marks");

            foreach (var mark in day.Marks)
            {
                builder.OpenElement(105, "span");
                builder.AddAttribute(106, "class", "month-calendar__mark " + ToneClass(mark.Tone));
                builder.OpenComponent<Icon>(107);
                builder.AddComponentParameter(108, "Glyph", mark.Glyph);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(109, "\n            ");
        builder.OpenElement(110, "span");
        builder.AddAttribute(111, "class", "month-calendar__words");
        builder.AddContent(112, DayWords(day));
        builder.CloseElement();
        builder.AddMarkupContent(113, "\n        ");
    };

    private sealed record Layout(
        IReadOnlyList<Week> Weeks,
        IReadOnlyList<CalendarDayMark> Kinds,
        IReadOnlyList<CalendarDayMark> Named,
        bool HasToday,
        bool HasChosen)
    {
        public static Layout Nothing { get; } = new([], [], [], false, false);
    }

    private sealed record Week(int Number, IReadOnlyList<Day?> Days);

    private sealed record Day(DateOnly Date, IReadOnlyList<CalendarDayMark> Marks);
}
