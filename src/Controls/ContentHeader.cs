using Misadex.Web.Components.Authorization;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Shell;
using Misadex.Web.Components.Shortcuts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Misadex.Web.Components.Controls;

// The title each page draws on its own: the shell names the application, this names the page.

/// <summary>
/// Opens a page's main region: the one <c>&lt;h1&gt;</c>, the page's trail, its help, its actions
/// and its back control.
/// </summary>
public sealed class ContentHeader : ComponentBase, System.IDisposable
{
    private const string Block = "app-content-header";

    [Parameter, EditorRequired] public string? Heading { get; set; }

    // An optional qualifier before the heading, so a page that belongs to a family ("Admin",
    // "Audit", "Explain") says what kind of page it is without the heading losing what it is.
    // Leave it out where there is no family to name.
    [Parameter] public string? Kind { get; set; }

    // The page's icon; without one, the heading wears the current page's from the trail.
    [Parameter] public Glyph? Glyph { get; set; }

    // The page's context trail. Null reads the shell's navigation instead.
    [Parameter] public IReadOnlyList<NavigationEntry>? NavigationEntries { get; set; }

    // Where this page's help lives when it has any — direct markup, or an article name.
    [Parameter] public RenderFragment? Help { get; set; }

    [Parameter] public string? HelpArticle { get; set; }

    // Help is offered where the help service is registered and there is help or a listed
    // shortcut to show.
    private bool OffersHelp =>
        pageHelp is not null && (Help is not null || HelpArticle is not null || (shortcuts?.Listed is { Count: > 0 }));

    private System.Threading.Tasks.Task ShowHelpAsync()
    {
        return pageHelp?.ShowAsync(false) ?? System.Threading.Tasks.Task.CompletedTask;
    }

    // Keys change while pages are up; redraw when they do.
    private void ShortcutsChanged() => InvokeAsync(StateHasChanged);

    // The named place feeds the trail; redraw when it changes.
    private void PlaceNamed() => InvokeAsync(StateHasChanged);

    // The page's own buttons, drawn inside the .page-actions wrapper.
    [Parameter] public RenderFragment? Actions { get; set; }

    // Passed through verbatim as the back control's address.
    [Parameter] public string? BackHref { get; set; }

    // The back control's accessible name: required whenever BackHref is set — validated in
    // OnParametersSet below rather than marked [EditorRequired], because Razor's
    // required-attribute check is per-usage, not conditional on another parameter.
    [Parameter] public string? BackLabel { get; set; }

    // Keeps the back control's place while it is not on offer: the wrapper stays and
    // inert/aria-hidden keep the control out of the accessibility tree and focus order.
    [Parameter] public bool BackHidden { get; set; }

    // Splatted onto the root <div>; a caller's class is appended to the fixed
    // .app-content-header class, so `<ContentHeader class="flex-1">` reaches the root.
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? Attributes { get; set; }

    // The selected principal, forwarded unawaited to decide which navigation entries are offered.
    [CascadingParameter] private Task<AuthenticationState>? AuthenticationState { get; set; }

    // Where this page stands in the shell's navigation, used where the page gives no entries of
    // its own.
    [CascadingParameter] private ApplicationNavigation? ShellNavigation { get; set; }

    /// <summary>
    /// A page's own entries win over the shell's; an empty list given by the page still replaces
    /// the shell's.
    /// </summary>
    private IReadOnlyList<NavigationEntry>? Entries => NavigationEntries ?? ShellNavigation?.Entries;

    [Inject] private System.IServiceProvider Services { get; set; } = default!;

    // For the trail.
    [Inject] private NavigationManager Addresses { get; set; } = default!;

    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = default!;

    // The trail through the offered entries; none until they are known.
    private NavigationTrail Trail => offered is null
        ? NavigationTrail.None
        : NavigationTrail.At(offered, Addresses, named);

    // The heading's own glyph: the call site's, where it drew one; otherwise the current page's,
    // read off the Trail.
    private System.Nullable<Glyph> HeadingGlyph => Glyph ?? Trail.Current?.Glyph;

    /// <summary>
    /// The caller's class is appended after the fixed block class, so the component's own styling
    /// hook is always present.
    /// </summary>
    private string ClassName => Attributes is not null && Attributes.TryGetValue("class", out var value)
        ? $"{Block} {value}"
        : Block;

    /// <summary>
    /// Unchanged attributes are passed on as they are; only when a class is present is a copy made
    /// without it, so it is not written twice over the class set at the root.
    /// </summary>
    private IReadOnlyDictionary<string, object> OtherAttributes =>
        Attributes is null || !Attributes.ContainsKey("class")
            ? Attributes!
            : Attributes
                .Where(attribute => attribute.Key != "class")
                .ToDictionary(attribute => attribute.Key, attribute => attribute.Value);

    // Resolved rather than injected, so an application that registers none of these still renders.
    private PageHelp? pageHelp;
    private KeyboardShortcuts? shortcuts;
    private IReadOnlyList<NavigationEntry>? offered;

    /// <summary>
    /// Subscriptions are made once here and undone in Dispose; a service that is absent is never
    /// subscribed to.
    /// </summary>
    protected override void OnInitialized()
    {
        pageHelp = Services.GetService<PageHelp>();
        shortcuts = Services.GetService<KeyboardShortcuts>();

        if (shortcuts is not null)
        {
            shortcuts.Changed += ShortcutsChanged;
        }

        named = Services.GetService<NamedPlace>();
        if (named is not null)
        {
            named.Changed += PlaceNamed;
        }
    }

    protected override async System.Threading.Tasks.Task OnParametersSetAsync()
    {
        // Validation runs on every parameter set, so a Heading or BackLabel that goes missing
        // later still throws.
        Validate();
        // Help given without the help service is a registration error and throws, rather than
        // silently dropping the help.
        if ((Help is not null || HelpArticle is not null) && pageHelp is null)
        {
            throw new System.InvalidOperationException("A page's help opens in a dialogue: call AddDialogues() where the application registers its services.");
        }

        // The help is held on every parameter set so the latest Heading and content are what the
        // dialogue shows; Dispose lets it go for this component.
        pageHelp?.Hold(this, Heading, Help, HelpArticle);
        // Awaited after validation and the help hand-off, so the trail is filtered before it is
        // drawn.
        offered = Entries is null
            ? null
            : await PageAdmission.OfferedForComponentAsync(Entries, Services, AuthenticationState, nameof(ContentHeader));
    }

    private void Validate()
    {
        if (string.IsNullOrWhiteSpace(Heading))
        {
            throw new System.InvalidOperationException("A page says what it is: give the content header a Heading.");
        }

        if (BackHref is not null && string.IsNullOrWhiteSpace(BackLabel))
        {
            throw new System.InvalidOperationException("A back control needs a label — it is the icon-only control's accessible name. Give the content header a BackLabel with its BackHref.");
        }
    }

    private NamedPlace? named;

    public void Dispose()
    {
        // Releasing help and unsubscribing here keeps the scoped services from holding or
        // redrawing a header that has gone.
        pageHelp?.Let(this);
        if (shortcuts is not null)
        {
            shortcuts.Changed -= ShortcutsChanged;
        }

        if (named is not null)
        {
            named.Changed -= PlaceNamed;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", ClassName);
        __builder.AddMultipleAttributes(2, OtherAttributes);
        __builder.OpenElement(3, "h1");
        __builder.AddAttribute(4, "class", "app-content-header__heading");
        if (HeadingGlyph is Misadex.Web.Components.Icons.Glyph glyph)
        {
            __builder.OpenComponent<Misadex.Web.Components.Icons.Icon>(5);
            __builder.AddComponentParameter(6, "Glyph", glyph);
            __builder.CloseComponent();
        }

        // A blank Kind adds nothing, so the heading shows no empty qualifier and no stray colon.
        if (!string.IsNullOrWhiteSpace(Kind))
        {
            __builder.OpenElement(7, "span");
            __builder.AddAttribute(8, "class", "app-content-header__kind");
            __builder.AddContent(9, Kind);
            __builder.AddContent(10, ":");
            __builder.CloseElement();
            __builder.AddContent(11, " ");
        }

        __builder.AddContent(12, Heading);
        __builder.CloseElement();
        if (Breadcrumbs.Says(Trail))
        {
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "app-content-header__trail");
            __builder.AddContent(15, Breadcrumbs.Line(Trail, (string)Text["Navigation.Breadcrumbs"]));
            __builder.CloseElement();
        }

        // Where a page has help it is one of this row's buttons, like Back, labelled beside
        // the mark so the row reads as one vocabulary.
        if (OffersHelp)
        {
            __builder.OpenElement(16, "button");
            __builder.AddAttribute(17, "class", "icon-control app-content-header__help");
            __builder.AddAttribute(18, "type", "button");
            __builder.AddAttribute(19, "aria-haspopup", "dialog");
            __builder.AddAttribute(20, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ShowHelpAsync));
            __builder.OpenComponent<Misadex.Web.Components.Icons.Icon>(21);
            __builder.AddComponentParameter(22, "Glyph", Misadex.Web.Components.Icons.Glyph.Help);
            __builder.CloseComponent();
            __builder.AddMarkupContent(23, "\n            ");
            __builder.OpenElement(24, "span");
            __builder.AddAttribute(25, "class", "icon-control__label");
            __builder.AddContent(26, Text["PageHelp.Entry"]);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        if (Actions is not null)
        {
            __builder.OpenElement(27, "div");
            __builder.AddAttribute(28, "class", "page-actions");
            __builder.AddContent(29, Actions);
            __builder.CloseElement();
        }

        // A null BackHref draws no back control at all; BackHidden only matters once an address is
        // given.
        if (BackHref is not null)
        {
            __builder.OpenElement(30, "div");
            __builder.AddAttribute(31, "class", BackHidden ? "app-content-header__back app-content-header__back--hidden" : "app-content-header__back");
            // A false value leaves inert off, so the back control is only pulled out of focus
            // order while hidden.
            __builder.AddAttribute(32, "inert", BackHidden);
            __builder.AddAttribute(33, "aria-hidden", BackHidden ? "true" : null);
            __builder.OpenComponent<Misadex.Web.Components.Controls.Button>(34);
            __builder.AddComponentParameter(35, "Kind", (System.Nullable<Misadex.Web.Components.Controls.ButtonKind>)(global::Misadex.Web.Components.Controls.ButtonKind.Neutral));
            __builder.AddComponentParameter(36, "Href", BackHref);
            __builder.AddComponentParameter(37, "Glyph", (System.Nullable<Misadex.Web.Components.Icons.Glyph>)(global::Misadex.Web.Components.Icons.Glyph.Back));
            __builder.AddAttribute(38, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(39, "span");
                __builder2.AddAttribute(40, "class", "app-content-header__back-label");
                __builder2.AddContent(41, BackLabel);
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }
}
