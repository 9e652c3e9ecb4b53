/*
 * Checks the date and time helpers, Interval, SmartTime, SmartDate, ShortDate and LocalMoment,
 * against a fixed today and now so that relative input has one answer. Each test feeds typed text
 * or values in and compares the parsed or written result. The last test builds its own time zone
 * so that daylight saving rules are known exactly.
 */
using System.Globalization;
using Misadex.Application.Dates;

namespace Misadex.Tests.Application;

public sealed class DatesTests
{
    /// <summary>
    /// A fixed day, so "+1w" always lands on 21 May 2025 (14 + 7).
    /// </summary>
    private static readonly DateOnly Today = new(2025, 5, 14);
    /// <summary>
    /// 22:00 at UTC+2, late enough that "+3h" runs past midnight into the next day.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2025, 5, 14, 22, 0, 0, TimeSpan.FromHours(2));

    [Fact]
    public void An_interval_splits_at_its_joint_and_not_at_a_sign_or_inside_a_date()
    {
        Assert.Equal(("9:00", "17:00"), Interval.Split("9:00-17:00"));
        // The joint is the spaced hyphen, so each leading minus stays with its own number.
        Assert.Equal(("-5", "-2"), Interval.Split("-5 - -2"));
        // The hyphens inside one date are not a joint, so a single date comes back as both ends.
        Assert.Equal(("2025-05-01", "2025-05-01"), Interval.Split("2025-05-01"));
        // Written with an open end and split again, that end comes back as null.
        Assert.Equal(("5", null), Interval.Split(Interval.Written("5", null)));
    }

    [Fact]
    public void A_time_is_read_from_a_clock_or_from_now_and_written_on_a_24_hour_clock()
    {
        Assert.Equal(new TimeOnly(9, 30), SmartTime.Read("9.30", Now));
        Assert.Equal(new TimeOnly(21, 0), SmartTime.Read("9pm", Now));
        // 22:00 plus three hours is 1:00 on 15 May, which is why ReadOnDay returns the day as well
        // as the time.
        Assert.Equal((new DateOnly(2025, 5, 15), new TimeOnly(1, 0)), SmartTime.ReadOnDay("+3h", Now));
        // 24:00 is outside a day's clock, so nothing is read.
        Assert.Null(SmartTime.Read("24:00", Now));
        // The hour is not padded but the minutes are.
        Assert.Equal("9:05", SmartTime.Write(new TimeOnly(9, 5)));
    }

    [Fact]
    public void A_date_is_read_in_the_format_or_from_fewer_parts_in_its_order()
    {
        // Fixes the thread's culture so the results do not depend on the machine that runs the
        // tests.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-GB");

        Assert.Equal(new DateOnly(2025, 6, 5), SmartDate.Read("05/06/2025", Today, "dd/MM/yyyy"));
        // Fewer parts are taken in the format's order, day then month, and the year comes from
        // today.
        Assert.Equal(new DateOnly(2025, 6, 5), SmartDate.Read("5.6", Today, "dd/MM/yyyy"));
        // A trailing dot is accepted, giving 3 April.
        Assert.Equal(new DateOnly(2025, 4, 3), SmartDate.Read("3.4.", Today, "dd/MM/yyyy"));
        Assert.Equal(new DateOnly(2025, 5, 21), SmartDate.Read("+1w", Today, "dd/MM/yyyy"));
        // A day that does not exist gives null rather than rolling over into March.
        Assert.Null(SmartDate.Read("31/02", Today, "dd/MM/yyyy"));
    }

    [Fact]
    public void A_short_date_leaves_out_the_year_of_today()
    {
        CultureInfo culture = CultureInfo.GetCultureInfo("en-US");

        Assert.Equal("MM-dd", ShortDate.WithoutYear("yyyy-MM-dd"));
        // Same year as today, so the year is left out.
        Assert.Equal("6/5", ShortDate.Shown(new DateOnly(2025, 6, 5), Today, culture));
        Assert.Equal("6/5/2024", ShortDate.Shown(new DateOnly(2024, 6, 5), Today, culture));
    }

    [Fact]
    public void A_local_moment_goes_to_utc_and_back_across_the_clocks_going_forward()
    {
        // A zone at UTC+1 that moves one hour forward from 2:00 on the last Sunday of March (week
        // 5 means the last) until 3:00 on the last Sunday of October.
        TimeZoneInfo zone = TimeZoneInfo.CreateCustomTimeZone("Test", TimeSpan.FromHours(1), "Test", "Test", "Test Summer",
        [
            TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(DateTime.MinValue.Date, DateTime.MaxValue.Date, TimeSpan.FromHours(1),
                TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 3, 5, DayOfWeek.Sunday),
                TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 3, 0, 0), 10, 5, DayOfWeek.Sunday)),
        ]);

        DateTime summer = LocalMoment.ToUtc(new DateOnly(2025, 5, 14), new TimeOnly(9, 30), zone);
        // In May the summer offset applies: 9:30 at UTC+2 is 7:30 UTC.
        Assert.Equal(new DateTime(2025, 5, 14, 7, 30, 0, DateTimeKind.Utc), summer);
        Assert.Equal((new DateOnly(2025, 5, 14), new TimeOnly(9, 30)), LocalMoment.FromUtc(summer, zone));
        // The offset is written from the zone's offset at that moment, here the summer one.
        Assert.Equal("UTC+2", LocalMoment.Offset(summer, zone));
        // 2:30 on the last Sunday of March is skipped: it is taken as 3:30.
        Assert.Equal(new DateTime(2025, 3, 30, 1, 30, 0, DateTimeKind.Utc), LocalMoment.ToUtc(new DateOnly(2025, 3, 30), new TimeOnly(2, 30), zone));
    }
}
