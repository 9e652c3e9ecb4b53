/*
 * Tests check that typing into a type-ahead field narrows its options and opens the list, and that
 * the arrow keys and Enter choose an option and close the list.
 */
using Misadex.Web.Components.Fields;

namespace Misadex.Tests.Fields;

public sealed class TypeAheadFieldTests : PageContext
{
    [Fact]
    public void Typing_narrows_the_options_and_the_keys_choose_one()
    {
        string? city = null;
        IRenderedComponent<TypeAheadField<string?>> field = Render<TypeAheadField<string?>>(parameters => parameters
            .Add(p => p.Label, "City")
            .Add(p => p.Options, ["Amsterdam", "Berlin", "Bern"])
            .Add(p => p.ValueChanged, chosen => city = chosen));

        // The lowercase "ber" matches Berlin and Bern but not Amsterdam, so the match ignores
        // case.
        field.Find("input").Input("ber");

        Assert.Equal(["Berlin", "Bern"], field.FindAll("li").Select(option => option.TextContent));
        Assert.Equal("true", field.Find("input").GetAttribute("aria-expanded"));
        // Two ArrowDown presses reach the second option, and Enter chooses it.
        field.Find("input").KeyDown("ArrowDown");
        field.Find("input").KeyDown("ArrowDown");
        field.Find("input").KeyDown("Enter");
        Assert.Equal("Bern", city);
        // Choosing closes the list, so aria-expanded falls back to false.
        Assert.Equal("false", field.Find("input").GetAttribute("aria-expanded"));
    }
}
