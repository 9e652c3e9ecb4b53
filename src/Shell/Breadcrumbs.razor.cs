using Misadex.Application;
using Misadex.Web.Components.Authorization;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Shell;

/// <summary>
///     The page's place among its parents, drawn from the navigation entries it is given. It
///     says nothing - occupying no space - where it would only repeat the single entry of the
///     page in view.
/// </summary>
public sealed class Breadcrumbs : ComponentBase, IDisposable
{
    [CascadingParameter] private Task<AuthenticationState>? AuthenticationState { get; set; }
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private NavigationManager Addresses { get; set; } = null!;
    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <summary>
    ///     The navigation entries the place among its parents is drawn from.
    /// </summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<NavigationEntry> Entries { get; set; } = Array.Empty<NavigationEntry>();

    /// <summary>
    ///     The entries this visitor may be sent to, settled before anything is drawn rather than
    ///     guessed until the first render, so that no entry the visitor may not reach is shown
    ///     for a moment and then taken away.
    /// </summary>
    private IReadOnlyList<NavigationEntry>? Offered { get; set; }

    private NamedPlace? Named { get; set; }

    /// <summary>
    /// No trail is drawn while the offered entries are still being settled; once they are, the
    /// trail is worked out afresh on every render from the current address.
    /// </summary>
    private NavigationTrail Trail => Offered is null
        ? NavigationTrail.None
        : NavigationTrail.At(Offered, Addresses, Named);

    protected override void OnInitialized()
    {
        // The trail follows the page in view, so it is drawn again whenever the address changes.
        Addresses.LocationChanged += AddressChanged;

        // A named place is optional; where no service provides one, the trail is drawn from the
        // address alone.
        Named = Services.GetService<NamedPlace>();
        if (Named is not null)
        {
            Named.Changed += PlaceNamed;
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Settled before the first render completes, so Trail is None until then and Says draws
        // nothing rather than an unfiltered line.
        Offered = await PageAdmission.OfferedForComponentAsync(Entries, Services, AuthenticationState, nameof(Breadcrumbs));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
        => builder.AddContent(0, Line(Trail, Text["Navigation.Breadcrumbs"]));

    /// <summary>
    /// Both handlers are removed, because the navigation manager and the named place can outlive
    /// this component and would otherwise keep it alive and redraw it after it is gone.
    /// </summary>
    public void Dispose()
    {
        Addresses.LocationChanged -= AddressChanged;

        if (Named is not null)
        {
            Named.Changed -= PlaceNamed;
        }
    }

    /// <summary>
    /// The event can arrive off the renderer's context, so the redraw is dispatched through
    /// InvokeAsync rather than called directly.
    /// </summary>
    private void AddressChanged(object? sender, LocationChangedEventArgs args) => InvokeAsync(StateHasChanged);

    private void PlaceNamed() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Shared with other callers through internal access; the guard sits here so every caller draws
    /// nothing for a line that Says rejects.
    /// </summary>
    internal static RenderFragment Line(NavigationTrail trail, string name) => builder =>
    {
        if (Says(trail))
        {
            builder.AddContent(0, Markup(trail, name));
        }
    };

    /// <summary>
    ///     A line of one entry standing exactly where the page stands is a repetition rather
    ///     than a way back, so nothing is drawn for it; nor is anything drawn where the trail
    ///     has no current place.
    /// </summary>
    internal static bool Says(NavigationTrail trail)
        => trail.Current is not null && (trail.Entries.Count != 1 || !trail.IsExact);

    /// <summary>
    /// Sequence numbers are fixed per source position and reused on every pass of the loop, which
    /// lets the renderer diff crumbs by position.
    /// </summary>
    private static RenderFragment Markup(NavigationTrail trail, string name) => builder =>
    {
        builder.OpenElement(1, "nav");
        builder.AddAttribute(2, "class", "breadcrumbs");
        builder.AddAttribute(3, "aria-label", name);

        builder.OpenElement(4, "ol");
        builder.AddAttribute(5, "class", "breadcrumbs__list");

        foreach (var entry in trail.Entries)
        {
            builder.OpenElement(6, "li");
            builder.AddAttribute(7, "class", "breadcrumbs__crumb");

            if (entry.IsGroup)
            {
                // A grouping heading: it names a place that has no page of its own, and sends
                // the visitor nowhere, so it is a span rather than a link.
                builder.OpenElement(8, "span");
                builder.AddContent(9, entry.Label);
                builder.CloseElement();
            }
            else if (trail.IsExact)
            {
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "aria-current", "page");
                builder.AddContent(12, entry.Label);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(13, "a");
                builder.AddAttribute(14, "href", entry.Href);
                builder.AddContent(15, entry.Label);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        // The first close ends the list and the second ends the nav, mirroring the two opens
        // before the loop.
        builder.CloseElement();
    };
}
