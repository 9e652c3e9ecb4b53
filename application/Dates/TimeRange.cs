namespace Misadex.Application.Dates;

/// <summary>
/// A stretch of the day, from a time until another; either end may be open. Typed as two times joined as
/// <see cref="Interval"/> says, "9:00-22:00", each read as <see cref="SmartTime"/> reads it.
/// </summary>
/// <param name="From">The time it starts; null where it has no start.</param>
/// <param name="Until">The time it ends; null where it has no end.</param>
public readonly record struct TimeRange(TimeOnly? From, TimeOnly? Until)
{
    /// <summary>Whether an end of the range is open.</summary>
    public bool IsOpen => From is null || Until is null;

    /// <summary>
    /// The range the text holds, read against <paramref name="now"/>; null where it holds none, where an end is not a time,
    /// or where it ends before it starts and <paramref name="acrossMidnight"/> does not let it run on into the next day.
    /// </summary>
    public static TimeRange? Read(string? text, DateTimeOffset now, bool acrossMidnight)
    {
        if (Interval.Read(text, end => SmartTime.Read(end, now)) is not var (from, until))
        {
            return null;
        }
        return from > until && !acrossMidnight ? null : new TimeRange(from, until);
    }
}
