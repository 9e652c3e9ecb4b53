/*
 * TypedNumber reads numbers typed with either a dot or a comma, and writes and reads numbers in a
 * given culture. Reading returns null instead of a wrong number when the marks cannot be told
 * apart.
 */
using System.Globalization;
using Misadex.Application.Numbers;

namespace Misadex.Tests.Application;

public sealed class NumbersTests
{
    [Fact]
    public void A_number_is_read_with_either_mark_and_three_digits_after_one_mark_are_thousands()
    {
        // With both marks present the last one is the decimal mark.
        Assert.Equal(1234.56m, TypedNumber.Read("1.234,56"));
        Assert.Equal(1.5m, TypedNumber.Read("1,5"));
        // One mark followed by exactly three digits is taken as a thousands mark.
        Assert.Equal(1125m, TypedNumber.Read("1,125"));
        // With 0 before the mark it is read as a fraction instead.
        Assert.Equal(0.125m, TypedNumber.Read("0,125"));
        Assert.Null(TypedNumber.Read("1.2.3"));
        Assert.Null(TypedNumber.Read("12a"));
    }

    [Fact]
    public void A_number_is_written_and_read_back_in_its_culture()
    {
        CultureInfo french = CultureInfo.GetCultureInfo("fr-FR");

        // The German culture swaps the marks: a dot for thousands and a comma before the two
        // decimals.
        Assert.Equal("1.234,50", TypedNumber.Write(1234.5m, CultureInfo.GetCultureInfo("de-DE"), 2, true));
        // Trailing zeros are dropped.
        Assert.Equal("1.5", TypedNumber.Write(1.500m, CultureInfo.InvariantCulture, false));
        Assert.Equal(1234.5m, TypedNumber.Read("1 234,5", french));
        Assert.Null(TypedNumber.Read("1.5.0", french));
        // In en-GB the comma groups thousands, so one digit after it is no valid group.
        Assert.Null(TypedNumber.Read("1,5", CultureInfo.GetCultureInfo("en-GB")));
        Assert.Equal(1500m, TypedNumber.Read("1,500", CultureInfo.GetCultureInfo("en-GB")));
    }
}
