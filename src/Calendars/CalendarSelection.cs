namespace Misadex.Web.Components.Calendars;

/// <summary>An <see cref="CalendarSpan"/> in a <see cref="CalendarLane"/>.</summary>
/// <param name="Lane">The lane, <see langword="null"/> for the days.</param>
/// <param name="Span">The span of <see cref="CalendarDay"/>s or <see cref="CalendarEvent"/>s.</param>
public sealed record CalendarSelection(CalendarLane? Lane, CalendarSpan Span);
