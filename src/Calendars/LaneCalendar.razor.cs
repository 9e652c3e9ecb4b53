using System.Globalization;
using Misadex.Application.Dates;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Tables;
using Microsoft.AspNetCore.Components;

namespace Misadex.Web.Components.Calendars;

/// <summary>
/// Who is doing what, across days (Design Manual §6.4): one <em>lane</em> for each person or place,
/// with the <em>spans</em> of what each is doing laid out along a shared strip of days — one column per
/// day, so something from Tuesday to Thursday reads as one bar running Tuesday to Thursday.
/// </summary>
public sealed partial class LaneCalendar : ComponentBase
{
    private const int DaysWithNames = 42;

    private const int MostDays = 400;

    private const int MostColours = 8;

    /// <summary>A lane is a person or a place; its spans are what they are doing and when.</summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<CalendarLane> Lanes { get; set; } = [];

    /// <summary>The first day of the period; every span is drawn within it.</summary>
    [Parameter, EditorRequired]
    public DateOnly First { get; set; }

    /// <summary>The last day of the period, at most <see cref="MostDays"/> days after the first.</summary>
    [Parameter, EditorRequired]
    public DateOnly Last { get; set; }

    /// <summary>Which column the picker says is today.</summary>
    [Parameter, EditorRequired]
    public DateOnly Today { get; set; }

    /// <summary>What the calendar shows; it is the calendar's name to a screen reader.</summary>
    [Parameter, EditorRequired]
    public string Label { get; set; } = string.Empty;

    /// <summary>The heading of the lanes' column, which names what the lanes are: "Student", "Room".</summary>
    [Parameter]
    public string? LaneHeading { get; set; }

    /// <summary>The categories the spans may wear, with colours numbered from 1 to <see cref="MostColours"/>; other colours are rejected.</summary>
    [Parameter]
    public IReadOnlyList<CalendarCategory> Categories { get; set; } = [];

    /// <summary>The days the authority has described, such as closures (Design Manual §5.2).</summary>
    [Parameter]
    public IReadOnlyList<CalendarDay> Days { get; set; } = [];

    /// <summary>What to show when there is nothing at all to show — a lane view has no table to fall back on (Design Manual §6, Empty states are designed).</summary>
    [Parameter, EditorRequired]
    public RenderFragment Empty { get; set; } = default!;

    /// <summary>The weekdays that are not working weekdays; Saturday and Sunday unless the tenant says otherwise (Design Manual §10.4, §5.2).</summary>
    [Parameter]
    public IReadOnlySet<DayOfWeek> Weekend { get; set; } = new HashSet<DayOfWeek>
    {
        DayOfWeek.Saturday,
        DayOfWeek.Sunday,
    };

    /// <summary>Weekdays the tenant marks as days off of their own kind besides <see cref="Weekend"/>, such as a weekly half holiday (Design Manual §5.2).</summary>
    [Parameter]
    public IReadOnlySet<DayOfWeek> OwnKindDays { get; set; } = new HashSet<DayOfWeek>();

    /// <summary>True while the spans are still loading (Design Manual §6.12): the lanes stay visible, with one overlay spanning the grid and a polite live region.</summary>
    [Parameter]
    public bool Busy { get; set; }

    /// <summary>Raised with the lane and the span when one is chosen; the spans are buttons only when this is set (Design Manual §6.4.6).</summary>
    [Parameter]
    public EventCallback<CalendarSelection> OnSpanSelected { get; set; }

    /// <summary>The lane in focus, <em>controlled</em>; which of <see cref="Lanes"/>' <see cref="CalendarLane.Key">keys</see> it holds, or none (Design Manual §6.5).</summary>
    [Parameter]
    public object? FocusedLane { get; set; }

    /// <summary>Raised with a lane's key when a lane is put in focus or taken out of it.</summary>
    [Parameter]
    public EventCallback<object?> FocusedLaneChanged { get; set; }

    /// <summary>Unmatched attributes, applied to the <c>figure</c> (Design Manual §3.1).</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object?>? AdditionalAttributes { get; set; }

    /// <summary>The id of the <c>figure</c>, unique on the page.</summary>
    private string Id { get; } = ElementIds.Next("lane-calendar");

    /// <summary>The parameters arranged for drawing and the words said about them, so the markup reads down the page and not across the code.</summary>
    private Layout layout = Layout.Nothing;

    /// <summary>A short period is drawn with named days; a longer one by weeks (Design Manual §6).</summary>
    private IReadOnlyDictionary<string, object?> Attributes =>
        ClassAttributes.With(
            AdditionalAttributes,
            (layout.HasNames ? "lane-calendar lane-calendar--days" : "lane-calendar lane-calendar--weeks")
            + (Focusable ? " lane-calendar--focusable" : string.Empty)
            + (layout.Focused is not null ? " lane-calendar--focusing" : string.Empty)
            + (Busy ? " lane-calendar--busy" : string.Empty));

    /// <summary>
    /// Bars are buttons only when a handler is attached; otherwise they are focusable spans.
    /// </summary>
    private bool Selectable => OnSpanSelected.HasDelegate;

    /// <summary>
    /// Lanes are buttons that toggle focus only when someone listens for the change.
    /// </summary>
    private bool Focusable => FocusedLaneChanged.HasDelegate;

    private static CultureInfo Culture => CultureInfo.CurrentCulture;

    private static CultureInfo Words => CultureInfo.CurrentUICulture;

    protected override void OnParametersSet()
    {
        if (string.IsNullOrWhiteSpace(Label))
        {
            throw new InvalidOperationException("A lane calendar says what it shows: give it a Label. It is the calendar's name to a screen reader.");
        }
        if (Empty is null)
        {
            throw new InvalidOperationException("A lane calendar states what it shows when there are no lanes (Design Manual §6, Empty states are designed): give it Empty.");
        }
        if (Last < First)
        {
            throw new InvalidOperationException($"A lane calendar's last day, {Last:O}, is before its first, {First:O}.");
        }
        // The count includes both ends, so a period from the first of a month to the first of the
        // next is one day longer than their difference.
        if (Last.DayNumber - First.DayNumber + 1 > MostDays)
        {
            throw new InvalidOperationException($"A lane calendar draws at most {MostDays} days, a day to a column; {First:O} to {Last:O} is more.");
        }
        foreach (var category in Categories)
        {
            if (category.Colour is < 1 or > MostColours)
            {
                throw new InvalidOperationException($"The category \"{category.Name}\" takes colour {category.Colour}; there are {MostColours}, numbered from 1 (Design Manual §5, Categories).");
            }
        }
        // Focus is matched by Key, so when lanes can be put in focus a lane without a key could
        // never be told apart from the others.
        if (Focusable)
        {
            var unkeyed = Lanes.FirstOrDefault(lane => lane.Key is null);
            if (unkeyed is not null)
            {
                throw new InvalidOperationException($"A lane calendar whose lane can be put in focus tells its lanes apart by their Key, and the lane \"{unkeyed.Title}\" has none: give every {nameof(CalendarLane)} a {nameof(CalendarLane.Key)}.");
            }
        }

        // The layout is rebuilt whenever parameters change, after they are checked, so the markup
        // never draws from a period or categories that failed these rules.
        layout = Lay();
    }

    private Task Select(CalendarLane lane, CalendarSpan span) =>
        OnSpanSelected.InvokeAsync(new CalendarSelection(lane, span));

    /// <summary>True if this lane is the one in focus (Design Manual §6.5).</summary>
    private bool IsFocused(CalendarLane lane) =>
        FocusedLane is not null && Equals(lane.Key, FocusedLane);

    /// <summary>
    /// Clicking the lane already in focus sends null, taking it out of focus; the parent decides,
    /// since the focused lane is controlled.
    /// </summary>
    private Task ToggleFocusAsync(CalendarLane lane) =>
        FocusedLaneChanged.InvokeAsync(IsFocused(lane) ? null : lane.Key);

    /// <summary>A bar stops propagating its click; any other part of the row takes it (Design Manual §6.5.1).</summary>
    private Task TrackClickedAsync(CalendarLane lane) =>
        Focusable ? ToggleFocusAsync(lane) : Task.CompletedTask;

    private static string RowClasses(bool focused) =>
        focused ? "lane-calendar__row lane-calendar__row--focused" : "lane-calendar__row";

    private Layout Lay()
    {
        var count = Last.DayNumber - First.DayNumber + 1;
        var named = CalendarDayKinds.Named(Days, First, Last);

        var days = Enumerable.Range(0, count)
            .Select(index =>
            {
                var date = First.AddDays(index);
                var mark = named.GetValueOrDefault(date);
                var closed = CalendarDayKinds.IsClosed(mark);
                var off = CalendarDayKinds.IsOff(date, mark, Weekend);
                var ownKind = CalendarDayKinds.IsOwnKind(date, mark, Weekend, OwnKindDays);

                return new DrawnDay(Index: index, Date: date, Off: off, Closed: closed, OwnKind: ownKind, Mark: mark, IsToday: date == Today);
            })
            .ToList();

        var lanes = Lanes.Select(lane => new DrawnLane(lane, PlaceSpans(lane))).ToList();
        var anyTentative = lanes.Any(lane => lane.Spans.Any(span => span.Span.Tentative));
        // Periods of up to 42 days, six weeks, show weekday names and day numbers; longer ones
        // show week numbers only.
        var hasNames = count <= DaysWithNames;
        // Year × 12 + month gives one key per calendar month, so January of two different years
        // never fall into one group.
        var months = Groups(days, day => (day.Date.Year * 12) + day.Date.Month);
        var weeks = Groups(days, day => WeekStart(day.Date).DayNumber);

        var namedDays = new List<DrawnDay>();
        // Only days that carry a mark are listed beneath the grid.
        namedDays.AddRange(days.Where(day => day.Mark is not null));

        return new Layout(
            Count: count,
            HasNames: hasNames,
            Days: days,
            Months: months,
            Weeks: weeks,
            Lanes: lanes,
            NamedDays: namedDays,
            AnyTentative: anyTentative,
            AnyOff: days.Any(day => day.Off),
            AnyClosed: days.Any(day => day.Closed),
            AnyOwnKind: days.Any(day => day.OwnKind),
            AnyNamedWorkday: days.Any(day => day.Mark?.Kind == CalendarDayKind.Named),
            HasToday: days.Any(day => day.IsToday),
            Focused: Focusable ? Lanes.FirstOrDefault(IsFocused) : null);
    }

    /// <summary>One lane's spans laid out in rows, so ones that overlap do not sit on top of each other.</summary>
    /// <remarks>Every span is a button or a stop in a reading order, even when nothing can be chosen, so the same
    /// bars read off in the same way with or without a mouse (Design Manual §6.4.4).</remarks>
    private List<DrawnSpan> PlaceSpans(CalendarLane lane)
    {
        var placed = new List<DrawnSpan>();
        var levelEnds = new List<int>();

        // Spans wholly outside the period, and spans whose last day is before their first, are
        // left out without error. Sorting by start, with morning starts before noon starts on the
        // same day, is what the row packing depends on.
        var visible = lane.Spans
            .Where(span => span.Last >= First && span.First <= Last && span.Last >= span.First)
            .OrderBy(span => span.First)
            .ThenBy(span => span.StartsAtNoon);

        foreach (var span in visible)
        {
            var beginsEarlier = span.First < First;
            var endsLater = span.Last > Last;
            // Positions are counted in half days from the start of the period, two to a day, so a
            // span may begin or end at noon. A span from the period's third day at noon gives 2 ×
            // 2 + 1 = 5; one that begins before the period is clipped to half 0.
            var startHalf = beginsEarlier ? 0 : (2 * (span.First.DayNumber - First.DayNumber)) + (span.StartsAtNoon ? 1 : 0);
            // The end is exclusive: a span ending on the third day gives 2 × 2 + 2 = 6, or 5 if it
            // ends at noon. A span running past the period is clipped to the grid's last half, 2 ×
            // count.
            var endHalf = endsLater ? 2 * (Last.DayNumber - First.DayNumber + 1) : (2 * (span.Last.DayNumber - First.DayNumber)) + (span.EndsAtNoon ? 1 : 2);

            // A one-day span that starts and ends at noon would get equal start and end, 5 and 5;
            // every bar keeps at least one half day so it stays visible.
            endHalf = Math.Max(endHalf, startHalf + 1);

            // First fit: the span takes the lowest row whose last span ended at or before this
            // start. Because the spans are taken in order of their start, this packs overlapping
            // ones into the fewest rows.
            var level = levelEnds.FindIndex(end => end <= startHalf);

            if (level < 0)
            {
                level = levelEnds.Count;
                levelEnds.Add(endHalf);
            }
            else
            {
                levelEnds[level] = endHalf;
            }

            // The grid lines are numbered from 1, so the half-day offsets and the row index are
            // each shifted by one.
            placed.Add(new DrawnSpan(span, startHalf + 1, endHalf + 1, level + 1, beginsEarlier, endsLater));
        }

        return placed;
    }

    private DateOnly WeekStart(DateOnly date)
    {
        // Days back to the culture's first day of the week; the + 7 keeps the remainder from going
        // negative when the week starts later in the enumeration than the date's weekday, e.g.
        // Sunday (0) with a Monday start gives (0 − 1 + 7) % 7 = 6.
        var offset = ((int)date.DayOfWeek - (int)Culture.DateTimeFormat.FirstDayOfWeek + 7) % 7;
        return date.AddDays(-offset);
    }

    /// <summary>
    /// GroupBy keeps the order in which keys first appear, and the days run in date order, so each
    /// group's first day is its earliest and the groups are contiguous.
    /// </summary>
    private static List<DayGroup> Groups(List<DrawnDay> days, Func<DrawnDay, int> key) =>
        days.GroupBy(key)
            .Select(group => new DayGroup(group.First().Index, group.Count(), group.First().Date))
            .ToList();

    /// <summary>The grid's size, in days and in half days (Design Manual §10.5, §3.4.3).</summary>
    private string FrameStyle => $"--lane-calendar-days: {layout.Count}; --lane-calendar-halves: {2 * layout.Count}";

    private static string Columns(int firstHalf, int halves) => $"grid-column: {firstHalf} / span {halves}";

    /// <summary>
    /// Each day covers two half-day columns: the day at index 3 starts at grid line 7 and spans 2.
    /// </summary>
    private static string DayColumns(int index) => Columns(index * 2 + 1, 2);

    private static string GroupColumns(DayGroup group) => Columns(group.First * 2 + 1, group.Length * 2);

    private static string SpanPlace(DrawnSpan span) =>
        $"grid-column: {span.StartHalf} / {span.EndHalf}; grid-row: {span.Level}";

    private string MonthName(DayGroup group) =>
        group.First == 0 || group.Start.Month == 1
            ? $"{Words.DateTimeFormat.GetMonthName(group.Start.Month)} {group.Start.Year}"
            : Words.DateTimeFormat.GetMonthName(group.Start.Month);

    private int WeekNumber(DayGroup group) => CalendarWeeks.Number(WeekStart(group.Start), Culture);

    private static string Weekday(DateOnly date)
    {
        var name = Words.DateTimeFormat.GetAbbreviatedDayName(date.DayOfWeek).TrimEnd('.');

        // Day names are cut to at most two letters, after dropping a trailing period some cultures
        // add to their abbreviations.
        return name.Length <= 2 ? name : name[..2];
    }

    private string DayOffWords =>
        OwnKindDays.Count is 0 ? Text["LaneCalendar.DayOff"] : Text["Calendar.DaysOffNamed", CalendarDayKinds.DayNames(Weekend, Words)];

    private string OwnKindWords => CalendarDayKinds.DayNames(OwnKindDays, Words);

    private string Shown(DateOnly date) => ShortDate.Shown(date, Today, Culture);

    private static string FullDate(DateOnly date) => date.ToString("d", Culture);

    private static string DayClasses(DrawnDay day) =>
        "lane-calendar__day"
        + (day.Off ? " lane-calendar__day--off" : string.Empty)
        + (day.Closed ? " lane-calendar__day--closed" : string.Empty)
        + (day.OwnKind ? " lane-calendar__day--own-kind" : string.Empty)
        + (day.Mark is not null ? " lane-calendar__day--named" : string.Empty)
        + (day.IsToday ? " lane-calendar__day--today" : string.Empty)
        + (day.Date.DayOfWeek == Culture.DateTimeFormat.FirstDayOfWeek ? " lane-calendar__day--week-start" : string.Empty);

    private static string SpanClasses(DrawnSpan span) =>
        $"lane-calendar__span lane-calendar__span--colour-{span.Span.Category?.Colour.ToString(CultureInfo.InvariantCulture) ?? "none"}"
        + (span.Span.Tentative ? " lane-calendar__span--tentative" : string.Empty)
        + (span.Before ? " lane-calendar__span--before" : string.Empty)
        + (span.After ? " lane-calendar__span--after" : string.Empty);

    private static string Swatch(CalendarCategory category) =>
        "lane-calendar__swatch lane-calendar__span--colour-" + category.Colour.ToString(CultureInfo.InvariantCulture);

    /// <summary>How many rows the lane's spans need, for the height of its track (Design Manual §6.4.2).</summary>
    private string LevelsStyle(DrawnLane lane) => $"--lane-calendar-levels: {Math.Max(1, lane.Spans.Count is 0 ? 1 : lane.Spans.Max(span => span.Level))}";

    private string Dates(CalendarSpan span)
    {
        var first = span.StartsAtNoon ? Text["LaneCalendar.Afternoon", Shown(span.First)].Value : Shown(span.First);
        var last = span.EndsAtNoon ? Text["LaneCalendar.Morning", Shown(span.Last)].Value : Shown(span.Last);

        // A single-day span is written as one date: the morning wording if it ends at noon,
        // otherwise the start wording, which says afternoon if it starts at noon.
        return span.First == span.Last ? (span.EndsAtNoon ? last : first) : Interval.Written(first, last);
    }

    private sealed record Layout(
        int Count,
        bool HasNames,
        IReadOnlyList<DrawnDay> Days,
        IReadOnlyList<DayGroup> Months,
        IReadOnlyList<DayGroup> Weeks,
        IReadOnlyList<DrawnLane> Lanes,
        IReadOnlyList<DrawnDay> NamedDays,
        bool AnyTentative,
        bool AnyOff,
        bool AnyClosed,
        bool AnyOwnKind,
        bool AnyNamedWorkday,
        bool HasToday,
        CalendarLane? Focused)
    {
        /// <summary>
        /// The starting layout has no lanes, so before the first parameters arrive the figure shows
        /// either the busy block or Empty.
        /// </summary>
        public static Layout Nothing { get; } =
            new(0, true, [], [], [], [], [], false, false, false, false, false, false, null);
    }

    private sealed record DrawnDay(int Index, DateOnly Date, bool Off, bool Closed, bool OwnKind, CalendarDay? Mark, bool IsToday);

    private sealed record DayGroup(int First, int Length, DateOnly Start);

    private sealed record DrawnLane(CalendarLane Lane, IReadOnlyList<DrawnSpan> Spans);

    private sealed record DrawnSpan(CalendarSpan Span, int StartHalf, int EndHalf, int Level, bool Before, bool After);
}
