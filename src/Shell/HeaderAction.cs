using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Misadex.Web.Components.Shell;

/// <summary>
///     An action in the application's action bar.
/// </summary>
/// <remarks>
///     The glyph and the words are drawn together as one control, so that neither can be
///     restyled away from the other. With an <see cref="Href" /> the action is a link;
///     without one it is a button raising <see cref="OnClick" />.
/// </remarks>
public sealed class HeaderAction : ComponentBase
{
    /// <summary>
    ///     The glyph standing before the words.
    /// </summary>
    [Parameter, EditorRequired] public required Glyph Glyph { get; set; }

    /// <summary>
    ///     The action's words.
    /// </summary>
    [Parameter, EditorRequired] public required RenderFragment ChildContent { get; set; }

    /// <summary>
    ///     If set, the action is a link to this address; otherwise it is a button.
    /// </summary>
    [Parameter] public string? Href { get; set; }

    /// <summary>
    ///     What the button does, where the action is not a link.
    /// </summary>
    [Parameter] public EventCallback OnClick { get; set; }

    /// <summary>
    ///     Anything else the rendered control accepts.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? Attributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A link is chosen whenever Href is non-null, even an empty string; OnClick is then never
        // wired.
        if (Href is not null)
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "class", "icon-control app-header__action");
            builder.AddAttribute(2, "href", Href);
            // Unmatched attributes are added after class and href, so a caller's value for either
            // of those takes precedence over the one set here.
            builder.AddMultipleAttributes(3, Attributes);
            builder.OpenComponent<Icon>(4);
            builder.AddComponentParameter(5, nameof(Icon.Glyph), Glyph);
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\n        ");
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "icon-control__label");
            builder.AddContent(9, ChildContent);
            builder.CloseElement();
            builder.CloseElement();

            return;
        }

        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "icon-control app-header__action");
        // type="button" keeps the action from submitting a form it happens to sit inside.
        builder.AddAttribute(12, "type", "button");
        // Wrapping OnClick with this component as receiver makes the renderer redraw the component
        // after the callback runs.
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.AddMultipleAttributes(14, Attributes);
        builder.OpenComponent<Icon>(15);
        builder.AddComponentParameter(16, nameof(Icon.Glyph), Glyph);
        builder.CloseComponent();
        builder.AddMarkupContent(17, "\n        ");
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "icon-control__label");
        builder.AddContent(20, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
    }
}
