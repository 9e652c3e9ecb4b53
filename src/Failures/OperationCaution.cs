/*
 * Renders a caution box only when child content is given. A warning icon sits in a marker span,
 * followed by a text block that starts with the localized caution label and a colon, then the
 * caller's content. Role "note" marks the box as supplementary, unlike the "alert" role of the
 * failure components.
 */
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Failures;

/// <summary>Shows a caution about an operation, marked with a warning icon.</summary>
public sealed class OperationCaution : ComponentBase
{
    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = default!;

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Null content renders nothing at all, not an empty box, so a page can place the caution
        // unconditionally.
        if (ChildContent is not null)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "operation-caution");
            __builder.AddAttribute(2, "role", "note");

            __builder.OpenElement(3, "span");
            __builder.AddAttribute(4, "class", "operation-caution__mark");
            __builder.OpenComponent<Icon>(5);
            __builder.AddComponentParameter(6, "Glyph", Glyph.Warning);
            __builder.CloseComponent();
            __builder.CloseElement();

            __builder.AddMarkupContent(7, "\n        ");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "operation-caution__text");

            // The label gets its own span and class, so stylesheets can treat it apart from the
            // caller's text; it always comes first, as in "<label>: <content>".
            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "class", "operation-caution__unseen");
            __builder.AddContent(12, Text["Caution.Kind"]);
            __builder.AddContent(13, ": ");
            __builder.CloseElement();

            __builder.AddMarkupContent(14, "\n            ");
            __builder.AddContent(15, ChildContent);
            __builder.CloseElement();

            __builder.CloseElement();
        }
    }
}
