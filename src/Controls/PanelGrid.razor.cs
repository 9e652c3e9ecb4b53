using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Controls;

/// <summary>
/// <see cref="Panel"/>s standing side by side, in order and with no keyword between them
/// (../edit-layouts.html "Sections of one item", ../design-language.html §"Panel grid").
/// </summary>
public sealed class PanelGrid : ComponentBase
{
    /// <summary>
    /// The panels themselves, read in the order they are given: markup gives two (the
    /// comparison, ../design-language.html §"Panel grid") and two dozen (the architecture, Design
    /// §7.3) alike, so every wrap is the browser's.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public RenderFragment ChildContent { get; set; } = null!;

    /// <summary>
    /// EditorRequired is only a warning at compile time, so this check is what refuses a grid with
    /// no content at runtime.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (ChildContent is null)
        {
            throw new InvalidOperationException("A panel grid lays out panels side by side: give it the panels.");
        }
    }

    /// <summary>
    /// A single wrapping div, with the panels rendered in the order they were given; any wrapping
    /// is left to the panel-grid style.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder) { __builder.OpenElement(0, "div"); __builder.AddAttribute(1, "class", "panel-grid"); __builder.AddContent(2, ChildContent); __builder.CloseElement(); }
}
