/*
 * Tests check that a time field reads compact typed times and refuses an impossible one while
 * keeping the old value. They also check that a time range refuses an end before its start unless
 * AcrossMidnight allows the range to wrap past midnight.
 */
using Misadex.Application.Dates;
using Misadex.Web.Components.Fields;

namespace Misadex.Tests.Fields;

public sealed class TimeFieldTests : PageContext
{
    private static readonly DateTimeOffset Now = new(2025, 5, 1, 14, 0, 0, TimeSpan.Zero);

    [Fact]
    public void A_time_is_read_as_typed_and_an_unreadable_one_refused()
    {
        TimeOnly? start = null;
        IRenderedComponent<TimeField<TimeOnly?>> field = Render<TimeField<TimeOnly?>>(parameters => parameters
            .Add(p => p.Label, "Start")
            .Add(p => p.Now, Now)
            .Add(p => p.ValueChanged, read => start = read));

        // "930" has no separator and is read as 9:30.
        field.Find("input").Change("930");
        Assert.Equal(new TimeOnly(9, 30), start);

        // The read time is fed back, and the box writes it as "9:30".
        field.Render(parameters => parameters.Add(p => p.Value, start));
        Assert.Equal("9:30", field.Find("input").GetAttribute("value"));
        // 25:00 is not a time of day, so it is refused and 9:30 is kept.
        field.Find("input").Change("25:00");
        Assert.Equal(new TimeOnly(9, 30), start);
        field.WaitForAssertion(() => Assert.Equal(Words("Fields.NotATime"), field.Find(".field-announcement").TextContent));
    }

    [Fact]
    public void A_time_range_reads_its_hours_and_across_midnight_only_when_allowed()
    {
        TimeRange? hours = null;
        IRenderedComponent<TimeRangeField> field = Render<TimeRangeField>(parameters => parameters
            .Add(p => p.Label, "Hours")
            .Add(p => p.Now, Now)
            .Add(p => p.ValueChanged, read => hours = read));

        field.Find("input").Change("9-17");
        Assert.Equal(new TimeRange(new(9, 0), new(17, 0)), hours);

        // 22 to 6 ends before it starts, so without AcrossMidnight it is refused and 9–17 is kept.
        field.Find("input").Change("22-6");
        Assert.Equal(new TimeRange(new(9, 0), new(17, 0)), hours);
        field.WaitForAssertion(() => Assert.Equal(Words("Fields.EndBeforeStart"), field.Find(".field-announcement").TextContent));

        field.Render(parameters => parameters.Add(p => p.AcrossMidnight, true));
        // With AcrossMidnight on, the same text is accepted with an end earlier than its start.
        field.Find("input").Change("22-6");
        Assert.Equal(new TimeRange(new(22, 0), new(6, 0)), hours);
    }
}
