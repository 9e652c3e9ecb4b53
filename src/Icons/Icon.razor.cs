using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Icons;

/// <summary>A stock glyph from Font Awesome, rendered as the one element every control draws it with.</summary>
/// <remarks>
/// DESIGN.md §5.3: one library, and a stock control never inlines an icon path, an <c>&lt;img&gt;</c>,
/// a sprite reference, or an icon from another family. A control names the <see cref="Glyph" />;
/// nothing else writes this element by hand.
/// </remarks>
public sealed class Icon : ComponentBase
{
    /// <summary>The stock glyph to draw.</summary>
    [Parameter]
    [EditorRequired]
    public Glyph Glyph { get; set; }

    /// <summary>Draws the glyph as an <c>i</c> element that assistive technology skips.</summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers 0 to 2 are fixed literals so that Blazor's diffing matches the same
        // frames on every render. Keep them constant if attributes are added.
        builder.OpenElement(0, "i");
        builder.AddAttribute(1, "class", Glyph.ClassName);
        // The icon is decorative only. Any meaning it carries has to come from the surrounding
        // control's text or label, not from the glyph.
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.CloseElement();
    }
}
