using System.Globalization;

namespace Misadex.Web.Components.Calendars;

/// <summary>A period to display on a calendar.</summary>
public readonly record struct CalendarPeriod : IEquatable<CalendarPeriod>
{
  /// <summary>
  /// Set only through the factory methods, which always make first no later than last.
  /// </summary>
  private readonly CalendarPeriodKind kind;
  private readonly DateOnly first;
  private readonly DateOnly last;

  private CalendarPeriod(CalendarPeriodKind kind, DateOnly first, DateOnly last)
  {
    this.kind = kind;
    this.first = first;
    this.last = last;
  }

  /// <summary>The kind of this period.</summary>
  public CalendarPeriodKind Kind => kind;

  /// <summary>The first date in this.</summary>
  public DateOnly First => first;

  /// <summary>The last date in this.</summary>
  public DateOnly Last => last;

  /// <summary>The number of days in this: always at least one.</summary>
  public int Days => Last.DayNumber - First.DayNumber + 1;

  /// <summary>The period that is <see cref="CalendarPeriodKind.Week"/> and holds a given day.</summary>
  public static CalendarPeriod Week(DateOnly day, CultureInfo? culture = null)
  {
    var firstDayOfWeek = (culture ?? CultureInfo.CurrentCulture).DateTimeFormat.FirstDayOfWeek;
    // Adding 7 keeps the remainder non-negative: a Sunday (0) in a Monday-first culture (1) gives
    // (0 - 1 + 7) % 7 = 6, so the week starts six days earlier.
    var offset = ((int)day.DayOfWeek - (int)firstDayOfWeek + 7) % 7;
    return WeekFrom(day.AddDays(-offset));
  }

  /// <summary>The period that is <see cref="CalendarPeriodKind.Month"/> and holds a given day.</summary>
  public static CalendarPeriod Month(DateOnly day)
  {
    var first = new DateOnly(day.Year, day.Month, 1);
    // The first of the next month minus one day gives the month's real length, so February ends on
    // the 28th or 29th.
    return new(CalendarPeriodKind.Month, first, first.AddMonths(1).AddDays(-1));
  }

  /// <summary>The period that is <see cref="CalendarPeriodKind.HalfYear"/> and holds a given day.</summary>
  public static CalendarPeriod HalfYear(DateOnly day)
  {
    // Months 1 to 6 fall in the half starting in January; months 7 to 12 fall in the half starting
    // in July.
    var first = new DateOnly(day.Year, day.Month <= 6 ? 1 : 7, 1);
    return new(CalendarPeriodKind.HalfYear, first, first.AddMonths(6).AddDays(-1));
  }

  /// <summary>The period that is <see cref="CalendarPeriodKind.Year"/> and holds a given day.</summary>
  public static CalendarPeriod Year(DateOnly day) => new(CalendarPeriodKind.Year, new(day.Year, 1, 1), new(day.Year, 12, 31));

  /// <summary>The period that has the same kind and holds a given day.</summary>
  public CalendarPeriod Holding(DateOnly day) =>
    Kind switch
    {
      CalendarPeriodKind.Week => WeekFrom(day.AddDays(-(((day.DayNumber - First.DayNumber) % 7 + 7) % 7))),
      CalendarPeriodKind.Month => Month(day),
      CalendarPeriodKind.HalfYear => HalfYear(day),
      _ => Year(day),
    };

  /// <summary>The period that has the same kind and ends immediately before this.</summary>
  public CalendarPeriod Previous() => Holding(First.AddDays(-1));

  /// <summary>The period that has the same kind and starts immediately after this.</summary>
  public CalendarPeriod Next() => Holding(Last.AddDays(1));

  /// <summary>Whether this holds a given day.</summary>
  public bool Contains(DateOnly day) => day >= First && day <= Last;

  /// <summary>
  /// Weeks always span seven days. Holding and Previous keep this week's starting weekday rather
  /// than reading a culture again.
  /// </summary>
  private static CalendarPeriod WeekFrom(DateOnly first) => new(CalendarPeriodKind.Week, first, first.AddDays(6));
}
