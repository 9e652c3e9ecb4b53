/*
 * Renders a banner with a warning icon and a localized line of text, marked as a status region so
 * assistive technology announces it without interrupting the reader.
 */
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Shell;

/// <summary>
/// A reminder that this is not the version that gets deployed.
/// </summary>
public class DevelopmentModeBanner : ComponentBase
{
    /// <summary>
    /// Resolves the banner text by key from the shared component resources; a key missing from them
    /// renders as the key itself.
    /// </summary>
    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "development-banner");
        __builder.AddAttribute(2, "role", "status");
        __builder.OpenComponent<Icon>(3);
        __builder.AddComponentParameter(4, "Glyph", Glyph.DevelopmentWarning);
        __builder.CloseComponent();
        // The whitespace keeps a visible gap between the inline icon and the text beside it.
        __builder.AddMarkupContent(5, "\n    ");
        __builder.OpenElement(6, "span");
        __builder.AddContent(7, Text["DevelopmentBanner.Text"]);
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
