using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Misadex.Application.FormattedText;
using Misadex.Web.Components;
using Misadex.Web.Components.Icons;
namespace Misadex.Web.Components.Controls;

#nullable enable
/// <summary>
/// A trigger button and a built-in popover menu, tied together by Id alone, so no script opens or
/// closes the menu.
/// </summary>
public sealed class Dropdown : ComponentBase
{
    // The name of the menu, which the trigger points its popovertarget at.
    [Parameter, EditorRequired]
    public string Id { get; set; } = "";

    // What the trigger says it opens, which it draws as an icon and puts in no text, so it has to say
    // it in words.
    [Parameter, EditorRequired]
    public string Label { get; set; } = "";

    // The icon the trigger shows.
    [Parameter]
    public Glyph Glyph { get; set; }

    // The trigger, when it is not just an icon.
    [Parameter]
    public RenderFragment? TriggerContent { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void OnParametersSet()
    {
        // Checked on every parameter set: an empty Id would give the trigger a popovertarget that
        // names no menu.
        if (string.IsNullOrWhiteSpace(Id))
            throw new InvalidOperationException("A dropdown's trigger names its menu by identifier: " +
                "give it an Id.");
        if (string.IsNullOrWhiteSpace(Label))
            throw new InvalidOperationException("A dropdown's trigger draws an icon and no text, so it needs " +
                "a Label. Without one it is an unlabelled control.");
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "class", "icon-control dropdown__trigger");
        __builder.AddAttribute(2, "type", "button");
        // The trigger and the menu share this one Id, so two dropdowns on a page with the same Id
        // open the same menu.
        __builder.AddAttribute(3, "popovertarget", Id);
        __builder.AddAttribute(4, "aria-label", Label);
        // A caller's TriggerContent replaces the icon entirely, and Glyph is then ignored;
        // aria-label still comes from Label.
        if (TriggerContent == null)
        {
            __builder.OpenComponent<Icon>(5);
            __builder.AddComponentParameter(6, "Glyph", Glyph);
            __builder.CloseComponent();
        }
        else
        {
            __builder.AddContent(7, TriggerContent);
        }
        __builder.CloseElement();

        // The "popover" attribute makes the menu a built-in popover: its id is what the trigger's
        // popovertarget names, and it closes on a click away or an Escape.
        __builder.AddMarkupContent(8, "\n\n");
        __builder.OpenElement(9, "div");
        __builder.AddAttribute(10, "class", "dropdown__menu");
        __builder.AddAttribute(11, "id", Id);
        __builder.AddAttribute(12, "popover", "auto");
        __builder.AddContent(13, ChildContent);
        __builder.CloseElement();
    }
}
