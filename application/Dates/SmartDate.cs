using System.Globalization;
using System.Text.RegularExpressions;

namespace Misadex.Application.Dates;

/// <summary>
/// How a date is typed. It reads the date in the field's format, and, with the parts in that format's order, less of it:
/// the day and month alone fall in today's year, the day alone in today's month, a year of two digits in its century.
/// A number of days from today, "+3" or "-1", or of weeks, months or years, "+2w", "+1m", "+1y", reads too.
/// </summary>
public static partial class SmartDate
{
    /// <summary>The date the text holds, read against <paramref name="today"/> in the current culture; null where it holds none.</summary>
    public static DateOnly? Read(string? text, DateOnly today, string format)
    {
        ArgumentException.ThrowIfNullOrEmpty(format);
        string typed = text?.Trim() ?? "";
        if (typed.Length == 0)
        {
            return null;
        }

        CultureInfo culture = CultureInfo.CurrentCulture;
        if (DateOnly.TryParseExact(typed, format, culture, DateTimeStyles.AllowWhiteSpaces, out DateOnly exact))
        {
            return exact;
        }

        if (Relative().Match(typed.ToLowerInvariant()) is { Success: true } relative)
        {
            return Moved(today, relative);
        }

        // A trailing dot, as in the German "3.4.", ends the date rather than leaving an empty part.
        string[] numbers = Numbers().Split(typed.TrimEnd('.'));
        if (numbers.Length is < 1 or > 3 || numbers.Any(number => number.Length == 0 || !number.All(char.IsAsciiDigit)))
        {
            return null;
        }

        // The parts stand in the order the format gives them; those not typed are today's.
        int year = today.Year, month = today.Month, day;
        string order = Order(format);
        if (numbers.Length == 1)
        {
            day = Parse(numbers[0]);
        }
        else
        {
            string typedOrder = numbers.Length == 3 ? order : order.Replace("y", "", StringComparison.Ordinal);
            day = Parse(numbers[typedOrder.IndexOf('d')]);
            month = Parse(numbers[typedOrder.IndexOf('M')]);
            if (numbers.Length == 3)
            {
                string written = numbers[typedOrder.IndexOf('y')];
                year = Parse(written);
                if (written.Length <= 2)
                {
                    year = culture.Calendar.ToFourDigitYear(year);
                }
                else if (written.Length != 4)
                {
                    return null;
                }
            }
        }

        return month is >= 1 and <= 12 && year is >= 1 and <= 9999 && day >= 1 && day <= DateTime.DaysInMonth(year, month)
            ? new DateOnly(year, month, day)
            : null;
    }

    /// <summary>The order of day, month and year in a format, such as "dMy"; day, month, year where the format says none.</summary>
    private static string Order(string format)
    {
        string order = new([.. format.Where(letter => letter is 'd' or 'M' or 'y').Distinct()]);
        return order.Length == 3 ? order : "dMy";
    }

    private static int Parse(string digits) =>
        digits.Length > 4 ? -1 : int.Parse(digits, CultureInfo.InvariantCulture);

    private static DateOnly? Moved(DateOnly today, Match relative)
    {
        if (!int.TryParse(relative.Groups["n"].Value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int count))
        {
            return null;
        }
        try
        {
            return relative.Groups["u"].Value switch
            {
                "w" => today.AddDays(count * 7),
                "m" => today.AddMonths(count),
                "y" => today.AddYears(count),
                _ => today.AddDays(count),
            };
        }
        catch (ArgumentOutOfRangeException)
        {
            return null;
        }
    }

    [GeneratedRegex(@"^(?<n>[+-]\d{1,5})\s*(?<u>[dwmy]?)$")]
    private static partial Regex Relative();

    [GeneratedRegex(@"[\s./,-]+")]
    private static partial Regex Numbers();
}
