/*
 * Holds a glyph and its words for one calendar date, with an optional tone and name.
 */
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;

namespace Misadex.Web.Components.Calendars;

public sealed record CalendarDayMark(DateOnly Date, Glyph Glyph, string Words)
{
    public MarkerTone Tone { get; init; }

    public string? Name { get; init; }
}
