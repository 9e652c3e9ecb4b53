namespace Misadex.Web.Components.Calendars;

internal static class CalendarDayKinds
{
    // The one day that names each date inside the given range. Closed outranks off.
    internal static Dictionary<DateOnly, CalendarDay> Named(IEnumerable<CalendarDay> days,
        DateOnly first, DateOnly last)
    {
        // Dates outside first..last are dropped; among several entries for one date the closed one
        // wins, then off, then any other.
        return days
            .Where(day => day.Date >= first && day.Date <= last)
            .GroupBy(day => day.Date)
            .ToDictionary(group => group.Key,
                group => group.OrderBy(day => day.Kind switch
                {
                    CalendarDayKind.Closed => 0,
                    CalendarDayKind.Off => 1,
                    _ => 2,
                }).First());
    }

    // A closure is its own thing and never a day off; a day off is named off or falls on the weekend.
    internal static bool IsClosed(CalendarDay? name) => name?.Kind is CalendarDayKind.Closed;

    /// <summary>
    /// Weekend days count as off unless that date is named closed.
    /// </summary>
    internal static bool IsOff(DateOnly date, CalendarDay? name,
        IReadOnlySet<DayOfWeek> weekend) =>
        !IsClosed(name) && (name?.Kind is CalendarDayKind.Off || weekend.Contains(date.DayOfWeek));

    // A stretch wraps up its own kind's days; a day off or a closure among them is the other tint.
    internal static bool IsOwnKind(DateOnly date, CalendarDay? name,
        IReadOnlySet<DayOfWeek> weekend, IReadOnlySet<DayOfWeek> ownKind) =>
        ownKind.Contains(date.DayOfWeek) && !IsClosed(name) && !IsOff(date, name, weekend);

    // Ordered Monday first, not by the calendar's Sunday-first numbering.
    internal static string DayNames(IEnumerable<DayOfWeek> days, System.Globalization.CultureInfo words) =>
        string.Join(", ", days.OrderBy(day => ((int)day + 6) % 7)
            .Select(day => words.DateTimeFormat.GetDayName(day))
            .Select(name => name.Length == 0 ? name
                : char.ToUpper(name[0], words) + name[1..]));
}
