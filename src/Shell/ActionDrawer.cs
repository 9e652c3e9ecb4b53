namespace Misadex.Web.Components.Shell;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;

// Draws nothing where it stands: its child content goes to the section
// identified by PageZone, where the shell shows it.
public sealed class ActionDrawer : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The content is rendered into the section named by PageZone, not in the drawer's own
        // place in the tree.
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Sections.SectionContent>(0);
        __builder.AddComponentParameter(1, "SectionId", PageZone);
        __builder.AddComponentParameter(2, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddContent(3, ChildContent);
        }));
        __builder.CloseComponent();
    }

    // The section identity the drawer's content is sent to.
    internal static readonly object PageZone = new();
}
