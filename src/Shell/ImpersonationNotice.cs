using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Shell;

/// <summary>
///     The standing notice naming, on every page of the application, that the work in it is being
///     done as another person - the actor's name, and the way back out of the identity.
/// </summary>
/// <remarks>
///     Drawn by the shell rather than by each page, so that no page can leave it out. The way
///     out is a form with its own antiforgery token, posting to the stop address.
/// </remarks>
public sealed class ImpersonationNotice : ComponentBase
{
    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <summary>
    ///     The name of the member being impersonated, or nothing where no impersonation is in
    ///     force, in which case the notice is not drawn at all.
    /// </summary>
    [Parameter]
    public string? ActingAs { get; set; }

    /// <summary>
    ///     The address the form posts to in order to stop impersonating - a plain address rather
    ///     than an interactive route, so that the endpoint behind it does the work.
    /// </summary>
    [Parameter]
    public string? StopPath { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing at all is drawn when no one is being acted as, so the shell can include the
        // notice on every page.
        if (string.IsNullOrWhiteSpace(ActingAs))
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "impersonation-notice");
        builder.AddAttribute(2, "role", "status");
        builder.OpenComponent<Icon>(3);
        builder.AddComponentParameter(4, nameof(Icon.Glyph), Glyph.ActingAs);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\n        ");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "impersonation-notice__text");
        builder.AddContent(8, Text["Impersonation.ActingAs", ActingAs]);
        builder.CloseElement();
        builder.AddMarkupContent(9, "\n        ");
        builder.OpenElement(10, "form");
        builder.AddAttribute(11, "class", "impersonation-notice__stop");
        builder.AddAttribute(12, "method", "post");
        // A null StopPath leaves the action attribute out, and the form then posts back to the
        // page it is on.
        builder.AddAttribute(13, "action", StopPath);
        // The token goes inside the form so that the posted stop request carries it for the
        // endpoint's antiforgery check.
        builder.OpenComponent<AntiforgeryToken>(14);
        builder.CloseComponent();
        builder.AddMarkupContent(15, "\n            ");
        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "class", "impersonation-notice__button");
        // A submit button, so stopping works through a plain form post without any interactive
        // circuit.
        builder.AddAttribute(18, "type", "submit");
        builder.AddContent(19, Text["Impersonation.Stop"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
