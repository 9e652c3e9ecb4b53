/*
 * Renders an Icon for one glyph and matches its markup exactly: an i element carrying its classes
 * and aria-hidden.
 */
using Misadex.Web.Components.Icons;

namespace Misadex.Tests.Icons;

public sealed class IconTests : BunitContext
{
    [Fact]
    public void A_glyph_is_drawn_as_its_class_and_hidden_from_screen_readers()
    {
        IRenderedComponent<Icon> icon = Render<Icon>(parameters => parameters.Add(p => p.Glyph, Glyph.Information));

        icon.MarkupMatches("""<i class="fas fa-circle-info" aria-hidden="true"></i>""");
    }
}
