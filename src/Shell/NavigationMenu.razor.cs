using System.Linq;
using System.Text.Json;
using Misadex.Web.Components.Authorization;
using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Shell;

/// <summary>
/// The application's navigation menu: the entries this identity is offered, with the groups among
/// them opened and closed by their headings and the current place marked.
///
/// Which groups the reader left open is remembered in a cookie through the library's script, read
/// on the server where the page is rendered statically, and carried across render modes through the
/// persisted component state.
/// </summary>
public sealed class NavigationMenu : ComponentBase, IAsyncDisposable
{
    /// <summary>The library's script, which remembers and recalls which groups were open.</summary>
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    /// <summary>The script's function that writes the open groups to the cookie.</summary>
    private const string RememberNavigationGroups = "rememberNavigationGroups";

    /// <summary>The script's function that reads the open groups from the cookie.</summary>
    private const string NavigationGroupsRemembered = "navigationGroupsRemembered";

    /// <summary>The key the open groups are persisted under between renders.</summary>
    private const string PersistedNavigationGroupsKey = "misadex.navigation-groups";

    /// <summary>
    /// Imported on first use and kept for the component's lifetime, so reading and writing the
    /// cookie share one module; disposed with the component.
    /// </summary>
    private IJSObjectReference? _script;

    /// <summary>A named place the open page stands in, when there is one.</summary>
    private NamedPlace? _named;

    /// <summary>
    /// The positions, in <see cref="Entries"/>, of the groups the reader has opened or that were
    /// read as open.
    /// </summary>
    private HashSet<int> _opened = new();

    /// <summary>
    /// The group holding the current place that the reader closed there; forgotten when the
    /// address changes.
    /// </summary>
    private int? _closedWhereTheyAre;

    /// <summary>Whether <see cref="_opened"/> has already been read or set, so the first interactive render need not read it.</summary>
    private bool _openedIsKnown;

    /// <summary>The registration that persists the open groups for the next render.</summary>
    private PersistingComponentStateSubscription? _persisting;

    /// <summary>The identity the menu is offered for.</summary>
    [CascadingParameter]
    private Task<AuthenticationState>? AuthenticationState { get; set; }

    /// <summary>The container the page ran in.</summary>
    [Inject]
    private IServiceProvider Services { get; set; } = default!;

    /// <summary>The navigation manager — the current place, and where a menu item sends the browser.</summary>
    [Inject]
    private NavigationManager Addresses { get; set; } = default!;

    /// <summary>The host's JavaScript runtime, through which the script's own reading is invoked.</summary>
    [Inject]
    private IJSRuntime JavaScript { get; set; } = default!;

    /// <summary>
    /// The navigation the application declared, which this menu offers in their order.
    /// </summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<NavigationEntry> Entries { get; set; } = [];

    /// <summary>
    /// Raised when an entry is followed, where the consumer's menu should be dismissed.
    /// </summary>
    [Parameter]
    public EventCallback OnNavigate { get; set; }

    /// <summary>What this identity is offered of <see cref="Entries"/>; <see langword="null"/> until that is answered.</summary>
    private IReadOnlyList<NavigationEntry>? Offered { get; set; }

    /// <summary>Where the open page stands in <see cref="Offered"/>.</summary>
    private NavigationTrail Trail => Offered is not null ? NavigationTrail.At(Offered, Addresses, _named) : NavigationTrail.None;

    /// <summary>
    /// Whether this render is static: not interactive, and with no render mode assigned. A group
    /// then has no button to toggle it; its heading is shown as text and its entries are shown open.
    /// </summary>
    private bool RendersStatically => !RendererInfo.IsInteractive && AssignedRenderMode is null;

    /// <summary>
    /// Subscribes to address changes and to a named place before any render, and reads the
    /// remembered groups here so that a static render already shows them open.
    /// </summary>
    protected override void OnInitialized()
    {
        Addresses.LocationChanged += AddressChanged;

        // The service is optional: without it the trail follows the address alone.
        _named = Services.GetService<NamedPlace>();

        if (_named is not null)
        {
            _named.Changed += PlaceNamed;
        }

        ReadTheRememberedGroups();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Answered again on each parameter change, so a new Entries list or identity is
        // re-filtered; until the first answer the menu renders nothing.
        Offered = await PageAdmission.OfferedForComponentAsync(Entries, Services, AuthenticationState, nameof(NavigationMenu));
    }

    /// <summary>
    /// Opens, on the first interactive render, the groups the reader left open, read from the cookie
    /// through the library's script — unless they are known already.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Reads the cookie only once, only interactively, and only where neither persisted state,
        // the request's cookie nor a toggle has already settled the open groups.
        if (!firstRender || _openedIsKnown || !RendererInfo.IsInteractive)
        {
            return;
        }

        // Set before the await, so a second call during the reading cannot start another one.
        _openedIsKnown = true;

        try
        {
            var remembered = NavigationGroupsCookie.Parse(await (await ScriptAsync()).InvokeAsync<string?>(NavigationGroupsRemembered));

            if (remembered.Count > 0)
            {
                // Merged rather than replaced, so a group the reader opened while the reading was
                // pending stays open.
                _opened.UnionWith(remembered);
                StateHasChanged();
            }
        }
        catch (JSDisconnectedException)
        {
            // The host shut the circuit down between this render and the reading.
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered until the offering is answered, so an entry the identity may not
        // reach is never shown, even briefly.
        if (Offered is null)
        {
            return;
        }

        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "nav-menu");

        var trail = Trail;

        foreach (var entry in Offered)
        {
            if (!entry.IsGroup)
            {
                // Sequence 40 is shared by every top-level entry; the key set inside Place tells
                // them apart on re-render.
                builder.AddContent(40, Place(entry, trail));
                continue;
            }

            var holds = trail.Holds(entry);
            // The position comes from Entries, not Offered, so it stays the same whatever this
            // identity is offered; the cookie and ids depend on that.
            var position = PositionOf(entry);
            var open = IsOpen(position, holds);
            // Ids built from the position: a group at position 2 gets "nav-group-2" and
            // "nav-group-2-heading", which tie the button's aria-controls and the list's
            // aria-labelledby to them.
            var groupId = $"nav-group-{position}";
            var headingId = $"nav-group-{position}-heading";

            builder.OpenElement(2, "li");
            builder.AddAttribute(3, "class", $"nav-menu__group {(holds ? "nav-menu__group--current" : null)} {(open ? "nav-menu__group--open" : null)}");
            // Keyed by the entry, so a group keeps its own elements when the offering changes and
            // groups before it appear or disappear.
            builder.SetKey(entry);

            if (RendersStatically)
            {
                builder.OpenElement(4, "span");
                builder.AddAttribute(5, "class", "nav-menu__heading");
                builder.OpenComponent<Icon>(6);
                builder.AddComponentParameter(7, "Glyph", entry.Glyph);
                builder.CloseComponent();
                builder.AddMarkupContent(8, "\n                        ");
                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "nav-menu__text");
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "id", headingId);
                builder.AddAttribute(13, "class", "nav-menu__label");
                builder.AddContent(14, entry.Label);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(15, "button");
                builder.AddAttribute(16, "type", "button");
                builder.AddAttribute(17, "class", "nav-menu__heading");
                builder.AddAttribute(18, "aria-expanded", open ? "true" : "false");
                builder.AddAttribute(19, "aria-controls", groupId);
                // Position and holds are captured at render time; the next render captures them
                // afresh after an address change.
                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleAsync(position, holds)));
                builder.OpenComponent<Icon>(21);
                builder.AddComponentParameter(22, "Glyph", entry.Glyph);
                builder.CloseComponent();
                builder.AddMarkupContent(23, "\n                        ");
                builder.OpenElement(24, "span");
                builder.AddAttribute(25, "class", "nav-menu__text");
                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "id", headingId);
                builder.AddAttribute(28, "class", "nav-menu__label");
                builder.AddContent(29, entry.Label);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(30, "\n                        ");
                builder.OpenElement(31, "span");
                builder.AddAttribute(32, "class", "nav-menu__chevron");
                builder.OpenComponent<Icon>(33);
                builder.AddComponentParameter(34, "Glyph", Glyph.Disclosure);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(35, "ul");
            builder.AddAttribute(36, "id", groupId);
            // A closed group's list is still rendered and only classed closed, so aria-controls
            // always names an element that exists.
            builder.AddAttribute(37, "class", "nav-menu nav-menu--group " + (open ? null : "nav-menu--closed"));
            builder.AddAttribute(38, "aria-labelledby", headingId);

            foreach (var member in entry.Entries)
            {
                builder.AddContent(39, Place(member, trail));
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>One entry of the menu, marked current where the trail ends at it.</summary>
    private RenderFragment Place(NavigationEntry place, NavigationTrail trail) => builder =>
    {
        // An entry without Href gets null rather than false, leaving IsCurrent unstated for it.
        bool? isCurrent = place.Href is null ? null : ReferenceEquals(trail.Current, place);
        RenderFragment label = content => content.AddContent(49, place.Label);

        builder.OpenComponent<NavigationItem>(41);
        builder.AddComponentParameter(42, "Glyph", place.Glyph);
        builder.AddComponentParameter(43, "Href", place.Href);
        builder.AddComponentParameter(44, "Badge", place.Badge);
        // Wraps the consumer's callback for each entry, so following any entry raises OnNavigate.
        builder.AddComponentParameter(45, "OnNavigate", EventCallback.Factory.Create(this, OnNavigate));
        builder.AddComponentParameter(46, "IsCurrent", isCurrent);
        builder.AddComponentParameter(47, "IsExactlyCurrent", trail.IsExact);
        builder.AddAttribute(48, "ChildContent", label);
        builder.SetKey(place);
        builder.CloseComponent();
    };

    /// <summary>
    /// The position in the declared navigation of the group carrying <paramref name="group"/>'s label,
    /// or -1 where there is none.
    /// </summary>
    private int PositionOf(NavigationEntry group)
    {
        // Groups are matched by label: two groups with one label share the first one's position
        // and so open and close together.
        for (var position = 0; position < Entries.Count; position++)
        {
            if (Entries[position].IsGroup && Entries[position].Label == group.Label)
            {
                return position;
            }
        }

        return -1;
    }

    /// <summary>
    /// Whether the group at <paramref name="position"/> is open: always when rendered statically or
    /// opened by the reader, and otherwise when it holds the current place and was not closed there.
    /// </summary>
    private bool IsOpen(int position, bool holdsTheCurrentPlace)
    {
        // A statically rendered group has no button, so it is always open; otherwise a group the
        // reader has not opened follows the current place unless it was closed there.
        if (!RendersStatically && !_opened.Contains(position))
        {
            return holdsTheCurrentPlace && _closedWhereTheyAre != position;
        }

        return true;
    }

    /// <summary>
    /// Toggles the group and remembers the open groups in the cookie through the library's script.
    /// </summary>
    private async Task ToggleAsync(int position, bool holdsTheCurrentPlace)
    {
        if (IsOpen(position, holdsTheCurrentPlace))
        {
            _opened.Remove(position);
            // Closing the group that holds the current place is remembered, so it is not forced
            // open again until the address changes.
            _closedWhereTheyAre = holdsTheCurrentPlace ? position : _closedWhereTheyAre;
        }
        else
        {
            _opened.Add(position);
            // Reopening that group clears the record of its closing.
            _closedWhereTheyAre = _closedWhereTheyAre == position ? null : _closedWhereTheyAre;
        }

        // A toggle settles the open groups, so a cookie read still to come on the first
        // interactive render does not overwrite it.
        _openedIsKnown = true;

        // Without interactivity there is no script to remember it with.
        if (!RendererInfo.IsInteractive)
        {
            return;
        }

        try
        {
            // The whole set is written each time, not just the change.
            await (await ScriptAsync()).InvokeVoidAsync(RememberNavigationGroups, NavigationGroupsCookie.Write(_opened));
        }
        catch (JSDisconnectedException)
        {
            // The circuit went away; the group stays as toggled.
        }
    }

    /// <summary>
    /// Reads the open groups from the state an earlier render persisted or, when rendering on the
    /// server without interactivity, from the request's cookie; and registers to persist them for
    /// the next render.
    /// </summary>
    private void ReadTheRememberedGroups()
    {
        var persisted = Services.GetService<PersistentComponentState>();

        // Persisted state from the prerender takes precedence over the cookie, so the interactive
        // render starts as the static one ended.
        if (persisted is not null && persisted.TryTakeFromJson<int[]>(PersistedNavigationGroupsKey, out var groups) && groups is not null)
        {
            _opened = [.. groups];
            _openedIsKnown = true;
        }
        else if (!RendererInfo.IsInteractive)
        {
            // The accessor is optional; without it, or with no request, the groups stay empty
            // until the script reads them.
            var http = Services.GetService<IHttpContextAccessor>()?.HttpContext;

            if (http is not null)
            {
                _opened = [.. NavigationGroupsCookie.Read(http)];
                _openedIsKnown = true;
            }
        }

        // Persists the set sorted, so, for example, {5, 1, 3} is written as [1, 3, 5] whichever
        // order the groups were opened in.
        _persisting = persisted?.RegisterOnPersisting(() =>
        {
            persisted.PersistAsJson(PersistedNavigationGroupsKey, _opened.Order().ToArray());

            return Task.CompletedTask;
        });
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribes from the long-lived navigation manager and named place, so a disposed menu
        // is not called back to render.
        Addresses.LocationChanged -= AddressChanged;

        if (_named is not null)
        {
            _named.Changed -= PlaceNamed;
        }

        _persisting?.Dispose();

        if (_script is not null)
        {
            try
            {
                await _script.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // The host shut the circuit down first: there is nothing left holding the module.
            }
        }
    }

    /// <summary>
    /// Forgets a group closed at the previous place and re-renders for the new address.
    /// </summary>
    private void AddressChanged(object? sender, LocationChangedEventArgs args)
    {
        // A group closed at the previous place must not stay closed at the new one.
        _closedWhereTheyAre = null;

        // The event may arrive off the renderer's context, so the render is marshalled through
        // InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>Re-renders when the open page names its place.</summary>
    private void PlaceNamed() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Concurrent first calls may each import the module; the last assignment wins.
    /// </summary>
    private async Task<IJSObjectReference> ScriptAsync() => _script ??= await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
}

/// <summary>
/// The places of the navigation the address is at — the group holding the place, then the place —
/// and whether the deepest of them is at that <i>exact</i> address.
/// </summary>
public sealed class NavigationTrail
{
    private NavigationTrail(IReadOnlyList<NavigationEntry> entries, bool isExact)
    {
        Entries = entries;
        IsExact = isExact;
    }

    /// <summary>The places the address is at, outermost first.</summary>
    public IReadOnlyList<NavigationEntry> Entries { get; }

    /// <summary>Whether the deepest of them is the very address.</summary>
    public bool IsExact { get; }

    /// <summary>The deepest place the address is at, or <see langword="null"/> where it is none.</summary>
    public NavigationEntry? Current => Entries.Count > 0 ? Entries[^1] : null;

    /// <summary>Whether <paramref name="entry"/> is one of the places the address is at.</summary>
    public bool Holds(NavigationEntry entry) => Entries.Contains(entry);

    /// <summary>The trail where the address is at no place.</summary>
    public static NavigationTrail None { get; } = new([], isExact: false);

    /// <summary>
    /// The trail down to the address <paramref name="address"/> is at, relative to the base: the
    /// entry with the longest path the address is at or below, with the group holding it.
    /// </summary>
    public static NavigationTrail To(IReadOnlyList<NavigationEntry> entries, string address)
    {
        ArgumentNullException.ThrowIfNull(entries);
        ArgumentNullException.ThrowIfNull(address);

        var path = PathOf(address);

        NavigationEntry? parent = null;
        NavigationEntry? current = null;
        var depth = -1;
        var isExact = false;

        foreach (var group in entries)
        {
            // A lone entry is treated as a group of one so both kinds share one search.
            foreach (var entry in group.IsGroup ? group.Entries : [group])
            {
                if (entry.Href is null)
                {
                    continue;
                }

                var own = PathOf(entry.Href);

                // Only a strictly longer matching path replaces the best so far; on equal length
                // the first declared entry wins.
                if (own.Length <= depth || !Leads(own, path))
                {
                    continue;
                }

                parent = group.IsGroup ? group : null;
                current = entry;
                depth = own.Length;
                // Exact when the whole path matched: Href "orders" at "orders/7" leads to it but
                // is not exact.
                isExact = own.Length == path.Length;
            }
        }

        if (current is null)
        {
            return None;
        }

        return new(parent is { } holding ? [holding, current] : [current], isExact);
    }

    /// <summary>The address <paramref name="navigation"/> is at, relative to the base.</summary>
    internal static string AddressIn(NavigationManager navigation) => navigation.ToBaseRelativePath(navigation.Uri);

    /// <summary>
    /// The trail down to where <paramref name="navigation"/> is at. Where the open page names a place,
    /// the trail leads to that place instead, and is exact only where its entry's path is the address's.
    /// </summary>
    internal static NavigationTrail At(IReadOnlyList<NavigationEntry> entries, NavigationManager navigation, NamedPlace? named)
    {
        var address = AddressIn(navigation);
        var place = named?.AddressFor(address);

        if (place is null)
        {
            return To(entries, address);
        }

        var trail = To(entries, place);
        var current = trail.Current?.Href;

        // A named place is exact only where the address itself is its entry's path, compared
        // without case, query or fragment.
        if (current is null || !PathOf(current).Equals(PathOf(address), StringComparison.OrdinalIgnoreCase))
        {
            return new(trail.Entries, isExact: false);
        }

        return trail;
    }

    /// <summary>
    /// Whether the address <paramref name="path"/> is <paramref name="own"/> or below it; the empty
    /// path leads only to the empty address.
    /// </summary>
    private static bool Leads(string own, string path) => own.Length == 0
        ? path.Length == 0
        : path.Equals(own, StringComparison.OrdinalIgnoreCase) || (path.StartsWith(own, StringComparison.OrdinalIgnoreCase) && path[own.Length] == '/');

    /// <summary>An address to its path, without the query or fragment it may carry.</summary>
    internal static string PathOf(string address)
    {
        var marker = address.IndexOfAny(['?', '#']);
        var path = marker < 0 ? address : address[..marker];

        // Slashes are trimmed, so "/orders/" and "orders" compare alike and the root becomes the
        // empty path.
        return path.Trim('/');
    }
}
