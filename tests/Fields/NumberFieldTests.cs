/*
 * Tests check that number fields read their text when the field is changed, not on each keystroke.
 * Refused text leaves the bound value as it was and shows why. Out-of-range input is either
 * corrected or refused. The range field reads both ends and refuses a reversed range.
 */
using Misadex.Application.Numbers;
using Misadex.Web.Components.Fields;

namespace Misadex.Tests.Fields;

public sealed class NumberFieldTests : PageContext
{
    [Fact]
    public void A_number_is_read_as_the_field_is_left_and_rounded_to_its_decimals()
    {
        decimal? price = null;
        IRenderedComponent<NumberField<decimal?>> field = Render<NumberField<decimal?>>(parameters => parameters
            .Add(p => p.Label, "Price")
            .Add(p => p.ValueChanged, read => price = read));

        // Change simulates leaving the field. With no decimals set, 1234.5678 is rounded to
        // 1234.57 and written back with a group separator.
        field.Find("input").Change("1234.5678");

        Assert.Equal(1234.57m, price);
        field.WaitForAssertion(() => Assert.Equal("1,234.57", field.Find("input").GetAttribute("value")));
    }

    [Fact]
    public void Text_no_number_reads_is_refused_and_marked_on_the_field()
    {
        // The field is bound to a non-nullable int that starts at 5.
        int count = 5;
        IRenderedComponent<NumberField<int>> field = Render<NumberField<int>>(parameters => parameters
            .Add(p => p.Label, "Count")
            .Add(p => p.Value, count)
            .Add(p => p.ValueChanged, read => count = read));

        field.Find("input").Change("five");

        Assert.Equal(5, count);
        field.WaitForAssertion(() => Assert.Equal(Words("Fields.NotANumber"), field.Find(".field-refusal__words").TextContent));
        // The refusal text's id is listed in the input's aria-describedby, so assistive tools read
        // the message with the input.
        Assert.Contains(field.Find(".field-refusal__words").Id!, field.Find("input").GetAttribute("aria-describedby"));
    }

    [Fact]
    public void A_number_below_Min_becomes_Min_and_a_negative_one_is_refused()
    {
        int? count = null;
        IRenderedComponent<NumberField<int?>> field = Render<NumberField<int?>>(parameters => parameters
            .Add(p => p.Label, "Count")
            .Add(p => p.Min, 1)
            .Add(p => p.ValueChanged, read => count = read));

        // 0 is below Min 1, so it is raised to 1 and the correction is announced.
        field.Find("input").Change("0");
        Assert.Equal(1, count);
        field.WaitForAssertion(() => Assert.Equal(Words("Fields.CorrectedToMin", "1"), field.Find(".field-announcement").TextContent));

        // The corrected value is fed back so the field holds 1 before the next entry.
        field.Render(parameters => parameters.Add(p => p.Value, count));
        // A negative entry is refused outright instead of being raised to Min, and the 1 is kept.
        field.Find("input").Change("-4");
        Assert.Equal(1, count);
        field.WaitForAssertion(() => Assert.Equal(Words("Fields.NotNegative"), field.Find(".field-announcement").TextContent));
    }

    [Fact]
    public void A_number_range_reads_both_ends_and_refuses_one_that_runs_backwards()
    {
        NumberRange? range = null;
        IRenderedComponent<NumberRangeField> field = Render<NumberRangeField>(parameters => parameters
            .Add(p => p.Label, "Size")
            .Add(p => p.ValueChanged, read => range = read));

        // The range text is split into its two ends: 10 and 20.5.
        field.Find("input").Change("10 - 20.5");
        Assert.Equal(new NumberRange(10m, 20.5m), range);

        field.Render(parameters => parameters.Add(p => p.Value, range));
        // An end below the start is refused, and the range from before is kept.
        field.Find("input").Change("20 - 10");
        Assert.Equal(new NumberRange(10m, 20.5m), range);
        field.WaitForAssertion(() => Assert.Equal(Words("Fields.EndBeforeStart"), field.Find(".field-announcement").TextContent));
    }
}
