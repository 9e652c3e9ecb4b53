/*
 * Tests check that FieldArea and FormSection pass their edit mode, label placement and density
 * down to the fields inside them. Edit mode gives a child TextField an input holding its value.
 * Read mode shows the value as text with no input. Placement and density show up as classes on the
 * container.
 */
using Misadex.Web.Components.Fields;

namespace Misadex.Tests.Fields;

public sealed class FieldAreaTests : PageContext
{
    [Fact]
    public void A_field_area_in_edit_mode_gives_its_fields_controls()
    {
        // With EditMode true the child field renders an input, and Beside adds its labels class to
        // the area.
        IRenderedComponent<FieldArea> area = Render<FieldArea>(parameters => parameters
            .Add(p => p.EditMode, true)
            .Add(p => p.LabelPlacement, LabelPlacement.Beside)
            .AddChildContent<TextField>(field => field.Add(p => p.Label, "Name").Add(p => p.Value, "Ada")));

        Assert.Equal("Ada", area.Find("input").GetAttribute("value"));
        Assert.Contains("field-labels--beside", area.Find(".field-area").ClassName);
    }

    [Fact]
    public void A_form_section_read_only_heads_its_fields_and_shows_their_values()
    {
        IRenderedComponent<FormSection> section = Render<FormSection>(parameters => parameters
            .Add(p => p.Level, 2)
            .Add(p => p.Title, "Person")
            .Add(p => p.Note, "As registered")
            .Add(p => p.EditMode, false)
            .Add(p => p.Density, FieldDensity.Compact)
            .AddChildContent<TextField>(field => field.Add(p => p.Label, "Name").Add(p => p.Value, "Ada")));

        Assert.Equal("Person", section.Find("h2").TextContent);
        Assert.Equal("As registered", section.Find(".form-section__note").TextContent);
        // Read-only mode renders no input at all, only the value in .field__text.
        Assert.Empty(section.FindAll("input"));
        Assert.Equal("Ada", section.Find(".field__text").TextContent);
        Assert.Contains("field-density--compact", section.Find(".form-section").ClassName);
    }
}
