using Misadex.Web.Components.Authorization;
using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace Misadex.Web.Components.Shell;

/// <summary>
///     A direct link in the application's header, drawn only where the visitor has the right
///     to the page it leads to.
/// </summary>
/// <remarks>
///     The application's own markup rather than <c>NavLink</c>: the current state is chosen
///     here by comparing the page's path with the link's, ignoring query, fragment, enclosing
///     slashes and case. Inside an action drawer the link is drawn as one of the drawer's
///     buttons.
/// </remarks>
public sealed class HeaderLink : ComponentBase, IDisposable
{
    /// <summary>
    ///     The glyph drawn before the link's words, if any.
    /// </summary>
    [Parameter] public Glyph? Glyph { get; set; }

    /// <summary>
    ///     The link's words.
    /// </summary>
    [Parameter, EditorRequired] public required RenderFragment ChildContent { get; set; }

    /// <summary>
    ///     The address the link leads to.
    /// </summary>
    [Parameter, EditorRequired] public string Href { get; set; } = string.Empty;

    /// <summary>
    ///     Who may be offered the link.
    /// </summary>
    [Parameter] public PageAccess Access { get; set; }

    [CascadingParameter] private ActionDrawerPlacement? InDrawer { get; set; }
    [CascadingParameter] private Task<AuthenticationState>? AuthenticationState { get; set; }
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private NavigationManager Addresses { get; set; } = null!;

    private bool Offered { get; set; }

    /// <summary>
    /// Both sides pass through PathOf; for example, "people/?x=1" and "/People#top" both reduce to
    /// "people" and therefore match.
    /// </summary>
    private bool IsCurrent => string.Equals(
        PathOf(Addresses.ToBaseRelativePath(Addresses.Uri)),
        PathOf(Href),
        StringComparison.OrdinalIgnoreCase);

    private string? CurrentState => IsCurrent ? "page" : null;

    protected override void OnInitialized()
    {
        Addresses.LocationChanged += Moved;
    }

    protected override async Task OnParametersSetAsync()
    {
        // Worked out again on every parameter change, since Access may change; until it is settled
        // Offered is false, so nothing is drawn.
        Offered = await PageAdmission.AdmitsForComponentAsync(Services, AuthenticationState, Access, nameof(HeaderLink));
    }

    public void Dispose() => Addresses.LocationChanged -= Moved;

    private void Moved(object? sender, LocationChangedEventArgs args) => InvokeAsync(StateHasChanged);

    private static string PathOf(string address)
    {
        // Only the part before the first '?' or '#' is kept; an address with neither is used
        // whole.
        var end = address.IndexOfAny(['?', '#']);
        return (end < 0 ? address : address[..end]).Trim('/');
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Offered)
        {
            return;
        }

        if (InDrawer is not null)
        {
            // Within an action drawer the link is drawn as one of the drawer's buttons.
            builder.OpenComponent<Controls.Button>(0);
            builder.AddComponentParameter(1, nameof(Controls.Button.Kind), Controls.ButtonKind.Neutral);
            builder.AddComponentParameter(2, nameof(Controls.Button.Glyph), Glyph);
            builder.AddComponentParameter(3, nameof(Controls.Button.Href), Href);
            // Passed as a parameter named "aria-current", so the button receives the page state as
            // an attribute; null when the link is not current.
            builder.AddComponentParameter(4, "aria-current", CurrentState);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(interior => interior.AddContent(6, ChildContent)));
            builder.CloseComponent();

            return;
        }

        builder.OpenElement(7, "a");
        // A link that is not current gets a trailing space in its class value, which leaves the
        // class list the same.
        builder.AddAttribute(8, "class", "app-header__link " + (IsCurrent ? "app-header__link--current" : null));
        builder.AddAttribute(9, "href", Href);
        builder.AddAttribute(10, "aria-current", CurrentState);
        if (Glyph is { } glyph)
        {
            builder.OpenComponent<Icon>(11);
            builder.AddComponentParameter(12, nameof(Icon.Glyph), glyph);
            builder.CloseComponent();
        }

        builder.OpenElement(13, "span");
        builder.AddContent(14, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
    }
}
