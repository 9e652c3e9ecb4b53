using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Shell;

/// <summary>
///     A ribbon standing across the application whenever the person signed in is one seeded
///     for development, naming that account and offering the way out of it.
/// </summary>
/// <remarks>
///     Left unsaid, a visitor signed in as a seeded account sees the application working as it
///     would for a real member, and may take what that account is shown or denied for a defect.
///     Naming the account makes plain that the session is a development fixture.
/// </remarks>
public sealed class DevelopmentIdentityBanner : ComponentBase
{
    /// <summary>
    ///     The seeded account being signed in as, named alongside the way out of it.
    /// </summary>
    /// <remarks>
    ///     Empty or blank draws no ribbon.
    /// </remarks>
    [Parameter]
    public string? SignedInAs { get; set; }

    /// <summary>
    ///     The development route out of the seeded account. Where none is given, no link is
    ///     drawn.
    /// </summary>
    [Parameter]
    public string? SwitchPath { get; set; }

    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A blank name draws nothing at all, not even an empty ribbon, so the shell can pass the
        // parameter on every page.
        if (string.IsNullOrWhiteSpace(SignedInAs))
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "development-banner development-banner--identity");
        // role="status" has assistive technology announce the ribbon politely, without moving
        // focus.
        builder.AddAttribute(2, "role", "status");
        builder.OpenComponent<Icon>(3);
        builder.AddComponentParameter(4, nameof(Icon.Glyph), Glyph.DevelopmentWarning);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\n        ");
        builder.OpenElement(6, "span");
        // The account name is passed as a format argument to the localized text, so each language
        // places it within its own wording.
        builder.AddContent(7, Text["DevelopmentIdentity.SignedInAs", SignedInAs]);
        builder.CloseElement();
        // Without a switch path the ribbon still names the account and just leaves out the way
        // out.
        if (!string.IsNullOrWhiteSpace(SwitchPath))
        {
            builder.OpenElement(8, "a");
            builder.AddAttribute(9, "class", "development-banner__switch");
            builder.AddAttribute(10, "href", SwitchPath);
            builder.AddContent(11, Text["DevelopmentIdentity.Switch"]);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
