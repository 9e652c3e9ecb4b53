namespace Misadex.Web.Components.Calendars;

/// <summary>The kind of a <see cref="CalendarPeriod"/>.</summary>
public enum CalendarPeriodKind
{
    /// <summary>Seven days from the culture's first day of the week.</summary>
    Week,

    /// <summary>A calendar month.</summary>
    Month,

    /// <summary>January to June, or July to December.</summary>
    HalfYear,

    /// <summary>A calendar year.</summary>
    Year,
}
