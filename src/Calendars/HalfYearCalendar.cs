using System.Globalization;
using Misadex.Application.Dates;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Calendars;

/// <summary>
/// Draws up to <see cref="MostMonths"/> months together, side by side, each month a column
/// of its days.
///
/// Each <see cref="CalendarLane"/> gets a slot on every day, and a span of that lane is drawn
/// as a coloured line through the slots it covers. A legend names the categories and marks
/// what the grid shows: tentative spans, days off, the organisation's own days off, closed
/// days and today.
///
/// Where <see cref="FocusedLaneChanged"/> is given, a lane can be put in focus by clicking
/// its name or one of its lines, and clicking again takes it out of focus.
///
/// Dates are shown in <see cref="CultureInfo.CurrentCulture"/> and the words for weekdays
/// and months come from <see cref="CultureInfo.CurrentUICulture"/>.
/// </summary>
public sealed class HalfYearCalendar : ComponentBase
{
    /// <summary>The most months drawn side by side.</summary>
    private const int MostMonths = 12;

    /// <summary>
    /// Each category's <see cref="CalendarCategory.Colour"/> picks one of these slots, numbered
    /// from 1, and the stylesheet draws the swatch and the line in that slot's colour.
    /// </summary>
    private const int MostColours = 8;

    /// <summary>
    /// The months to draw — the first day of the first and the last day of the last, whatever
    /// their days; whole months are drawn whatever the first and the last days cut.
    /// At most <see cref="MostMonths"/>.
    /// </summary>
    [Parameter, EditorRequired]
    public DateOnly First { get; set; }

    /// <summary>See <see cref="First"/>.</summary>
    [Parameter, EditorRequired]
    public DateOnly Last { get; set; }

    /// <summary>Which day is today, marked so the grid shows what is going on now.</summary>
    [Parameter, EditorRequired]
    public DateOnly Today { get; set; }

    /// <summary>
    /// What to show when no lane has a <see cref="CalendarSpan"/> in the range.
    /// Drawn once, above the months, whatever the number of months or of lanes.
    /// </summary>
    [Parameter]
    public RenderFragment? Empty { get; set; }

    /// <summary>
    /// The <see cref="CalendarLane.Key"/> of the lane in focus, if there is one.
    /// </summary>
    [Parameter]
    public object? FocusedLane { get; set; }

    /// <summary>
    /// Told when a lane is picked or un-picked, so <see cref="FocusedLane"/> stays one
    /// binding away. Giving this is what makes the lanes' names buttons.
    /// </summary>
    [Parameter]
    public EventCallback<object?> FocusedLaneChanged { get; set; }

    /// <summary>
    /// Name, title, style, anything Blazor applies to an element — the figure's own.
    /// <c>role</c> is the caller's to give.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object?>? AdditionalAttributes { get; set; }

    /// <summary>Lanes can be put in focus only when someone is told of it.</summary>
    private bool Focusable => FocusedLaneChanged.HasDelegate;

    /// <summary>
    /// The focusing class shows only when a lane really is in focus, which Lay allows only when the
    /// calendar is focusable.
    /// </summary>
    private IReadOnlyDictionary<string, object?> Attributes =>
        AdditionalAttributes.With(
            "half-year-calendar" + (Focusable ? " half-year-calendar--focusable" : string.Empty) +
            (layout.Focused is not null ? " half-year-calendar--focusing" : string.Empty));

    /// <summary>
    /// How the dates and numbers are shown is a display choice and so the culture's.
    /// </summary>
    private static CultureInfo Culture => CultureInfo.CurrentCulture;

    /// <summary>
    /// The language the words are in is <see cref="CultureInfo.CurrentUICulture"/>.
    /// </summary>
    private static CultureInfo Words => CultureInfo.CurrentUICulture;

    protected override void OnParametersSet()
    {
        // Every check here runs before Lay, so a throw leaves the previous layout in place.
        if (string.IsNullOrWhiteSpace(Label))
        {
            throw new InvalidOperationException(
                "A half-year calendar says what it shows: give it a Label. It is the calendar's " +
                "name to a screen reader.");
        }

        if (Last < First)
        {
            throw new InvalidOperationException(
                $"A half-year calendar's last day, {Last:O}, is before its first, {First:O}.");
        }

        // Whole months are counted and days ignored: 2024-07-15 to 2025-06-01 gives 1 × 12 + (6 −
        // 7) + 1 = 12 months, which is still allowed.
        var months = (Last.Year - First.Year) * 12 + (Last.Month - First.Month) + 1;

        if (months > MostMonths)
        {
            throw new InvalidOperationException(
                $"A half-year calendar draws at most {MostMonths} months side by side; " +
                $"{First:O} to {Last:O} is {months}.");
        }

        foreach (var category in Categories)
        {
            // Colours are slots 1 to MostColours because LineClasses, LabelClasses and Swatch
            // write the number straight into a class name that the stylesheet must know.
            if (category.Colour is < 1 or > MostColours)
            {
                throw new InvalidOperationException(
                    $"The category \"{category.Name}\" takes colour {category.Colour}; there are " +
                    $"{MostColours}, numbered from 1 (Design Manual §5, Categories).");
            }
        }

        if (Focusable)
        {
            // Focus is found by comparing keys with Equals, so a lane without a Key could never be
            // told apart from another one.
            var unkeyed = Lanes.FirstOrDefault(lane => lane.Key == null);

            if (unkeyed is not null)
            {
                throw new InvalidOperationException(
                    "A half-year calendar whose lane can be put in focus tells its lanes apart by " +
                    $"their Key, and the lane \"{unkeyed.Title}\" has none: give every " +
                    "CalendarLane a Key.");
            }
        }

        layout = Lay();
    }

    /// <summary>
    /// A null FocusedLane matches no lane, even one whose Key is null, so nothing is in focus.
    /// </summary>
    private bool IsFocused(CalendarLane lane) => FocusedLane is not null && Equals(lane.Key, FocusedLane);

    /// <summary>
    /// Clicking the lane in focus sends null and so takes it out of focus; clicking any other lane
    /// sends that lane's Key.
    /// </summary>
    private Task ToggleFocusAsync(CalendarLane lane) =>
        FocusedLaneChanged.InvokeAsync(IsFocused(lane) ? null : lane.Key);

    /// <summary>
    /// Where each lane's line is, for each day of the grid.
    ///
    /// Whole months are drawn whatever <see cref="First"/> and <see cref="Last"/> cut, because
    /// a grid that stops in the middle of a month is harder to read than one that shows a little
    /// more than was asked.
    /// </summary>
    private Layout Lay()
    {
        // The grid always starts on the first of First's month, whatever day First falls on.
        var start = new DateOnly(First.Year, First.Month, 1);
        // This is the last day of Last's month: for Last on 2024-02-10, 2024-03-01 minus one day
        // gives 2024-02-29.
        var end = new DateOnly(Last.Year, Last.Month, 1).AddMonths(1).AddDays(-1);
        var named = CalendarDayKinds.Named(Days, start, end);
        var lone = Lanes.Count == 1;
        var lines = new Dictionary<(int Lane, DateOnly Date), DrawnLine>();

        for (var lane = 0; lane < Lanes.Count; lane++)
        {
            // Only spans that overlap the grid are kept, and a span whose Last is before its First
            // is dropped. Ordering by First lets the span that begins earliest claim any day two
            // spans share; OrderBy is stable, so spans with the same First keep the lane's own
            // order.
            var spans = Lanes[lane].Spans.Where(span => span.Last >= start && span.First <= end && span.Last >= span.First)
                .OrderBy(span => span.First);

            foreach (var span in spans)
            {
                // The span is clipped to the grid. Starts and Ends are still compared with the
                // span's own days, so a span that began before the grid has no start drawn on the
                // grid's first day.
                var from = span.First < start ? start : span.First;
                var to = span.Last > end ? end : span.Last;

                for (var date = from; date <= to; date = date.AddDays(1))
                {
                    // The label sits on the first drawn day of the span and again on every first
                    // of a month. Each month is its own column, so without this a span that
                    // crosses a month would be unnamed in the later column.
                    var labelled = date == from || date.Day == 1;

                    // First-wins, so a span wins over one that begins later.
                    lines.TryAdd((lane, date), new DrawnLine(span, labelled, date == span.First, date == span.Last));
                }
            }
        }

        List<DrawnMonth> months = [];
        var month = start;

        while (month <= end)
        {
            // One row for each day of the month: 28 to 31 of them.
            var days = Enumerable.Range(1, DateTime.DaysInMonth(month.Year, month.Month))
                .Select(day => new DateOnly(month.Year, month.Month, day))
                .Select(date =>
                {
                    // The lookup gives null for an ordinary day with no name.
                    var name = named.GetValueOrDefault(date);

                    return new DrawnDay(
                        date,
                        CalendarDayKinds.IsOff(date, name, Weekend),
                        CalendarDayKinds.IsClosed(name),
                        CalendarDayKinds.IsOwnKind(date, name, Weekend, OwnKindDays),
                        name,
                        date == Today,
                        [.. Enumerable.Range(0, Lanes.Count)
                            .Select(lane => lines.GetValueOrDefault((lane, date)))]);
                })
                .ToList();

            months.Add(new DrawnMonth(month, days));
            month = month.AddMonths(1);
        }

        // All the days, flattened, feed the legend's flags, so a key shows only when the grid
        // holds such a day.
        var drawn = months.SelectMany(month => month.Days).ToList();

        return new Layout(
            months,
            lone,
            lines.Values.Any(line => line.Span.Tentative),
            drawn.Any(day => day.Off),
            drawn.Any(day => day.Closed),
            drawn.Any(day => day.OwnKind),
            drawn.Any(day => day.IsToday),
            lines.Count > 0,
            Focusable ? Lanes.FirstOrDefault(IsFocused) : null);
    }

    /// <summary>The month's name, in full, with its year on the first month drawn and on January.</summary>
    private string MonthName(DrawnMonth month, int index)
    {
        // Some languages write the month's name in lower case; as a heading it is capitalised.
        var name = Capitalised(Words.DateTimeFormat.GetMonthName(month.First.Month));

        // The year is shown on the first column and on each January, so a range that crosses into
        // a new year shows where the year changes.
        return index == 0 || month.First.Month == 1
            ? $"{name} {month.First.Year.ToString(Culture)}"
            : name;
    }

    /// <summary>
    /// The abbreviated name the culture gives the weekday, without a trailing full stop and
    /// cut to at most two of its letters.
    /// </summary>
    private static string Weekday(DateOnly date)
    {
        // The full stop is trimmed before the name is cut, so "Mo." becomes "Mo" and "Tues"
        // becomes "Tu".
        var name = Words.DateTimeFormat.GetAbbreviatedDayName(date.DayOfWeek).TrimEnd('.');
        return name.Length <= 2 ? name : name[..2];
    }

    /// <summary>
    /// <paramref name="name"/> with its first letter made a capital.
    /// </summary>
    private static string Capitalised(string name) =>
        name is [var first, ..] ? Words.TextInfo.ToUpper(first) + name[1..] : name;

    /// <summary>
    /// The number of the week, shown on each Monday and on the first day of the grid, so the
    /// first rows have a number too. It is written in the culture's digits.
    /// </summary>
    private static string? WeekNumber(DateOnly date, bool first) =>
        date.DayOfWeek == DayOfWeek.Monday || first
            ? CalendarWeeks.Number(date.AddDays(-(((int)date.DayOfWeek + 6) % 7)), Culture).ToString(Culture)
            : null;

    /// <summary>The week's number gets a title, not just the digits.</summary>
    private string? WeekTitle(DateOnly date, bool first) =>
        WeekNumber(date, first) is { } number
            ? Text["HalfYearCalendar.WeekSaid", number].Value
            : null;

    private static string DayClasses(DrawnDay day) =>
        $"half-year-calendar__day{(day.Off ? " half-year-calendar__day--off" : string.Empty)}" +
        $"{(day.Closed ? " half-year-calendar__day--closed" : string.Empty)}" +
        $"{(day.OwnKind ? " half-year-calendar__day--own-kind" : string.Empty)}" +
        $"{(day.IsToday ? " half-year-calendar__day--today" : string.Empty)}" +
        $"{(day.Date.DayOfWeek == DayOfWeek.Monday && day.Date.Day > 1 ? " half-year-calendar__day--week-start" : string.Empty)}";

    /// <summary>
    /// The classes of one of the day's slots: taken where the lane has a line that day, and
    /// focused where the lane is in focus.
    /// </summary>
    private string SlotClasses(CalendarLane lane, DrawnLine? line) =>
        $"half-year-calendar__slot" +
        $"{(line is not null ? " half-year-calendar__slot--taken" : string.Empty)}" +
        $"{(IsFocused(lane) ? " half-year-calendar__slot--focused" : string.Empty)}";

    private static string LineClasses(DrawnLine line) =>
        $"half-year-calendar__line half-year-calendar__line--colour-{line.Span.Category?.Colour.ToString(CultureInfo.InvariantCulture) ?? "none"}" +
        $"{(line.Span.Tentative ? " half-year-calendar__line--tentative" : string.Empty)}" +
        $"{(line.Starts ? " half-year-calendar__line--starts" : string.Empty)}" +
        $"{(line.Ends ? " half-year-calendar__line--ends" : string.Empty)}";

    /// <summary>
    /// The label takes the span's colour.
    /// </summary>
    private static string LabelClasses(DrawnLine line) =>
        $"half-year-calendar__label half-year-calendar__line--colour-{line.Span.Category?.Colour.ToString(CultureInfo.InvariantCulture) ?? "none"}" +
        $"{(line.Span.Tentative ? " half-year-calendar__label--tentative" : string.Empty)}";

    /// <summary>A legend's coloured square, in the category's colour.</summary>
    private static string Swatch(CalendarCategory category) =>
        $"half-year-calendar__swatch half-year-calendar__line--colour-{category.Colour.ToString(CultureInfo.InvariantCulture)}";

    /// <summary>
    /// A line's label in the grid: the span's own text where the calendar shows a single lane,
    /// otherwise the lane's abbreviation where there is one, or else its title.
    /// </summary>
    private string LabelText(CalendarLane lane, CalendarSpan span) =>
        layout.Single ? span.Text : lane.Abbreviation ?? lane.Title;

    /// <summary>
    /// A 1-based number, in the invariant culture.
    /// </summary>
    private static string Place(int index) => (index + 1).ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// How a date is shown to the people looking at it: the short date,
    /// <see cref="ShortDate"/>.
    /// </summary>
    private string Shown(DateOnly date) => ShortDate.Shown(date, Today, Culture);

    /// <summary>
    /// The legend's words for a day off: the plain words when the organisation has no days
    /// off of its own kind, otherwise the weekend's days by name.
    /// </summary>
    private string DayOffWords =>
        OwnKindDays.Count == 0 ? Text["LaneCalendar.DayOff"] : Text["Calendar.DaysOffNamed", CalendarDayKinds.DayNames(Weekend, Words)];

    /// <summary>
    /// The organisation's own days off, by name.
    /// </summary>
    private string OwnKindWords => CalendarDayKinds.DayNames(OwnKindDays, Words);

    /// <summary>
    /// What a line is, in words: whose, what, and which days.
    /// </summary>
    private string SpanWords(CalendarLane lane, CalendarSpan span)
    {
        // A one-day span shows a single date, not an interval from a day to the same day.
        var dates = span.First == span.Last
            ? Shown(span.First)
            : Interval.Written(Shown(span.First), Shown(span.Last));

        // Both texts take the same three arguments: the lane's title, the span's text and the
        // dates.
        return span.Tentative
            ? Text["HalfYearCalendar.TentativeSpan", lane.Title, span.Text, dates]
            : Text["HalfYearCalendar.Span", lane.Title, span.Text, dates];
    }

    /// <summary>The component's own words.</summary>
    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = default!;

    /// <summary>
    /// The figure: the legend, the lanes' names where there is more than one lane, the
    /// empty content where no lane has a span, and the months.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "figure");
        // The caller's attributes go first. The id and aria-label added after them take precedence
        // over any the caller gives.
        __builder.AddMultipleAttributes(1, Attributes);
        __builder.AddAttribute(2, "id", Id);
        __builder.AddAttribute(3, "aria-label", Label);
        __builder.OpenElement(4, "ul");
        __builder.AddAttribute(5, "class", "half-year-calendar__legend");
        __builder.AddAttribute(6, "aria-label", (string?)Text["LaneCalendar.Legend"]);
        foreach (var category in Categories)
        {
            __builder.OpenElement(7, "li");
            __builder.AddAttribute(8, "class", "half-year-calendar__key");
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", Swatch(category));
            __builder.AddAttribute(11, "aria-hidden", "true");
            if (category.Glyph is { } legendGlyph)
            {
                __builder.OpenComponent<Icon>(12);
                __builder.AddComponentParameter(13, "Glyph", legendGlyph);
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(14, "\n                ");
            __builder.OpenElement(15, "span");
            __builder.AddContent(16, category.Name);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // Each key below shows only when the grid holds what it explains.
        if (layout.AnyTentative)
        {
            __builder.OpenElement(17, "li");
            __builder.AddAttribute(18, "class", "half-year-calendar__key");
            __builder.OpenElement(19, "span");
            __builder.AddAttribute(20, "class", "half-year-calendar__swatch half-year-calendar__swatch--tentative");
            __builder.AddAttribute(21, "aria-hidden", "true");
            __builder.OpenComponent<Icon>(22);
            __builder.AddComponentParameter(23, "Glyph", Glyph.Tentative);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(24, "\n                ");
            __builder.OpenElement(25, "span");
            __builder.AddContent(26, (string?)Text["LaneCalendar.Tentative"]);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        if (layout.AnyOff)
        {
            __builder.OpenElement(27, "li");
            __builder.AddAttribute(28, "class", "half-year-calendar__key");
            __builder.AddMarkupContent(29, "<span class=\"half-year-calendar__swatch half-year-calendar__swatch--off\" aria-hidden=\"true\"></span>\n                ");
            __builder.OpenElement(30, "span");
            __builder.AddContent(31, DayOffWords);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        if (layout.AnyOwnKind)
        {
            __builder.OpenElement(32, "li");
            __builder.AddAttribute(33, "class", "half-year-calendar__key");
            __builder.AddMarkupContent(34, "<span class=\"half-year-calendar__swatch half-year-calendar__swatch--own-kind\" aria-hidden=\"true\"></span>\n                ");
            __builder.OpenElement(35, "span");
            __builder.AddContent(36, OwnKindWords);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        if (layout.AnyClosed)
        {
            __builder.OpenElement(37, "li");
            __builder.AddAttribute(38, "class", "half-year-calendar__key");
            __builder.AddMarkupContent(39, "<span class=\"half-year-calendar__swatch half-year-calendar__swatch--closed\" aria-hidden=\"true\"></span>\n                ");
            __builder.OpenElement(40, "span");
            __builder.AddContent(41, (string?)Text["LaneCalendar.Closed"]);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        if (layout.HasToday)
        {
            __builder.OpenElement(42, "li");
            __builder.AddAttribute(43, "class", "half-year-calendar__key");
            __builder.AddMarkupContent(44, "<span class=\"half-year-calendar__swatch half-year-calendar__swatch--today\" aria-hidden=\"true\"></span>\n                ");
            __builder.OpenElement(45, "span");
            __builder.AddContent(46, (string?)Text["LaneCalendar.Today"]);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        if (layout.Focused is not null)
        {
            __builder.OpenElement(47, "li");
            __builder.AddAttribute(48, "class", "half-year-calendar__key");
            __builder.OpenElement(49, "span");
            __builder.AddAttribute(50, "class", "half-year-calendar__swatch half-year-calendar__swatch--focus");
            __builder.AddAttribute(51, "aria-hidden", "true");
            __builder.OpenComponent<Icon>(52);
            __builder.AddComponentParameter(53, "Glyph", Glyph.InFocus);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(54, "\n                ");
            __builder.OpenElement(55, "span");
            __builder.AddContent(56, (string?)Text["LaneCalendar.InFocus"]);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        // The names list is drawn only when there is more than one lane. With a single lane, the
        // labels carry each span's own text.
        if (Lanes.Count > 1)
        {
            __builder.OpenElement(57, "ul");
            __builder.AddAttribute(58, "class", "half-year-calendar__people");
            __builder.AddAttribute(59, "aria-label", (string?)Text["HalfYearCalendar.People"]);
            for (var index = 0; index < Lanes.Count; index++)
            {
                var lane = Lanes[index];
                var focused = IsFocused(lane);
                __builder.OpenElement(60, "li");
                __builder.AddAttribute(61, "class", $"half-year-calendar__person{(focused ? " half-year-calendar__person--focused" : string.Empty)}");
                __builder.AddAttribute(62, "data-lane", Place(index));
                // With no callback the name is plain text, because a button that does nothing
                // would mislead.
                if (Focusable)
                {
                    __builder.OpenElement(63, "button");
                    __builder.AddAttribute(64, "type", "button");
                    __builder.AddAttribute(65, "class", "half-year-calendar__pin");
                    __builder.AddAttribute(66, "aria-pressed", focused ? "true" : "false");
                    __builder.AddAttribute(67, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleFocusAsync(lane)));
                    __builder.AddContent(68, Person(lane, focused));
                    __builder.CloseElement();
                }
                else
                {
                    __builder.AddContent(69, Person(lane, focused));
                }

                __builder.CloseElement();
            }

            __builder.CloseElement();
        }
        // The empty content shows once, above the months, and the grid is still drawn below it.
        if (!layout.AnySpan && Empty is not null)
        {
            __builder.AddContent(70, Empty);
        }

        __builder.OpenElement(71, "div");
        __builder.AddAttribute(72, "class", "half-year-calendar__months");
        for (var index = 0; index < layout.Months.Count; index++)
        {
            var month = layout.Months[index];
            var name = MonthName(month, index);
            __builder.OpenElement(73, "section");
            __builder.AddAttribute(74, "class", "half-year-calendar__month");
            __builder.AddAttribute(75, "aria-label", name);
            // Each month column is keyed by its first day, so when the range moves, columns that
            // stay keep their elements.
            __builder.SetKey(month.First);
            __builder.OpenElement(76, "h3");
            __builder.AddAttribute(77, "class", "half-year-calendar__month-name");
            __builder.AddContent(78, name);
            __builder.CloseElement();
            __builder.AddMarkupContent(79, "\n                ");
            __builder.OpenElement(80, "ol");
            __builder.AddAttribute(81, "class", "half-year-calendar__days");
            foreach (var day in month.Days)
            {
                __builder.OpenElement(82, "li");
                __builder.AddAttribute(83, "class", DayClasses(day));
                __builder.OpenElement(84, "span");
                __builder.AddAttribute(85, "class", "half-year-calendar__weekday");
                __builder.AddContent(86, Weekday(day.Date));
                __builder.CloseElement();
                __builder.AddMarkupContent(87, "\n                            ");
                __builder.OpenElement(88, "span");
                __builder.AddAttribute(89, "class", "half-year-calendar__number");
                __builder.AddContent(90, day.Date.Day.ToString(Culture));
                __builder.CloseElement();
                __builder.AddMarkupContent(91, "\n                            ");
                __builder.OpenElement(92, "span");
                __builder.AddAttribute(93, "class", "half-year-calendar__lanes");
                for (var lane = 0; lane < Lanes.Count; lane++)
                {
                    var owner = Lanes[lane];
                    var line = day.Lines[lane];

                    // Empty slots are still drawn, so every lane keeps its place on every day.
                    if (line is null)
                    {
                        __builder.OpenElement(94, "span");
                        __builder.AddAttribute(95, "class", SlotClasses(owner, null));
                        __builder.AddAttribute(96, "data-lane", Place(lane));
                        __builder.CloseElement();
                    }
                    else if (Focusable)
                    {
                        __builder.OpenElement(97, "span");
                        __builder.AddAttribute(98, "class", SlotClasses(owner, line));
                        __builder.AddAttribute(99, "data-lane", Place(lane));
                        // Only unlabelled days get a title. A labelled day already carries
                        // SpanWords in its text.
                        __builder.AddAttribute(100, "title", line.Labelled ? null : SpanWords(owner, line.Span));
                        __builder.AddAttribute(101, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleFocusAsync(owner)));
                        __builder.AddContent(102, Line(owner, line));
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.OpenElement(103, "span");
                        __builder.AddAttribute(104, "class", SlotClasses(owner, line));
                        __builder.AddAttribute(105, "data-lane", Place(lane));
                        __builder.AddAttribute(106, "title", line.Labelled ? null : SpanWords(owner, line.Span));
                        __builder.AddContent(107, Line(owner, line));
                        __builder.CloseElement();
                    }
                }

                var namedDay = day.Name;

                if (namedDay is not null)
                {
                    __builder.OpenElement(108, "span");
                    __builder.AddAttribute(109, "class", "half-year-calendar__name");
                    __builder.AddAttribute(110, "title", namedDay.Name);
                    __builder.AddContent(111, namedDay.Name);
                    __builder.CloseElement();
                }

                __builder.CloseElement();
                __builder.AddMarkupContent(112, "\n                            ");
                __builder.OpenElement(113, "span");
                __builder.AddAttribute(114, "class", "half-year-calendar__week");
                // The grid's first day gets a week number even when it is not a Monday, so the
                // first rows are numbered.
                __builder.AddAttribute(115, "title", WeekTitle(day.Date, day.Date == layout.Months[0].First));
                __builder.AddContent(116, WeekNumber(day.Date, day.Date == layout.Months[0].First));
                __builder.CloseElement();
                __builder.CloseElement();
            }

            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// The abbreviation, where there is one, comes before the full title. The focus glyph is hidden
    /// from the screen reader because aria-pressed already says it.
    /// </summary>
    private static RenderFragment Person(CalendarLane lane, bool focused) => __builder2 =>
    {
        if (focused)
        {
            __builder2.OpenElement(117, "span");
            __builder2.AddAttribute(118, "class", "half-year-calendar__pinned");
            __builder2.AddAttribute(119, "aria-hidden", "true");
            __builder2.OpenComponent<Icon>(120);
            __builder2.AddComponentParameter(121, "Glyph", Glyph.InFocus);
            __builder2.CloseComponent();
            __builder2.CloseElement();
        }

        var abbreviation = lane.Abbreviation;

        if (abbreviation is not null)
        {
            __builder2.OpenElement(122, "span");
            __builder2.AddAttribute(123, "class", "half-year-calendar__abbreviation");
            __builder2.AddContent(124, abbreviation);
            __builder2.CloseElement();
        }

        __builder2.OpenElement(125, "span");
        __builder2.AddAttribute(126, "class", "half-year-calendar__title");
        __builder2.AddContent(127, lane.Title);
        __builder2.CloseElement();
        __builder2.AddMarkupContent(128, "\n        ");
    };

    /// <summary>
    /// The line itself: a colour strip, and on a labelled day its label, whose visible text is
    /// hidden from the screen reader and whose <see cref="SpanWords"/> are read instead.
    /// </summary>
    private RenderFragment Line(CalendarLane lane, DrawnLine line) => __builder2 =>
    {
        __builder2.AddMarkupContent(129, "\n            ");
        __builder2.OpenElement(130, "span");
        __builder2.AddAttribute(131, "class", LineClasses(line));
        __builder2.AddAttribute(132, "aria-hidden", "true");
        __builder2.CloseElement();

        if (line.Labelled)
        {
            __builder2.OpenElement(133, "span");
            __builder2.AddAttribute(134, "class", LabelClasses(line));
            // A tabindex lets the keyboard reach the label, and with it the words read for the
            // span.
            __builder2.AddAttribute(135, "tabindex", "0");
            __builder2.OpenElement(136, "span");
            __builder2.AddAttribute(137, "class", "half-year-calendar__text");
            // The visible text is hidden because the words span beside it says the same thing in
            // full.
            __builder2.AddAttribute(138, "aria-hidden", "true");
            if (line.Span.Category?.Glyph is { } labelGlyph)
            {
                __builder2.OpenComponent<Icon>(139);
                __builder2.AddComponentParameter(140, "Glyph", labelGlyph);
                __builder2.CloseComponent();
            }
            __builder2.OpenElement(141, "span");
            __builder2.AddContent(142, LabelText(lane, line.Span));
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(143, "\n                    ");
            __builder2.OpenElement(144, "span");
            __builder2.AddAttribute(145, "class", "half-year-calendar__words");
            __builder2.AddContent(146, SpanWords(lane, line.Span));
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
    };

    /// <summary>
    /// What the render is drawn from: computed once when the parameters are set rather than in
    /// the markup.
    /// </summary>
    private Layout layout = Layout.Nothing;

    /// <summary>
    /// The lanes, in the order their slots are placed. Every span in the range is drawn in
    /// the lane it belongs to.
    /// </summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<CalendarLane> Lanes { get; set; } = Array.Empty<CalendarLane>();

    /// <summary>
    /// The calendar's name to a screen reader; it must be given.
    /// </summary>
    [Parameter, EditorRequired]
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// The categories the legend names, each with its colour and, where it has one, its glyph.
    /// </summary>
    [Parameter]
    public IReadOnlyList<CalendarCategory> Categories { get; set; } = Array.Empty<CalendarCategory>();

    /// <summary>
    /// The named days the grid marks — the exceptions, not the ordinary days.
    /// </summary>
    [Parameter]
    public IReadOnlyList<CalendarDay> Days { get; set; } = Array.Empty<CalendarDay>();

    /// <summary>
    /// The days of the week that are off; Saturday and Sunday unless the caller says otherwise.
    /// </summary>
    [Parameter]
    public IReadOnlySet<DayOfWeek> Weekend { get; set; } = new HashSet<DayOfWeek> { DayOfWeek.Saturday, DayOfWeek.Sunday };

    /// <summary>
    /// The days of the week the organisation takes off of its own kind, drawn apart from the
    /// <see cref="Weekend"/>. Empty by default.
    /// </summary>
    [Parameter]
    public IReadOnlySet<DayOfWeek> OwnKindDays { get; set; } = new HashSet<DayOfWeek>();

    /// <summary>
    /// The figure's id.
    /// </summary>
    private string Id { get; } = ElementIds.Next("half-year-calendar");

    /// <summary>
    /// What one render is made of, computed together so the markup cannot disagree with
    /// itself.
    /// </summary>
    private sealed record Layout(
        IReadOnlyList<DrawnMonth> Months,
        bool Single,
        bool AnyTentative,
        bool AnyOff,
        bool AnyClosed,
        bool AnyOwnKind,
        bool HasToday,
        bool AnySpan,
        CalendarLane? Focused)
    {
        /// <summary>
        /// This empty layout is used only until the first parameters are set, so BuildRenderTree
        /// never meets a null layout.
        /// </summary>
        public static Layout Nothing { get; } = new(Array.Empty<DrawnMonth>(), false, false, false, false, false, false, false, null);
    }

    /// <summary>
    /// A month of the grid: its first day and all its days.
    /// </summary>
    private sealed record DrawnMonth(DateOnly First, IReadOnlyList<DrawnDay> Days);

    /// <summary>
    /// What one day of the grid is: its date, whether it is off or closed, a day off of the
    /// organisation's own kind, its name where it has one, whether it is today, and what sits
    /// in its slots: <see cref="Lanes"/> long, <c>null</c> where a lane has no span this day.
    /// </summary>
    private sealed record DrawnDay(
        DateOnly Date,
        bool Off,
        bool Closed,
        bool OwnKind,
        CalendarDay? Name,
        bool IsToday,
        IReadOnlyList<DrawnLine?> Lines);

    /// <summary>
    /// A lane's line for one day, and how it is drawn: the whole span, whether this day
    /// carries its label, and whether the span starts or ends here.
    /// </summary>
    private sealed record DrawnLine(CalendarSpan Span, bool Labelled, bool Starts, bool Ends);
}
