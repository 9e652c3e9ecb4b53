/*
 * Tests drive a date-and-time field through typed text and through calendar and clock clicks, then
 * check the UTC value handed to ValueChanged and the text written back into the boxes. Moment
 * renders the field with a fixed current instant and the Europe/London zone, and passes each value
 * it emits to the caller's local. Written waits until a box shows the expected text before the
 * next entry is made, because each entry is only written back after further renders.
 */
using Misadex.Web.Components.Fields;

namespace Misadex.Tests.Fields;

public sealed class DateTimeFieldTests : PageContext
{
    /// <summary>
    /// A fixed instant is passed as Now, so the results do not depend on the real clock.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2025, 5, 14, 8, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// In May, Europe/London is one hour ahead of UTC. Local times therefore come back an hour
    /// earlier: 9:30 local is held as 08:30 UTC.
    /// </summary>
    private IRenderedComponent<DateTimeField<DateTime?>> Moment(Action<DateTime?> changed) =>
        Render<DateTimeField<DateTime?>>(parameters => parameters
            .Add(p => p.Label, "Starts")
            .Add(p => p.Now, Now)
            .Add(p => p.TimeZone, TimeZoneInfo.FindSystemTimeZoneById("Europe/London"))
            .Add(p => p.ValueChanged, read => changed(read)));

    // Each box is written back over two renders; the next entry waits for them, as a person's would.
    private static void Written(IRenderedComponent<DateTimeField<DateTime?>> field, string box, string text) =>
        field.WaitForAssertion(() => Assert.Equal(text, field.Find(box).GetAttribute("value")));

    [Fact]
    public void A_typed_date_and_time_are_held_in_UTC_and_an_unreadable_date_refused()
    {
        DateTime? starts = null;
        IRenderedComponent<DateTimeField<DateTime?>> field = Moment(read => starts = read);

        field.Find(".field-date input").Change("20/05/2025");
        // A date entered without a time fills the time box with "0:00". The test waits for that
        // before typing the time, so the time is not overwritten.
        Written(field, ".field-time input", "0:00");
        field.Find(".field-time input").Change("9:30");
        // 20/05/2025 9:30 in London, at UTC+1, is 08:30 UTC.
        field.WaitForAssertion(() => Assert.Equal(new DateTime(2025, 5, 20, 8, 30, 0, DateTimeKind.Utc), starts));
        field.WaitForAssertion(() => Assert.Equal("UTC+1", field.Find(".field-date-time__zone").TextContent.Trim()));

        // 31 February does not exist, so the text is refused and the UTC value from before stays
        // as it was.
        field.Find(".field-date input").Change("31/02/2025");
        Assert.Equal(new DateTime(2025, 5, 20, 8, 30, 0, DateTimeKind.Utc), starts);
        field.WaitForAssertion(() => Assert.Equal(Words("Fields.NotADate"), field.Find(".field-announcement").TextContent));
    }

    [Fact]
    public void The_calendar_picks_the_day_and_the_clock_its_hour_and_minute()
    {
        DateTime? starts = null;
        IRenderedComponent<DateTimeField<DateTime?>> field = Moment(read => starts = read);

        field.Find(".date-calendar button[data-day='2025-05-22']").Click();
        // A day clicked with no time yet set is local midnight. At UTC+1 that is 23:00 UTC on the
        // day before.
        Assert.Equal(new DateTime(2025, 5, 21, 23, 0, 0, DateTimeKind.Utc), starts);

        Written(field, ".field-date input", "22/05/2025");
        // Hour button 15 gives 15:00. The tenth minute button then gives 45 minutes, so 15:45
        // local is held as 14:45 UTC.
        field.FindAll(".time-picker__hours button")[15].Click();
        Written(field, ".field-time input", "15:00");
        field.FindAll(".time-picker__minutes button")[9].Click();
        field.WaitForAssertion(() => Assert.Equal(new DateTime(2025, 5, 22, 14, 45, 0, DateTimeKind.Utc), starts));
        // The chosen day keeps its pressed state after the hour and minute are picked.
        Assert.Equal("true", field.Find(".date-calendar button[data-day='2025-05-22']").GetAttribute("aria-pressed"));
    }
}
