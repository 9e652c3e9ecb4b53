/*
 * Holds a titled row of spans, with optional supporting text, abbreviation and key.
 */
namespace Misadex.Web.Components.Calendars;

public sealed record CalendarLane(string Title, IReadOnlyList<CalendarSpan> Spans)
{
    public string? Supporting { get; init; }

    public string? Abbreviation { get; init; }

    public object? Key { get; init; }
}
