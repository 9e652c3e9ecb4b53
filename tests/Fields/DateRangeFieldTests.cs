/*
 * Checks DateRangeField. It covers typed ranges, named periods, unreadable or backwards input, and
 * picking by day, week or named period on the calendar. Today is fixed, so relative periods and
 * the calendar's shown month come out the same on every run.
 */
using Misadex.Application.Dates;
using Misadex.Web.Components.Fields;

namespace Misadex.Tests.Fields;

public sealed class DateRangeFieldTests : PageContext
{
    private static readonly DateOnly Today = new(2025, 5, 14);

    /// <summary>
    /// Renders the field with the fixed Today and routes every value change to the given action.
    /// </summary>
    private IRenderedComponent<DateRangeField> Period(Action<DateRange?> changed) =>
        Render<DateRangeField>(parameters => parameters
            .Add(p => p.Label, "Period")
            .Add(p => p.Today, Today)
            .Add(p => p.ValueChanged, read => changed(read)));

    [Fact]
    public void A_typed_range_or_named_period_is_read_and_an_unreadable_or_backwards_one_refused()
    {
        DateRange? period = null;
        IRenderedComponent<DateRangeField> field = Period(read => period = read);

        // The typed day/month text is read as a range from the first to the tenth of the month.
        field.Find("input").Change("1/5 – 10/5/2025");
        Assert.Equal(new DateRange(new(2025, 5, 1), new(2025, 5, 10)), period);

        // "lm" is read as the whole of the month before Today's month.
        field.Find("input").Change("lm");
        Assert.Equal(new DateRange(new(2025, 4, 1), new(2025, 4, 30)), period);

        // Unreadable text leaves the last range in place and announces NotAPeriod.
        // WaitForAssertion allows for the announcement arriving after the change.
        field.Find("input").Change("someday");
        Assert.Equal(new DateRange(new(2025, 4, 1), new(2025, 4, 30)), period);
        field.WaitForAssertion(() => Assert.Equal(Words("Fields.NotAPeriod"), field.Find(".field-announcement").TextContent));

        // A range whose end comes before its start is refused with its own announcement.
        field.Find("input").Change("10/5/2025 – 1/5/2025");
        field.WaitForAssertion(() => Assert.Equal(Words("Fields.EndBeforeStart"), field.Find(".field-announcement").TextContent));
    }

    [Fact]
    public void The_calendar_picks_two_days_a_week_or_a_named_period()
    {
        DateRange? period = null;
        IRenderedComponent<DateRangeField> field = Period(read => period = read);

        // A first click only records a pending day on the calendar and reports no range. The
        // second click completes the range.
        field.Find("button[data-day='2025-05-20']").Click();
        Assert.Null(period);
        Assert.Equal("2025-05-20", field.Find(".range-calendar").GetAttribute("data-pending"));
        field.Find("button[data-day='2025-05-23']").Click();
        Assert.Equal(new DateRange(new(2025, 5, 20), new(2025, 5, 23)), period);

        // Clicking the second week row gives that week from Monday to Sunday.
        field.FindAll(".range-calendar__week")[1].Click();
        Assert.Equal(new DateRange(new(2025, 5, 5), new(2025, 5, 11)), period);

        // The named periods' second row is this one, its second column the month.
        field.FindAll(".range-calendar__named-period")[5].Click();
        Assert.Equal(new DateRange(new(2025, 5, 1), new(2025, 5, 31)), period);
    }
}
