namespace Misadex.Web.Components.Calendars;

/// <summary>Information about a day.</summary>
/// <param name="Date">The day's date.</param>
/// <param name="Name">The day's name.</param>
/// <param name="Kind">The day's kind.</param>
public sealed record CalendarDay(DateOnly Date, string Name, CalendarDayKind Kind);
