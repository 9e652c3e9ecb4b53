/*
 * Tests check that a duration field reads the span as typed, passes it to ValueChanged and writes
 * it back as hours and minutes. Text that cannot be read, or that is negative, is refused with its
 * own message, and the bound value and the box keep their earlier state.
 */
using Misadex.Web.Components.Fields;

namespace Misadex.Tests.Fields;

public sealed class DurationFieldTests : PageContext
{
    [Fact]
    public void A_span_is_read_as_typed_and_written_back_in_hours_and_minutes()
    {
        TimeSpan? length = null;
        IRenderedComponent<DurationField<TimeSpan?>> field = Render<DurationField<TimeSpan?>>(parameters => parameters
            .Add(p => p.Label, "Length")
            .Add(p => p.ValueChanged, read => length = read));

        // "7:30" is read as 7 hours 30 minutes and written back as "7h 30m".
        field.Find("input").Change("7:30");

        Assert.Equal(new TimeSpan(7, 30, 0), length);
        field.WaitForAssertion(() => Assert.Equal("7h 30m", field.Find("input").GetAttribute("value")));
    }

    [Fact]
    public void An_unreadable_or_negative_span_is_refused_and_the_value_kept()
    {
        // The field is bound to a non-nullable TimeSpan that starts at two hours.
        TimeSpan length = TimeSpan.FromHours(2);
        IRenderedComponent<DurationField<TimeSpan>> field = Render<DurationField<TimeSpan>>(parameters => parameters
            .Add(p => p.Label, "Length")
            .Add(p => p.Value, length)
            .Add(p => p.ValueChanged, read => length = read));

        field.Find("input").Change("a while");
        field.WaitForAssertion(() => Assert.Equal(Words("Fields.NotADuration"), field.Find(".field-announcement").TextContent));

        // "-1h" can be read but is negative, so it gets its own message rather than the unreadable
        // one.
        field.Find("input").Change("-1h");
        field.WaitForAssertion(() => Assert.Equal(Words("Fields.NotNegativeDuration"), field.Find(".field-announcement").TextContent));
        // Neither refusal reaches ValueChanged. The box still shows the old span, with the zero
        // minutes left out of "2h".
        Assert.Equal(TimeSpan.FromHours(2), length);
        Assert.Equal("2h", field.Find("input").GetAttribute("value"));
    }
}
