/*
 * Renders the caller's content in a div with role "status", and only when content is given; unlike
 * the failure and caution components, it adds no icon or label.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Failures;

/// <summary>Shows a notice about an operation that did not fail.</summary>
public sealed class OperationNotice : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Null content renders no element, so a page can keep the notice in place and fill it only
        // when there is news.
        if (ChildContent is not null)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "operation-notice");
            __builder.AddAttribute(2, "role", "status");
            __builder.AddContent(3, ChildContent);
            __builder.CloseElement();
        }
    }
}
