namespace Misadex.Application.Dates;

/// <summary>
/// A stretch of days, from its first to its last, both included; either end may be open. Typed as two dates joined as
/// <see cref="Interval"/> says, each read as <see cref="SmartDate"/> reads it, or as a named period (see <see cref="Named"/>).
/// </summary>
/// <param name="First">The first day; null where the range has no start.</param>
/// <param name="Last">The last day; null where the range has no end.</param>
public readonly record struct DateRange(DateOnly? First, DateOnly? Last)
{
    /// <summary>Whether an end of the range is open.</summary>
    public bool IsOpen => First is null || Last is null;

    /// <summary>Whether <paramref name="day"/> falls in the range.</summary>
    public bool Contains(DateOnly day) => (First is null || First <= day) && (Last is null || day <= Last);

    /// <summary>
    /// The range the text holds, read against <paramref name="today"/> with the date format given; null where it holds
    /// none, where an end is not a date, or where it ends before it starts.
    /// </summary>
    public static DateRange? Read(string? text, DateOnly today, string format)
    {
        if (Named(text?.Trim() ?? "", today) is { } named)
        {
            return named;
        }

        if (Interval.Read(text, end => SmartDate.Read(end, today, format)) is not var (first, last))
        {
            return null;
        }
        return first > last ? null : new DateRange(first, last);
    }

    /// <summary>
    /// A named period around <paramref name="today"/>: the code's first letter says which, l(ast), t(his) or n(ext), its
    /// second the unit, w(eek, Monday to Sunday), m(onth), q(uarter) or y(ear); "lm" is last month. Null for any other code.
    /// </summary>
    public static DateRange? Named(string code, DateOnly today)
    {
        ArgumentNullException.ThrowIfNull(code);
        if (code.Length != 2)
        {
            return null;
        }
        int step = char.ToLowerInvariant(code[0]) switch { 'l' => -1, 't' => 0, 'n' => 1, _ => int.MinValue };
        if (step == int.MinValue)
        {
            return null;
        }

        DateOnly month = new(today.Year, today.Month, 1);
        try
        {
            switch (char.ToLowerInvariant(code[1]))
            {
                case 'w':
                    DateOnly monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7) + 7 * step);
                    return new DateRange(monday, monday.AddDays(6));
                case 'm':
                    DateOnly first = month.AddMonths(step);
                    return new DateRange(first, first.AddMonths(1).AddDays(-1));
                case 'q':
                    DateOnly quarter = month.AddMonths(-((today.Month - 1) % 3) + 3 * step);
                    return new DateRange(quarter, quarter.AddMonths(3).AddDays(-1));
                case 'y':
                    DateOnly year = new(today.Year + step, 1, 1);
                    return new DateRange(year, year.AddYears(1).AddDays(-1));
                default:
                    return null;
            }
        }
        catch (ArgumentOutOfRangeException)
        {
            // A period past the calendar's first or last year is none.
            return null;
        }
    }
}
