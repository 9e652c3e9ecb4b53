using System.Globalization;

namespace Misadex.Application.Dates;

/// <summary>How a date is shown briefly: without its year where it falls in the year of today.</summary>
public static class ShortDate
{
    /// <summary>The date in the culture's short form, its year left out where it is today's year.</summary>
    public static string Shown(DateOnly date, DateOnly today, CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(culture);
        string pattern = culture.DateTimeFormat.ShortDatePattern;
        return date.ToString(date.Year == today.Year ? WithoutYear(pattern) : pattern, culture);
    }

    /// <summary>A date pattern with its year, and the separator that joins the year to the rest, taken out: "M/d/yyyy" gives "M/d".</summary>
    public static string WithoutYear(string pattern)
    {
        ArgumentNullException.ThrowIfNull(pattern);
        int start = pattern.IndexOf('y');
        if (start < 0)
        {
            return pattern;
        }
        int end = start;
        while (end < pattern.Length && pattern[end] == 'y')
        {
            end++;
        }

        // The separator after a year that leads, otherwise the one before it, goes with it.
        if (start == 0)
        {
            while (end < pattern.Length && !char.IsLetter(pattern[end]))
            {
                end++;
            }
        }
        else
        {
            while (start > 0 && !char.IsLetter(pattern[start - 1]))
            {
                start--;
            }
        }

        return pattern[..start] + pattern[end..];
    }
}
