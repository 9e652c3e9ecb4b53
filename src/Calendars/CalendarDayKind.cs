namespace Misadex.Web.Components.Calendars;

/// <summary>The kind of a <see cref="CalendarDay"/>.</summary>
public enum CalendarDayKind
{
    /// <summary>A day the place is closed; never counted as a day off.</summary>
    Closed,

    /// <summary>A day off, such as a public holiday.</summary>
    Off,

    /// <summary>A workday that only carries a name.</summary>
    Named,
}
