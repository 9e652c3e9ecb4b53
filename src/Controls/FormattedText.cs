using System.Globalization;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Misadex.Application.FormattedText;
using Misadex.Web.Components;
using Misadex.Web.Components.Controls;
namespace Misadex.Web.Components.Controls;

#nullable enable
/// <summary>
/// Shows user markup only after the sanitiser has rewritten it, with link rules applied and new-tab
/// links marked.
/// </summary>
public sealed class FormattedText : ComponentBase
{
    // The markup the user's own text carries; it is sanitised here before it is shown.
    [Parameter, EditorRequired]
    public string Html { get; set; } = default!;

    // The passages of the copy that are links, and where each goes.
    [Parameter]
    public IReadOnlyList<TextLinkRule>? LinkRules { get; set; }

    [Inject] private IServiceProvider Services { get; set; } = default!;

    [Inject] private IStringLocalizer<ComponentText> Localizer { get; set; } = default!;

    /// <summary>
    /// The Html, LinkRules and culture the cached markup was built from; any change among them
    /// rebuilds it.
    /// </summary>
    private string? shownOf;
    private IReadOnlyList<TextLinkRule>? shownBy;
    private string? shownIn;
    private MarkupString shown;

    private MarkupString Shown => shown;

    protected override void OnParametersSet()
    {
        // Sanitised once, when the copy, its link rules or the running culture change, and not on
        // every render the parent makes: the new-tab notice is written in the running culture.
        string culture = CultureInfo.CurrentUICulture.Name;
        // Html is compared by reference, so an equal string in a new instance is sanitised again;
        // that costs work but never shows stale text.
        if (ReferenceEquals(shownOf, Html) && shownBy == LinkRules && shownIn == culture) return;
        shownOf = Html;
        shownBy = LinkRules;
        shownIn = culture;

        // A registered sanitiser wins; without one the shared default is used, so the component
        // works with no registration.
        FormattedTextSanitiser sanitiser = Services.GetService<FormattedTextSanitiser>()
            ?? FormattedTextSanitiser.Default;
        // Captured in a local so the Links delegate keeps the rules of this pass even if the
        // parameter changes later.
        IReadOnlyList<TextLinkRule>? linkRules = LinkRules;
        shown = new MarkupString(sanitiser.SanitiseForShowing(Html,
            new FormattedTextShowing
            {
                Links = text => TextLinks.Links(text, linkRules),
                NewTabMark = new NewTabMark(Glyph.NewTab.ClassName,
                    "formatted-text__unseen", Localizer["PlainText.OpensInNewTab"]),
                ColoursAsProperties = true
            }));
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "formatted-text");
        __builder.AddContent(2, Shown);
        __builder.CloseElement();
    }
}
