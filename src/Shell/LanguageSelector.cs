using System.Globalization;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Shell;

/// <summary>
/// The shells' language control: every language the site offers visitors, the one in use marked,
/// each other linked to the same page in that language.
/// Hidden when there is only one language, in which case there is nothing to pick.
/// </summary>
public sealed class LanguageSelector : ComponentBase, IDisposable
{
    /// <summary>
    /// Used both to read the current address for the return link and to hear when it changes, so
    /// the links keep pointing at the page being shown.
    /// </summary>
    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private SupportedLanguages Languages { get; set; } = null!;

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    protected override void OnInitialized()
    {
        // Without this, links built on the first render would keep sending the visitor back to
        // that first page after navigating; Dispose takes the handler off again.
        Navigation.LocationChanged += OnLocationChanged;
    }

    public void Dispose() => Navigation.LocationChanged -= OnLocationChanged;

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e) => StateHasChanged();

    /// <summary>Cultures are compared without regard to case.</summary>
    private static bool IsCurrent(InterfaceLanguage language) =>
        string.Equals(CultureInfo.CurrentUICulture.Name, language.Culture, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The same page, in that language: the language address, given the page to return to.
    /// </summary>
    private string AddressFor(InterfaceLanguage language)
    {
        // ToBaseRelativePath drops the base and leaves no leading slash, so one is added; the
        // query and fragment stay, so the visitor returns to the exact page.
        string here = "/" + Navigation.ToBaseRelativePath(Navigation.Uri);
        // The return address is escaped as one query value, so its own '?' and '&' cannot split
        // the outer query.
        return "/language/" + language.Culture + "?returnUrl=" + Uri.EscapeDataString(here);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With fewer than two languages nothing is rendered at all, not even the empty nav.
        if (Languages.All.Count < 2)
        {
            return;
        }

        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "language-selector");
        builder.AddAttribute(2, "aria-label", Text["Shell.Language"].Value);

        foreach (InterfaceLanguage language in Languages.All)
        {
            // The current language is shown as plain text with aria-current rather than as a link,
            // since choosing it would change nothing.
            if (IsCurrent(language))
            {
                builder.OpenElement(3, "span");
                builder.AddAttribute(4, "class", "language-selector__language language-selector__language--current");
                builder.AddAttribute(5, "aria-current", "true");
                builder.AddContent(6, language.NativeName);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(7, "a");
                builder.AddAttribute(8, "class", "language-selector__language");
                builder.AddAttribute(9, "href", AddressFor(language));
                builder.AddContent(10, language.NativeName);
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }
}
