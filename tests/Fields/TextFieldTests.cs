/*
 * Tests check that a text field and a text area pass every keystroke to ValueChanged. They also
 * check that the label is tied to the input and that the area takes the full-width class.
 */
using Misadex.Web.Components.Fields;

namespace Misadex.Tests.Fields;

public sealed class TextFieldTests : PageContext
{
    [Fact]
    public void A_text_field_takes_each_keystroke_and_a_text_area_too()
    {
        string? name = null, about = null;
        IRenderedComponent<TextField> text = Render<TextField>(parameters => parameters
            .Add(p => p.Label, "Name")
            .Add(p => p.ValueChanged, typed => name = typed));
        IRenderedComponent<TextAreaField> area = Render<TextAreaField>(parameters => parameters
            .Add(p => p.Label, "About")
            .Add(p => p.ValueChanged, typed => about = typed));

        // Input raises a keystroke event, not a change, and the value is passed on straight away.
        text.Find("input").Input("Ada");
        area.Find("textarea").Input("Counts");

        Assert.Equal("Ada", name);
        Assert.Equal("Counts", about);
        // The label's for attribute matches the input's id.
        Assert.Equal(text.Find("label").GetAttribute("for"), text.Find("input").Id);
        Assert.Contains("field--full", area.Find(".field").ClassName);
    }
}
