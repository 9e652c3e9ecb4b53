using System.Globalization;
using System.Text.RegularExpressions;

namespace Misadex.Application.Dates;

/// <summary>
/// How a span of time is typed and written: in hours, minutes and seconds, "7h 30m". It reads that, a clock's
/// "7:30", and a bare number of hours, "7.5" or "7,5"; a minus before any of them makes the span negative.
/// </summary>
public static partial class SmartDuration
{
    /// <summary>The span as hours, minutes and seconds, each only where it is not nought; "0m" for none.</summary>
    public static string Write(TimeSpan span)
    {
        TimeSpan length = span.Duration();
        long hours = (long)length.TotalHours;
        List<string> parts = [];
        if (hours > 0)
        {
            parts.Add(hours.ToString(CultureInfo.InvariantCulture) + "h");
        }
        if (length.Minutes > 0 || hours == 0 && length.Seconds == 0)
        {
            parts.Add(length.Minutes.ToString(CultureInfo.InvariantCulture) + "m");
        }
        if (length.Seconds > 0)
        {
            parts.Add(length.Seconds.ToString(CultureInfo.InvariantCulture) + "s");
        }
        return (span < TimeSpan.Zero && length >= TimeSpan.FromSeconds(1) ? "-" : "") + string.Join(' ', parts);
    }

    /// <summary>The span the text holds, or null where it holds none.</summary>
    public static TimeSpan? Read(string? text)
    {
        string typed = text?.Trim().ToLowerInvariant() ?? "";
        bool negative = typed.StartsWith('-');
        if (negative || typed.StartsWith('+'))
        {
            typed = typed[1..].TrimStart();
        }
        if (typed.Length == 0)
        {
            return null;
        }

        double seconds;
        if (Clock().Match(typed) is { Success: true } clock)
        {
            if (Whole(clock.Groups["m"]) >= 60 || Whole(clock.Groups["s"]) >= 60)
            {
                return null;
            }
            seconds = Whole(clock.Groups["h"]) * 3600d + Whole(clock.Groups["m"]) * 60d + Whole(clock.Groups["s"]);
        }
        else if (Number(typed) is { } hours)
        {
            seconds = hours * 3600d;
        }
        else if (Units().Match(typed) is { Success: true } units)
        {
            seconds = 0;
            foreach (Capture part in units.Groups["part"].Captures)
            {
                Match each = Unit().Match(part.Value);
                seconds += Number(each.Groups["n"].Value)!.Value * each.Groups["u"].Value switch
                {
                    "d" => 86400d,
                    "h" => 3600d,
                    "s" => 1d,
                    _ => 60d,
                };
            }
        }
        else
        {
            return null;
        }

        // A span past what a TimeSpan holds is no span.
        if (seconds >= TimeSpan.MaxValue.TotalSeconds)
        {
            return null;
        }
        TimeSpan span = TimeSpan.FromSeconds(Math.Round(seconds));
        return negative ? -span : span;
    }

    private static double? Number(string text) =>
        double.TryParse(text.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double number) ? number : null;

    private static int Whole(Group group) =>
        group.Success ? int.Parse(group.Value, CultureInfo.InvariantCulture) : 0;

    [GeneratedRegex(@"^(?<h>\d{1,6}):(?<m>\d{1,2})(?::(?<s>\d{1,2}))?$")]
    private static partial Regex Clock();

    [GeneratedRegex(@"^(?:(?<part>\d+(?:[.,]\d+)?\s*(?:d|h|min|m|s))\s*)+$")]
    private static partial Regex Units();

    [GeneratedRegex(@"^(?<n>\d+(?:[.,]\d+)?)\s*(?<u>d|h|min|m|s)$")]
    private static partial Regex Unit();
}
