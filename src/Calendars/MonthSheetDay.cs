namespace Misadex.Web.Components.Calendars;

/// <summary>
/// One cell of a <see cref="MonthSheet"/>: a date in a grid that always 
/// holds complete weeks.
/// </summary>
/// <remarks>
/// <see cref="InMonth"/> is <c>false</c> for the days a row borrows from 
/// the months on either side of the one shown.
/// </remarks>
/// <param name="Date">The day this cell is.</param>
/// <param name="InMonth">
/// Whether the day is in the month being shown.
/// </param>
/// <param name="IsToday">Whether the day is today's.</param>
public sealed record MonthSheetDay(
    DateOnly Date,
    bool InMonth,
    bool IsToday);
