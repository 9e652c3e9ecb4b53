using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Shell;

/// <summary>
///     Where the visitor's colour mode is chosen - light, dark, or the matching that follows
///     the operating system.
/// </summary>
/// <remarks>
///     A menu rather than a toggle, because following the operating system is a choice of its
///     own rather than a position between the other two. Each option is a plain address (see
///     <see cref="ColourModeEndpoint" />), because the cookie that remembers the choice has to
///     be written by a response. The trigger carries both the light and the dark icon, and the
///     styling shows the one matching the mode in force.
/// </remarks>
public sealed class ColourModeSelector : ComponentBase, IDisposable
{
    /// <summary>
    ///     The choices offered, in the order the menu lists them.
    /// </summary>
    private static readonly ColourModePreference[] Offered =
    [
        ColourModePreference.Light, ColourModePreference.Dark, ColourModePreference.System
    ];

    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IChosenColourMode ChosenMode { get; set; } = null!;
    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <summary>
    ///     The colour mode the visitor has chosen.
    /// </summary>
    /// <remarks>
    ///     Taken from the choice carried with the rendered document, since interactive work
    ///     cannot read the request's cookies.
    /// </remarks>
    private ColourModePreference Preference => ChosenMode.Preference;

    protected override void OnInitialized()
    {
        // Each option carries the page's address back in its query, so a change of page
        // redraws the options.
        Navigation.LocationChanged += OnLocationChanged;
    }

    public void Dispose() => Navigation.LocationChanged -= OnLocationChanged;

    /// <summary>
    /// The options' return addresses are built from the current address, so a move to a new page
    /// redraws them with the new one.
    /// </summary>
    private void OnLocationChanged(object? sender, LocationChangedEventArgs e) => StateHasChanged();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dropdown>(0);
        builder.AddComponentParameter(1, "Id", "colour-mode-menu");
        builder.AddComponentParameter(2, "Label", (string)Text["ColourMode.Name"]);
        builder.AddAttribute(3, "TriggerContent", (RenderFragment)(trigger =>
        {
            trigger.OpenElement(4, "span");
            trigger.AddAttribute(5, "class", "colour-mode__resolved colour-mode__resolved--light");
            trigger.OpenComponent<Icon>(6);
            trigger.AddComponentParameter(7, nameof(Icon.Glyph), Glyph.LightMode);
            trigger.CloseComponent();
            trigger.CloseElement();
            trigger.AddMarkupContent(8, "\n        ");
            trigger.OpenElement(9, "span");
            trigger.AddAttribute(10, "class", "colour-mode__resolved colour-mode__resolved--dark");
            trigger.OpenComponent<Icon>(11);
            trigger.AddComponentParameter(12, nameof(Icon.Glyph), Glyph.DarkMode);
            trigger.CloseComponent();
            trigger.CloseElement();
        }));
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(options =>
        {
            options.OpenElement(14, "div");
            options.AddAttribute(15, "class", "colour-mode__options");
            options.AddAttribute(16, "role", "group");
            options.AddAttribute(17, "aria-label", (string)Text["ColourMode.Name"]);
            foreach (var offered in Offered)
            {
                // Exactly one option is marked chosen, because Read yields only defined values and
                // Offered lists each of them once.
                var chosen = offered == Preference;
                options.OpenElement(18, "a");
                // For an option not chosen this concatenates to "dropdown__item " with a trailing
                // space, which leaves the class list the same.
                options.AddAttribute(19, "class", "dropdown__item " + (chosen ? "dropdown__item--chosen" : null));
                options.AddAttribute(20, "href", AddressFor(offered));
                // A null value leaves the attribute out entirely, so only the chosen option
                // carries aria-current.
                options.AddAttribute(21, "aria-current", chosen ? "true" : null);
                options.OpenComponent<Icon>(22);
                options.AddComponentParameter(23, nameof(Icon.Glyph), GlyphFor(offered));
                options.CloseComponent();
                options.AddMarkupContent(24, "\n                    ");
                options.OpenElement(25, "span");
                options.AddAttribute(26, "class", "dropdown__item__label");
                options.AddContent(27, LabelFor(offered));
                options.CloseElement();
                options.CloseElement();
            }

            options.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Throws for any value added to the enumeration without wording, so a new mode cannot reach
    /// the menu without a label.
    /// </summary>
    private string LabelFor(ColourModePreference preference) => preference switch
    {
        ColourModePreference.Light => Text["ColourMode.Light"],
        ColourModePreference.Dark => Text["ColourMode.Dark"],
        ColourModePreference.System => Text["ColourMode.System"],
        _ => throw new InvalidOperationException($"No wording is declared for {preference}.")
    };

    private static Glyph GlyphFor(ColourModePreference preference) => preference switch
    {
        ColourModePreference.Light => Glyph.LightMode,
        ColourModePreference.Dark => Glyph.DarkMode,
        ColourModePreference.System => Glyph.SystemColourMode,
        _ => throw new InvalidOperationException($"No icon is declared for {preference}.")
    };

    /// <summary>
    ///     The plain address through which a colour mode is chosen, carrying the page's own
    ///     address back so the visitor returns where they were (see
    ///     <see cref="ColourModeEndpoint" />).
    /// </summary>
    /// <remarks>
    ///     Written relative to the site's base address, because the manager hands back the
    ///     full address and the endpoint accepts only addresses within the application.
    /// </remarks>
    private string AddressFor(ColourModePreference preference)
    {
        var addressWithinSite = "/" + Navigation.ToBaseRelativePath(Navigation.Uri);
        // The escaped return address keeps its own "?" and "&" from being read as part of the
        // endpoint's query.
        return $"/colour-mode/{ColourModeCookie.ValueFor(preference)}?returnUrl={Uri.EscapeDataString(addressWithinSite)}";
    }
}
