/*
 * Renders the application's page frame. It draws a header with menu and fold toggles, an optional
 * popover action drawer, a navigation column, and main content inside a logging error boundary.
 * After these come an optional footer, then hosts for dialogues, messages and shortcuts when their
 * services are registered. The folded state of the navigation is read from persisted component
 * state, then from a cookie while rendering statically, and otherwise asked of the browser after
 * the first interactive render. All browser work goes through one lazily imported script module,
 * and disconnect errors from it are swallowed. An address change closes popovers and recovers the
 * error boundary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Misadex.Web.Components.Dialogues;
using Misadex.Web.Components.Failures;
using Misadex.Web.Components.Fields;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Messages;
using Misadex.Web.Components.Shortcuts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Shell;

public sealed class ApplicationShell : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Imported at most once by ScriptAsync and cached in _script; the constant names below are the
    /// functions invoked on that module.
    /// </summary>
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";
    private const string WatchActionDrawer = "watchActionDrawer";
    private const string HideActionDrawer = "hideActionDrawer";
    private const string ClosePopoversOnPageChange = "closePopoversOnPageChange";
    private const string RememberNavigationFold = "rememberNavigationFold";
    private const string NavigationFoldRemembered = "navigationFoldRemembered";
    private const string WatchTooltips = "watchTooltips";
    private const string WatchCuts = "watchCuts";
    /// <summary>
    /// Used as the drawer's id and class and as the popovertarget of both buttons that open it, so
    /// these must stay equal.
    /// </summary>
    private const string DrawerId = "action-drawer";
    /// <summary>
    /// Key under which the fold is written by the persisting callback and taken back in
    /// ReadTheRememberedFold when rendering moves from prerender to interactive.
    /// </summary>
    private const string FoldStateKey = "misadex.navigation";

    /// <summary>
    /// One instance is cascaded as a fixed value both to the dialogue host and to the page content,
    /// so both share it.
    /// </summary>
    private readonly PendingValues pendingValues = new();
    /// <summary>
    /// Cache behind HandedDown; do not read it directly.
    /// </summary>
    private ApplicationNavigation? handedDown;
    /// <summary>
    /// Set once the fold has come from persisted state, the cookie, a user toggle or the browser;
    /// while false, the first interactive render asks the browser.
    /// </summary>
    private bool _foldIsKnown;
    private PersistingComponentStateSubscription? _foldPersisting;
    private IJSObjectReference? _script;
    private DotNetObjectReference<ApplicationShell>? _self;
    /// <summary>
    /// Id of the drawer element last passed to watchActionDrawer, or null when no drawer is
    /// rendered; HideActionDrawerAsync does nothing while it is null.
    /// </summary>
    private string? _watchedDrawerId;
    /// <summary>
    /// Last address seen in OnParametersSet, so the error boundary is recovered only when the
    /// address changes.
    /// </summary>
    private string? _renderedAddress;

    [Parameter]
    [EditorRequired]
    public string ApplicationName { get; set; } = string.Empty;

    [Parameter]
    [EditorRequired]
    public RenderFragment<EventCallback> Navigation { get; set; } = _ => _ => { };

    [Parameter]
    public RenderFragment? Brand { get; set; }

    [Parameter]
    public RenderFragment? ApplicationControls { get; set; }

    [Parameter]
    public RenderFragment? Person { get; set; }

    [Parameter]
    public string? PersonHref { get; set; }

    [Parameter]
    public RenderFragment? Ticker { get; set; }

    [Parameter]
    public RenderFragment? HeaderLinks { get; set; }

    [Parameter]
    public RenderFragment? HeaderActions { get; set; }

    [Parameter]
    public RenderFragment? Search { get; set; }

    [Parameter]
    public RenderFragment? Notifications { get; set; }

    [Parameter]
    public RenderFragment? Footer { get; set; }

    /// <summary>
    /// Only Fixed and Scrolling have a class; any other value makes rendering throw through
    /// ModeClassName.
    /// </summary>
    [Parameter]
    public LayoutMode LayoutMode { get; set; }

    [Parameter]
    public RenderFragment? Banner { get; set; }

    /// <summary>
    /// Must be the same list the NavigationMenu is built from; it is required when MenuSearch is
    /// true.
    /// </summary>
    [Parameter]
    public IReadOnlyList<NavigationEntry>? NavigationEntries { get; set; }

    [Parameter]
    public bool MenuSearch { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Inject]
    private IJSRuntime JavaScript { get; set; } = default!;

    [Inject]
    private NavigationManager Addresses { get; set; } = default!;

    [Inject]
    private IServiceProvider Services { get; set; } = default!;

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = default!;

    /// <summary>
    /// Opened by the header toggle; closed by the backdrop, a followed menu link, the person link,
    /// or the action drawer opening.
    /// </summary>
    private bool NavigationIsOpen { get; set; }

    private bool NavigationIsFolded { get; set; }

    /// <summary>
    /// Captured each time the drawer renders; its Id tells OnAfterRenderAsync whether this element
    /// is already watched.
    /// </summary>
    private ElementReference Drawer { get; set; }

    /// <summary>
    /// Captured in BuildMain so OnParametersSet can recover the boundary after an address change.
    /// </summary>
    private LoggedErrorBoundary? ErrorBoundary { get; set; }

    private bool OffersColourMode { get; set; }

    private bool OffersDialogues { get; set; }

    private bool OffersMessages { get; set; }

    private bool OffersShortcuts { get; set; }

    /// <summary>
    /// Rebuilds only when the NavigationEntries reference changes, so a new list with the same
    /// items builds a new object, while items changed inside the same list keep the cached one. A
    /// null list clears the cache.
    /// </summary>
    private ApplicationNavigation? HandedDown
    {
        get
        {
            if (NavigationEntries == null)
            {
                handedDown = null;
                return null;
            }

            if (handedDown == null || !ReferenceEquals(handedDown.Entries, NavigationEntries))
            {
                handedDown = new ApplicationNavigation(NavigationEntries);
            }

            return handedDown;
        }
    }

    private string ModeClassName => LayoutMode switch
    {
        LayoutMode.Fixed => "app-shell--fixed",
        LayoutMode.Scrolling => "app-shell--scrolling",
        _ => throw new InvalidOperationException($"No class is declared for {LayoutMode}."),
    };

    /// <summary>
    /// Built anew on each read; it is bound to this component, so invoking it re-renders the shell.
    /// </summary>
    private EventCallback NavigationFollowed => EventCallback.Factory.Create(this, CloseNavigation);

    /// <summary>
    /// Takes the first letter or digit of the name, upper-cased with invariant rules: "  42 ops"
    /// gives "4" and "my app" gives "M". A name with neither gives the default char, which yields
    /// an empty string.
    /// </summary>
    private string Monogram
    {
        get
        {
            var first = ApplicationName.FirstOrDefault(char.IsLetterOrDigit);
            return first == default ? string.Empty : char.ToUpperInvariant(first).ToString();
        }
    }

    /// <summary>
    /// Without a Brand fragment, the plain application name is shown.
    /// </summary>
    private RenderFragment BrandContent => Brand ?? (builder => builder.AddContent(0, ApplicationName));

    /// <summary>
    /// Called by the script watcher registered with _self when the drawer opens. It closes the
    /// navigation so only the drawer stays open, and re-renders only if the navigation was open.
    /// </summary>
    [JSInvokable]
    public void ActionDrawerOpened()
    {
        if (!NavigationIsOpen)
        {
            return;
        }

        NavigationIsOpen = false;
        StateHasChanged();
    }

    /// <summary>
    /// Unsubscribes from address changes first. The module's disposal can fail once the circuit is
    /// gone, so that exception is ignored.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        Addresses.LocationChanged -= PageChanged;
        _foldPersisting?.Dispose();
        _self?.Dispose();

        if (_script == null)
        {
            return;
        }

        try
        {
            await _script.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }
    }

    /// <summary>
    /// Services are probed once, so the hosts and colour selector depend on registration at first
    /// render. The handler added here is removed in DisposeAsync.
    /// </summary>
    protected override void OnInitialized()
    {
        OffersColourMode = Services.GetService<IChosenColourMode>() != null;
        OffersDialogues = Services.GetService<DialogueService>() != null;
        OffersMessages = Services.GetService<ToastService>() != null;
        OffersShortcuts = Services.GetService<KeyboardShortcuts>() != null;
        Addresses.LocationChanged += PageChanged;
        ReadTheRememberedFold();
    }

    /// <summary>
    /// The first call always differs from the null _renderedAddress; Recover is then skipped
    /// because the boundary has not been captured yet.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (MenuSearch && NavigationEntries == null)
        {
            throw new InvalidOperationException("ApplicationShell was given MenuSearch and no NavigationEntries: the menu's search finds the places in the entries, so give the shell the same entries its NavigationMenu is built from.");
        }

        if (Addresses.Uri == _renderedAddress)
        {
            return;
        }

        _renderedAddress = Addresses.Uri;
        ErrorBoundary?.Recover();
    }

    /// <summary>
    /// Does nothing while rendering statically. On the first interactive render it asks for the
    /// fold if still unknown and starts the tooltip and cut watchers. On every render it registers
    /// the drawer watcher when a new drawer element appears.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!RendererInfo.IsInteractive)
        {
            return;
        }

        if (firstRender && !_foldIsKnown)
        {
            await AskTheBrowserForTheFoldAsync();
        }

        if (firstRender)
        {
            var script = await ScriptAsync();
            await script.InvokeVoidAsync(WatchTooltips);
            await script.InvokeVoidAsync(WatchCuts);
        }

        // Forgetting the id means the drawer is watched again if it is rendered later.
        if (ApplicationControls == null)
        {
            _watchedDrawerId = null;
            return;
        }

        // Skips when the captured element is the one already passed to the script, so the watcher
        // is registered once per drawer element.
        if (Drawer.Id == _watchedDrawerId)
        {
            return;
        }

        _watchedDrawerId = Drawer.Id;
        // One reference serves every call and is disposed in DisposeAsync.
        _self ??= DotNetObjectReference.Create(this);
        await (await ScriptAsync()).InvokeVoidAsync(WatchActionDrawer, Drawer, _self);
    }

    /// <summary>
    /// Persisted state wins over the cookie, and the cookie is read only during a non-interactive
    /// render with an HttpContext. If neither applies, _foldIsKnown stays false. The persisting
    /// callback is registered either way, so the current fold is written whenever state is
    /// persisted.
    /// </summary>
    private void ReadTheRememberedFold()
    {
        var state = Services.GetService<PersistentComponentState>();

        if (state != null && state.TryTakeFromJson<bool>(FoldStateKey, out var folded))
        {
            NavigationIsFolded = folded;
            _foldIsKnown = true;
        }
        else if (!RendererInfo.IsInteractive)
        {
            var context = Services.GetService<IHttpContextAccessor>()?.HttpContext;
            if (context != null)
            {
                NavigationIsFolded = NavigationFoldCookie.Read(context);
                _foldIsKnown = true;
            }
        }

        _foldPersisting = state?.RegisterOnPersisting(() =>
        {
            state.PersistAsJson(FoldStateKey, NavigationIsFolded);
            return Task.CompletedTask;
        });
    }

    /// <summary>
    /// Marks the fold known before the call, so a failed call is not retried. It can only fold: a
    /// remembered false leaves the current value.
    /// </summary>
    private async Task AskTheBrowserForTheFoldAsync()
    {
        _foldIsKnown = true;

        try
        {
            var remembered = await (await ScriptAsync()).InvokeAsync<bool>(NavigationFoldRemembered);
            if (remembered && !NavigationIsFolded)
            {
                NavigationIsFolded = true;
                StateHasChanged();
            }
        }
        catch (JSDisconnectedException)
        {
        }
    }

    /// <summary>
    /// Opening the navigation hides the drawer; closing it leaves the drawer alone.
    /// </summary>
    private async Task ToggleNavigationAsync()
    {
        NavigationIsOpen = !NavigationIsOpen;

        if (NavigationIsOpen)
        {
            await HideActionDrawerAsync();
        }
    }

    private void CloseNavigation()
    {
        NavigationIsOpen = false;
    }

    /// <summary>
    /// A user toggle fixes the fold even when not interactive, but the value is passed to the
    /// script only in an interactive render.
    /// </summary>
    private async Task ToggleFoldAsync()
    {
        NavigationIsFolded = !NavigationIsFolded;
        _foldIsKnown = true;

        if (!RendererInfo.IsInteractive)
        {
            return;
        }

        try
        {
            await (await ScriptAsync()).InvokeVoidAsync(RememberNavigationFold, NavigationIsFolded);
        }
        catch (JSDisconnectedException)
        {
        }
    }

    /// <summary>
    /// The event can arrive outside the renderer's context, so the work is marshalled with
    /// InvokeAsync and its task discarded.
    /// </summary>
    private void PageChanged(object? sender, LocationChangedEventArgs args)
    {
        _ = InvokeAsync(ClosePopoversAsync);
    }

    private async Task ClosePopoversAsync()
    {
        if (!RendererInfo.IsInteractive)
        {
            return;
        }

        try
        {
            await (await ScriptAsync()).InvokeVoidAsync(ClosePopoversOnPageChange);
        }
        catch (JSDisconnectedException)
        {
        }
    }

    /// <summary>
    /// Skips when no drawer is watched, because Drawer may then not refer to a rendered element.
    /// </summary>
    private async Task HideActionDrawerAsync()
    {
        if (!RendererInfo.IsInteractive || _watchedDrawerId == null)
        {
            return;
        }

        try
        {
            await (await ScriptAsync()).InvokeVoidAsync(HideActionDrawer, Drawer);
        }
        catch (JSDisconnectedException)
        {
        }
    }

    /// <summary>
    /// The first call imports the module and later calls reuse the cached reference.
    /// </summary>
    private async Task<IJSObjectReference> ScriptAsync()
    {
        return _script ??= await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
    }

    /// <summary>
    /// Sequence numbers are fixed per region (header 10–55, drawer 60–78, backdrop 80–82,
    /// navigation 90–126, main 130–134, footer and hosts 140–151), so the conditional blocks keep
    /// stable numbers when they appear or vanish.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"app-shell {ModeClassName} {(NavigationIsOpen ? "app-shell--navigation-open" : null)} {(NavigationIsFolded ? "app-shell--navigation-folded" : null)}");
        builder.AddContent(2, Banner);

        BuildHeader(builder);

        if (ApplicationControls != null)
        {
            BuildActionDrawer(builder);
        }

        // Clicking the backdrop closes the open navigation.
        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "app-backdrop");
        builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseNavigation));
        builder.CloseElement();

        BuildNavigation(builder);
        BuildMain(builder);

        if (Footer != null)
        {
            builder.OpenElement(140, "footer");
            builder.AddAttribute(141, "class", "app-footer");
            builder.AddContent(142, Footer);
            builder.CloseElement();
        }

        builder.OpenComponent<PageFocus>(143);
        builder.CloseComponent();

        if (OffersDialogues)
        {
            // Takes sequences 144 to 147; the dialogue host shares pendingValues with the page
            // content.
            AddCascadingValue(builder, 144, pendingValues, true, inner =>
            {
                inner.OpenComponent<DialogueHost>(0);
                inner.CloseComponent();
            });
        }

        if (OffersMessages)
        {
            builder.OpenComponent<MessageHost>(150);
            builder.CloseComponent();
        }

        if (OffersShortcuts)
        {
            builder.OpenComponent<KeyboardShortcutHost>(151);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The first button opens and closes the navigation, and its aria-expanded follows
    /// NavigationIsOpen. The second folds it, so its aria-expanded is true while unfolded.
    /// </summary>
    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "header");
        builder.AddAttribute(11, "class", $"app-header {(Ticker == null ? null : "app-header--with-ticker")}");

        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "class", "icon-control app-header__toggle");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleNavigationAsync));
        builder.AddAttribute(16, "aria-label", Text["Shell.Menu"].Value);
        builder.AddAttribute(17, "aria-expanded", NavigationIsOpen ? "true" : "false");
        builder.AddAttribute(18, "aria-controls", "app-navigation");
        AddIcon(builder, 19, Glyph.Menu);
        builder.CloseElement();

        builder.OpenElement(21, "button");
        builder.AddAttribute(22, "class", "icon-control app-header__fold");
        builder.AddAttribute(23, "type", "button");
        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFoldAsync));
        builder.AddAttribute(25, "aria-label", Text["Shell.Menu"].Value);
        builder.AddAttribute(26, "aria-expanded", NavigationIsFolded ? "false" : "true");
        builder.AddAttribute(27, "aria-controls", "app-navigation");
        AddIcon(builder, 28, Glyph.Menu);
        builder.CloseElement();

        builder.OpenElement(30, "a");
        builder.AddAttribute(31, "class", "app-header__brand");
        builder.AddAttribute(32, "href");
        // A label is added only for a custom Brand, since the default content is already the name
        // text.
        builder.AddAttribute(33, "aria-label", Brand == null ? null : ApplicationName);
        builder.AddContent(34, BrandContent);
        builder.CloseElement();

        if (Ticker != null)
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "app-header__ticker");
            builder.AddContent(37, Ticker);
            builder.CloseElement();
        }

        if (HeaderLinks != null)
        {
            builder.OpenElement(38, "div");
            // The collapsing modifier is set when the drawer exists, because the drawer renders
            // the same links again.
            builder.AddAttribute(39, "class", $"app-header__links {(ApplicationControls == null ? null : "app-header__links--collapsing")}");
            builder.AddContent(40, HeaderLinks);
            builder.CloseElement();
        }

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "app-header__controls");

        if (HeaderActions != null)
        {
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "app-header__actions");
            builder.AddContent(45, HeaderActions);
            builder.CloseElement();
        }

        builder.AddContent(46, Search);
        builder.AddContent(47, Notifications);

        if (OffersColourMode)
        {
            builder.OpenComponent<ColourModeSelector>(48);
            builder.CloseComponent();
        }

        builder.OpenComponent<LanguageSelector>(49);
        builder.CloseComponent();

        // Opens the drawer through the native popovertarget with no .NET handler; the opening
        // reaches the shell through ActionDrawerOpened.
        if (ApplicationControls != null)
        {
            builder.OpenElement(50, "button");
            builder.AddAttribute(51, "class", "icon-control action-drawer__toggle");
            builder.AddAttribute(52, "type", "button");
            builder.AddAttribute(53, "popovertarget", DrawerId);
            builder.AddAttribute(54, "aria-label", Text["Shell.ActionDrawer"].Value);
            AddIcon(builder, 55, Glyph.ActionDrawer);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// popover="auto" gives the drawer native popover behaviour. It holds the page's section
    /// outlet, the header links cascaded with ActionDrawerPlacement so they can tell they sit in
    /// the drawer, and the application controls.
    /// </summary>
    private void BuildActionDrawer(RenderTreeBuilder builder)
    {
        builder.OpenElement(60, "aside");
        builder.AddAttribute(61, "id", DrawerId);
        builder.AddAttribute(62, "class", DrawerId);
        builder.AddAttribute(63, "popover", "auto");
        builder.AddAttribute(64, "aria-label", Text["Shell.ActionDrawer"].Value);
        builder.AddElementReferenceCapture(65, reference => Drawer = reference);

        builder.OpenElement(66, "div");
        builder.AddAttribute(67, "class", "action-drawer__page");
        builder.OpenComponent<SectionOutlet>(68);
        builder.AddComponentParameter(69, "SectionId", ActionDrawer.PageZone);
        builder.CloseComponent();
        builder.CloseElement();

        if (HeaderLinks != null)
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "action-drawer__links");
            AddCascadingValue(builder, 72, ActionDrawerPlacement.Instance, true, inner => inner.AddContent(0, HeaderLinks));
            builder.CloseElement();
        }

        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "action-drawer__application");
        builder.AddContent(78, ApplicationControls);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The person block is a link when PersonHref is given, and that link also closes the
    /// navigation. Otherwise it is a button opening the drawer when there are controls, or a plain
    /// block.
    /// </summary>
    private void BuildNavigation(RenderTreeBuilder builder)
    {
        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "id", "app-navigation");
        builder.AddAttribute(92, "class", "app-navigation");

        builder.OpenElement(93, "div");
        builder.AddAttribute(94, "class", "app-identity");

        builder.OpenElement(95, "a");
        builder.AddAttribute(96, "class", "app-identity__brand");
        builder.AddAttribute(97, "href");
        builder.AddAttribute(98, "aria-label", Brand == null ? null : ApplicationName);

        if (Brand == null)
        {
            builder.OpenElement(99, "span");
            builder.AddAttribute(100, "class", "app-identity__monogram");
            builder.AddAttribute(101, "aria-hidden", "true");
            builder.AddContent(102, Monogram);
            builder.CloseElement();

            builder.OpenElement(103, "span");
            builder.AddAttribute(104, "class", "app-identity__name");
            builder.AddContent(105, ApplicationName);
            builder.CloseElement();
        }
        else
        {
            builder.AddContent(106, Brand);
        }

        builder.CloseElement();

        if (Person != null)
        {
            if (PersonHref != null)
            {
                builder.OpenElement(107, "a");
                builder.AddAttribute(108, "class", "app-identity__person");
                builder.AddAttribute(109, "href", PersonHref);
                builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseNavigation));
                builder.AddContent(111, Person);
                builder.CloseElement();
            }
            else if (ApplicationControls != null)
            {
                builder.OpenElement(112, "button");
                builder.AddAttribute(113, "class", "app-identity__person");
                builder.AddAttribute(114, "type", "button");
                builder.AddAttribute(115, "popovertarget", DrawerId);
                builder.AddContent(116, Person);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(117, "div");
                builder.AddAttribute(118, "class", "app-identity__person");
                builder.AddContent(119, Person);
                builder.CloseElement();
            }
        }

        builder.CloseElement();

        // The entries are matched again here so the search gets a non-null list.
        if (MenuSearch && NavigationEntries is { } menuEntries)
        {
            builder.OpenComponent<MenuSearch>(120);
            builder.AddComponentParameter(121, "Entries", menuEntries);
            builder.AddComponentParameter(122, "OnNavigate", NavigationFollowed);
            builder.CloseComponent();
        }

        builder.OpenElement(123, "nav");
        builder.AddAttribute(124, "class", "app-navigation__menu");
        builder.AddAttribute(125, "aria-label", Text["Shell.Menu"].Value);
        builder.AddContent(126, Navigation(NavigationFollowed));
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// HandedDown is cascaded as changeable, since it can become null or be rebuilt, and
    /// pendingValues as fixed. Nested fragments number from 0 inside their own components.
    /// </summary>
    private void BuildMain(RenderTreeBuilder builder)
    {
        RenderFragment content = inner =>
            AddCascadingValue(inner, 0, HandedDown, false, handed =>
                AddCascadingValue(handed, 0, pendingValues, true, pending => pending.AddContent(0, ChildContent)));

        builder.OpenElement(130, "main");
        builder.AddAttribute(131, "class", "app-main");
        builder.OpenComponent<LoggedErrorBoundary>(132);
        builder.AddComponentParameter(133, "ChildContent", content);
        builder.AddComponentReferenceCapture(134, boundary => ErrorBoundary = (LoggedErrorBoundary)boundary);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence and sequence + 1, so callers leave a gap after each icon.
    /// </summary>
    private static void AddIcon(RenderTreeBuilder builder, int sequence, Glyph glyph)
    {
        builder.OpenComponent<Icon>(sequence);
        builder.AddComponentParameter(sequence + 1, "Glyph", glyph);
        builder.CloseComponent();
    }

    /// <summary>
    /// Reserves sequence to sequence + 3 whether or not IsFixed is written; IsFixed is left out
    /// entirely when false.
    /// </summary>
    private static void AddCascadingValue<TValue>(RenderTreeBuilder builder, int sequence, TValue value, bool isFixed, RenderFragment childContent)
    {
        builder.OpenComponent<CascadingValue<TValue>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", value);
        if (isFixed)
        {
            builder.AddComponentParameter(sequence + 2, "IsFixed", true);
        }
        builder.AddComponentParameter(sequence + 3, "ChildContent", childContent);
        builder.CloseComponent();
    }
}
