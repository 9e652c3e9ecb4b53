/*
 * Wraps its child content in a fixed cascading value holding this component, so any descendant
 * with a HighFrequencyUse cascading parameter, such as Marker, finds it non-null and draws a pill
 * as a mark.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
namespace Misadex.Web.Components.Controls;

#nullable enable
public sealed class HighFrequencyUse : ComponentBase
{
    [Parameter, EditorRequired]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The flag travels as a cascading value: it reaches every Marker inside it at any depth.
        __builder.OpenComponent<CascadingValue<HighFrequencyUse>>(0);
        __builder.AddComponentParameter(1, "Value", this);
        // Fixed, because the value is this same instance for the component's whole life, so
        // descendants need not subscribe to changes.
        __builder.AddComponentParameter(2, "IsFixed", true);
        __builder.AddComponentParameter(3, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(4, ChildContent);
        }));
        __builder.CloseComponent();
    }
}
