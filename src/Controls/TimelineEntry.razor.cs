using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Controls;

/// <summary>
/// A Timeline's event: its heading and a second layer of information, and the
/// event itself as the entry's body.
/// </summary>
public class TimelineEntry : ComponentBase
{
    /// <summary>First layer: the entry's heading.</summary>
    [Parameter, EditorRequired]
    public RenderFragment Heading { get; set; } = default!;

    /// <summary>Second layer: tags for states.</summary>
    [Parameter] public RenderFragment? Marks { get; set; }

    /// <summary>Second layer: figures and minor actions.</summary>
    [Parameter] public RenderFragment? Figures { get; set; }

    /// <summary>The event itself, shown as the entry's body.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>Controls on the entry, in its header.</summary>
    [Parameter] public RenderFragment? Actions { get; set; }

    /// <summary>Quieter backing, for a minor event.</summary>
    [Parameter] public bool Quiet { get; set; }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "article");
        // When not quiet this yields "timeline-entry " with a trailing space, since concatenating
        // null adds nothing.
        __builder.AddAttribute(1, "class", "timeline-entry " + (Quiet ? "timeline-entry--quiet" : null));

        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "timeline-entry__header");

        // Heading, marks and figures are grouped so the actions sit beside the group rather than
        // among its parts.
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "timeline-entry__head");

        __builder.OpenElement(6, "div");
        __builder.AddAttribute(7, "class", "timeline-entry__heading");
        __builder.AddContent(8, Heading);
        __builder.CloseElement();

        // Empty second-layer blocks are left out, so no empty container takes up room when a part
        // is not given.
        if (Marks != null)
        {
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "timeline-entry__marks");
            __builder.AddContent(11, Marks);
            __builder.CloseElement();
        }

        if (Figures != null)
        {
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "timeline-entry__figures");
            __builder.AddContent(14, Figures);
            __builder.CloseElement();
        }

        __builder.CloseElement();

        if (Actions != null)
        {
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "timeline-entry__actions");
            __builder.AddContent(17, Actions);
            __builder.CloseElement();
        }

        // The header closes before the body, so the actions stay in the header however long the
        // body is.
        __builder.CloseElement();

        // Without content the entry is only its header, with no empty body block.
        if (ChildContent != null)
        {
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "timeline-entry__body");
            __builder.AddContent(20, ChildContent);
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }
}
