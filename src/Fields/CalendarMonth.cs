namespace Misadex.Web.Components.Fields;

/// <summary>Month arithmetic and wording shared by the calendar fields.</summary>
internal static class CalendarMonth
{
    /// <summary>Six rows is the most any month needs.</summary>
    public const int WeeksShown = 6;

    /// <summary>What the words on a calendar are written in, which is the language the page is shown
    /// in.</summary>
    public static System.Globalization.CultureInfo Words => System.Globalization.CultureInfo.CurrentUICulture;

    /// <summary>
    /// Any day stands for its month by its first day, so two days of one month compare equal after
    /// this.
    /// </summary>
    public static DateOnly Of(DateOnly day) => new(day.Year, day.Month, 1);

    /// <summary>The Monday of every row of a six-row Monday through Sunday calendar, starting with
    /// the week that holds the month's first day.</summary>
    public static IEnumerable<DateOnly> Mondays(DateOnly month)
    {
        // Steps back to the Monday on or before the first; a month starting on a Sunday goes back
        // six days, and its 31 days then need all six rows.
        var first = month.AddDays(-DaysFromMonday(month));
        return Enumerable.Range(0, WeeksShown).Select(week => first.AddDays(7 * week));
    }

    /// <summary>One abbreviated name per day of the grid, Monday first, capitalised and with any
    /// trailing full stop trimmed.</summary>
    public static IEnumerable<string> Weekdays()
        => Enumerable.Range(0, 7).Select(offset => (DayOfWeek)((offset + 1) % 7))
            .Select(day => Capitalised(Words.DateTimeFormat.GetAbbreviatedDayName(day).TrimEnd('.')));

    /// <summary>"July 2026": what a calendar's head says.</summary>
    public static string Name(DateOnly month) => Capitalised(Words.DateTimeFormat.GetMonthName(month.Month)) + ' ' + month.Year.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>The month's name as it stands mid-sentence, left as the culture writes it, with its
    /// year.</summary>
    public static string InSentence(DateOnly month) => Words.DateTimeFormat.GetMonthName(month.Month) + ' ' + month.Year.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>"Monday 6 July 2026", in the words of the page's language.</summary>
    public static string Said(DateOnly day) => day.ToString("dddd d MMMM yyyy", Words);

    /// <summary>What every name on the page is capitalised by: some cultures store their month names
    /// in lower case, which is right mid-sentence and wrong beginning one. A culture with no
    /// uppercase forms comes back unchanged.</summary>
    public static string Capitalised(string name)
        => name.Length == 0 ? name : Words.TextInfo.ToUpper(name[0]) + name[1..];

    /// <summary>Monday=0 … Sunday=6, which is how many places from a Monday a date sits.</summary>
    private static int DaysFromMonday(DateOnly date) => ((int)date.DayOfWeek + 6) % 7;
}
