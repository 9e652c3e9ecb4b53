/*
 * Numbers a week from its first day. When the culture starts weeks on Monday and counts the first
 * four-day week, it uses ISO week numbers and week-years; otherwise it uses the culture calendar's
 * week number and the plain calendar year.
 */
using System.Globalization;

namespace Misadex.Web.Components.Calendars;

/// <summary>How a week is numbered according to a culture</summary>
internal static class CalendarWeeks
{
  internal static int Number(DateOnly weekStart, CultureInfo culture)
  {
    var start = weekStart.ToDateTime(TimeOnly.MinValue);
    // Example: a week starting Monday 30 December 2024 gets ISO number 1, and Year gives 2025
    // rather than 2024.
    return IsIso(culture) ? ISOWeek.GetWeekOfYear(start) :
      culture.Calendar.GetWeekOfYear(start, culture.DateTimeFormat.CalendarWeekRule, culture.DateTimeFormat.FirstDayOfWeek);
  }

  /// <summary>The year number of the week.</summary>
  internal static int Year(DateOnly weekStart, CultureInfo culture) =>
    IsIso(culture) ? ISOWeek.GetYear(weekStart.ToDateTime(TimeOnly.MinValue)) : weekStart.Year;

  /// <summary>
  /// Culture settings matching ISO's two rules are treated as ISO, so Number and Year both switch
  /// together.
  /// </summary>
  private static bool IsIso(CultureInfo culture) =>
    culture.DateTimeFormat.FirstDayOfWeek == DayOfWeek.Monday &&
    culture.DateTimeFormat.CalendarWeekRule == CalendarWeekRule.FirstFourDayWeek;
}
