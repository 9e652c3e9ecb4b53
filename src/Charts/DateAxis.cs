using System.Globalization;
using Misadex.Application.Dates;

namespace Misadex.Web.Components.Charts;

/// <summary>The place on a date axis that has been chosen for one ruling, where that ruling
/// is to be drawn, and what it is called. <see cref="Year"/> is set only where it is worth
/// saying - on the first ruling and at the turn of a year - because a label like
/// 21/01 means different days in different years.</summary>
internal sealed record DateTick(double Left, string Label, string Year);

/// <summary>Rulings for an axis that is time, choosing the finest step whose rulings
/// number no more than the most that fit.</summary>
internal static class DateAxis
{
    public static IReadOnlyList<DateTick> Ticks(DateOnly first, DateOnly last, int most, CultureInfo culture, CultureInfo words)
    {
        int span = last.DayNumber - first.DayNumber;
        // A single day, or last before first, gives one centred ruling with the full short date,
        // as there is no span to divide.
        if(span <= 0) return [new DateTick(50, first.ToString(culture.DateTimeFormat.ShortDatePattern, culture), null)];
        // Position as a percentage of the span: with a 10-day span, day 5 sits at 50.
        double At(DateOnly date) => (date.DayNumber - first.DayNumber) * 100.0 / span;

        // Every day that might be a ruling, in whole-day steps: readable while it fits.
        foreach(int step in DaySteps)
        {
            List<DateOnly> dates = Every(first, last, d => d.AddDays(step));
            if(dates.Count <= most) return Labelled(dates, At, DayLabel(culture));
        }
        // Then by week, where a week is Monday to Sunday - not seven days from an arbitrary
        // day - because the point of a week's axis is that one aligns with the working week.
        foreach(int step in WeekSteps)
        {
            // Moves to the first Monday on or after first; for a Sunday, (1 - 0 + 7) % 7 = 1 day
            // on.
            List<DateOnly> dates = Every(first.AddDays((DayOfWeek.Monday - first.DayOfWeek + 7) % 7), last, d => d.AddDays(step));
            if(dates.Count <= most) return Labelled(dates, At, DayLabel(culture));
        }
        foreach(int step in MonthSteps)
        {
            DateOnly month = new DateOnly(first.Year, first.Month, 1);
            while(month < first) month = month.AddMonths(1);
            while((month.Month - 1) % step != 0) month = month.AddMonths(1);
            List<DateOnly> dates = Every(month, last, d => d.AddMonths(step));
            if(dates.Count <= most) return Labelled(dates, At, d => words.DateTimeFormat.GetAbbreviatedMonthName(d.Month));
        }
        foreach(int step in YearSteps)
        {
            // A year ruling sits on 1 January, so a start after 1 January begins with the
            // following year.
            int year = first.Month == 1 && first.Day == 1 ? first.Year : first.Year + 1;
            // Rounds up to a multiple of the step: year 2023 with step 5 becomes 2025.
            year += (step - year % step) % step;
            List<DateOnly> dates = Every(new DateOnly(year, 1, 1), last, d => d.AddYears(step));
            if(dates.Count <= most)
            {
                List<DateTick> ticks = [];
                ticks.AddRange(dates.Select(d => new DateTick(At(d), d.Year.ToString(culture), null)));
                return ticks;
            }
        }
        // Even the widest step gives more rulings than most allows, so the axis gets none.
        return [];
    }

    private static readonly int[] DaySteps = [1, 2];
    private static readonly int[] WeekSteps = [7, 14];
    private static readonly int[] MonthSteps = [1, 2, 3, 6];
    private static readonly int[] YearSteps = [1, 2, 5, 10, 20, 50, 100];

    /// <summary>The culture's short date with its year taken out, so the month is still
    /// there - see <see cref="ShortDate"/>.</summary>
    private static Func<DateOnly, string> DayLabel(CultureInfo culture)
    {
        string pattern = ShortDate.WithoutYear(culture.DateTimeFormat.ShortDatePattern);
        return d => d.ToString(pattern, culture);
    }

    private static List<DateOnly> Every(DateOnly from, DateOnly last, Func<DateOnly, DateOnly> next)
    {
        List<DateOnly> dates = [];
        for(DateOnly date = from; date <= last; date = next(date)) dates.Add(date);
        return dates;
    }

    /// <summary>The year is carried only where it is worth saying - on the first ruling and
    /// when the year changes - because the same label now meaning a different day in another
    /// year is the trap, and not saying it again is not making it safe.</summary>
    private static List<DateTick> Labelled(List<DateOnly> dates, Func<DateOnly, double> leftOf, Func<DateOnly, string> label)
    {
        List<DateTick> ticks = new(dates.Count);
        int? shown = null;
        foreach(DateOnly date in dates)
        {
            // Year rulings are labelled by year already, which is why this pass is only used for
            // day, week and month labels.
            ticks.Add(new DateTick(leftOf(date), label(date), date.Year == shown ? null : date.Year.ToString(CultureInfo.InvariantCulture)));
            shown = date.Year;
        }
        return ticks;
    }
}
