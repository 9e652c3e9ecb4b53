using System.Globalization;
using System.Text.RegularExpressions;

namespace Misadex.Application.Dates;

/// <summary>
/// How a time of day is typed and written. It reads a clock's time, "9:30", "9.30", "9h30", "930" or "9", with "am"
/// or "pm" where one likes, and a span from now, "+20m" or "-1h", read as <see cref="SmartDuration"/> reads it.
/// </summary>
public static partial class SmartTime
{
    /// <summary>The time on a 24-hour clock, "9:05", with its seconds only where it has some, "9:05:30".</summary>
    public static string Write(TimeOnly time) =>
        time.ToString(time.Second == 0 ? "H:mm" : "H:mm:ss", CultureInfo.InvariantCulture);

    /// <summary>The time of day the text holds, read against <paramref name="now"/>; null where it holds none.</summary>
    public static TimeOnly? Read(string? text, DateTimeOffset now) =>
        ReadOnDay(text, now) is { } read ? read.Time : null;

    /// <summary>
    /// The time of day the text holds, with the day it falls on where the text names one: a span from now lands on a day
    /// of its own, a clock's time on none.
    /// </summary>
    public static (DateOnly? Day, TimeOnly Time)? ReadOnDay(string? text, DateTimeOffset now)
    {
        string typed = text?.Trim().ToLowerInvariant() ?? "";
        if (typed.StartsWith('+') || typed.StartsWith('-'))
        {
            if (SmartDuration.Read(typed) is not { } span)
            {
                return null;
            }
            DateTime then;
            try
            {
                then = (now + span).DateTime;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }

            return (DateOnly.FromDateTime(then), TimeOnly.FromDateTime(then));
        }

        if (Clock().Match(typed) is not { Success: true } clock)
        {
            return null;
        }

        string digits = clock.Groups["h"].Value;
        int hour, minute = 0, second = 0;
        if (digits.Length > 2)
        {
            // "930" and "0930": the last two digits are the minutes.
            hour = int.Parse(digits[..^2], CultureInfo.InvariantCulture);
            minute = int.Parse(digits[^2..], CultureInfo.InvariantCulture);
        }
        else
        {
            hour = int.Parse(digits, CultureInfo.InvariantCulture);
            if (clock.Groups["m"].Success)
            {
                minute = int.Parse(clock.Groups["m"].Value, CultureInfo.InvariantCulture);
            }
            if (clock.Groups["s"].Success)
            {
                second = int.Parse(clock.Groups["s"].Value, CultureInfo.InvariantCulture);
            }
        }

        if (clock.Groups["p"].Success)
        {
            if (hour is < 1 or > 12)
            {
                return null;
            }
            hour = hour % 12 + (clock.Groups["p"].Value.StartsWith('p') ? 12 : 0);
        }

        if (hour > 23 || minute > 59 || second > 59)
        {
            return null;
        }
        return (null, new TimeOnly(hour, minute, second));
    }

    [GeneratedRegex(@"^(?:(?<h>\d{3,4})|(?<h>\d{1,2})(?:[:.h](?<m>\d{2})?(?::(?<s>\d{2}))?)?)\s*(?<p>[ap]\.?(?:m\.?)?)?$")]
    private static partial Regex Clock();
}
