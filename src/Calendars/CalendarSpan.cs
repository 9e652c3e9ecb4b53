/*
 * A labelled span from First to Last, with noon flags, a category, a tentative flag and a key.
 */
namespace Misadex.Web.Components.Calendars;

public sealed record CalendarSpan(DateOnly First, DateOnly Last, string Text)
{
    public bool StartsAtNoon { get; init; }
    public bool EndsAtNoon { get; init; }

    public CalendarCategory Category { get; init; }
    public bool Tentative { get; init; }
    public object? Key { get; init; }
}
