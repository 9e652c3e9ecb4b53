using System;
using System.Threading.Tasks;
using Misadex.Web.Components.Authorization;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Shell;

/// <summary>
/// One entry in the navigation drawer: a glyph and a label, leading somewhere or —
/// until that may be offered at all — nowhere but a note saying the place is coming.
/// </summary>
public sealed class NavigationItem : ComponentBase
{
    /// <summary>
    /// The glyph for this entry.
    /// </summary>
    [Parameter] public Glyph Glyph { get; set; }

    /// <summary>
    /// Where this entry leads: the page's address, or — while the place behind the
    /// entry has not been built and nothing may open it yet — null, and the entry is
    /// rendered disabled and noted instead of leading anywhere.
    /// </summary>
    [Parameter] public string Href { get; set; }

    /// <summary>
    /// The entry's label, as the translated text.
    /// </summary>
    [Parameter] public RenderFragment ChildContent { get; set; }

    /// <summary>
    /// Raised when the link is clicked, so a drawer spanning the screen can close
    /// once the workspace it leads to is shown.
    /// </summary>
    [Parameter] public EventCallback OnNavigate { get; set; }

    /// <summary>
    /// The capability needed to see this entry, or null for an entry every
    /// authenticated person may be offered. Where it is set, the entry is rendered only
    /// for a person holding it.
    /// </summary>
    [Parameter] public PageAccess Access { get; set; }

    /// <summary>
    /// What the entry answers with after its label — a count of the records behind the
    /// page. Null — the default — renders nothing.
    /// </summary>
    [Parameter] public string Badge { get; set; }

    /// <summary>
    /// Whether this entry names the page being shown, bold rather than plain.
    /// </summary>
    /// <remarks>
    /// Null — the default — offers no answer at all, and the router's own link matching
    /// decides.
    /// </remarks>
    [Parameter] public bool? IsCurrent { get; set; }

    /// <summary>
    /// Whether a current entry names the exact page (<c>aria-current="page"</c>) rather
    /// than a place within it (<c>aria-current="true"</c>). Defaults to true.
    /// </summary>
    [Parameter] public bool IsExactlyCurrent { get; set; } = true;

    /// <summary>The link's <c>aria-current</c> value, or null where the entry is not current.</summary>
    private string CurrentState
    {
        get
        {
            // Only an explicit true counts as current. Null leaves the choice to NavLink, and
            // false marks the entry as not current.
            if (IsCurrent != true)
            {
                return null;
            }

            return IsExactlyCurrent ? "page" : "true";
        }
    }

    [CascadingParameter] private Task<AuthenticationState> AuthenticationState { get; set; }
    [Inject] private IServiceProvider Services { get; set; }

    /// <summary>
    /// Whether this entry is offered, resolved when the parameters are set.
    /// </summary>
    private bool Offered { get; set; }

    /// <inheritdoc />
    protected override async Task OnParametersSetAsync()
    {
        // This is re-evaluated whenever the parameters change. Until it completes, Offered is
        // false and the entry renders nothing.
        Offered = await PageAdmission.AdmitsForComponentAsync(
            Services, AuthenticationState, Access, nameof(NavigationItem));
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // An entry the person is not admitted to leaves no list item, so the drawer shows no gap
        // for it.
        if (!Offered)
        {
            return;
        }

        // With no address, the entry is a span marked aria-disabled instead of a link, so it is
        // neither followable nor a link to assistive technology.
        if (Href is null)
        {
            // The three branches use separate sequence ranges (0–18, 19–35, 36–52). Moving between
            // them replaces the item instead of diffing unlike elements.
            __builder.OpenElement(0, "li");
            __builder.AddAttribute(1, "class", "nav-menu__item nav-menu__item--unavailable");

            __builder.OpenElement(2, "span");
            __builder.AddAttribute(3, "class", "nav-menu__link");
            __builder.AddAttribute(4, "aria-disabled", "true");

            __builder.OpenComponent<Icon>(5);
            __builder.AddComponentParameter(6, "Glyph", Glyph);
            __builder.CloseComponent();
            __builder.AddMarkupContent(7, "\n            ");

            __builder.OpenElement(8, "span");
            __builder.AddAttribute(9, "class", "nav-menu__text");

            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "class", "nav-menu__label");
            __builder.AddContent(12, ChildContent);
            __builder.CloseElement();
            __builder.AddMarkupContent(13, "\n                ");

            __builder.OpenComponent<Marker>(14);
            __builder.AddComponentParameter(15, "Shape", MarkerShape.Note);
            __builder.AddComponentParameter(16, "class", "nav-menu__note");
            __builder.AddComponentParameter(17, "ChildContent", (RenderFragment)(note =>
                note.AddContent(18, Text["Navigation.NotYetBuilt"].Value)));
            __builder.CloseComponent();

            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (IsCurrent is null)
        {
            __builder.OpenElement(19, "li");
            __builder.AddAttribute(20, "class", "nav-menu__item");

            __builder.OpenComponent<NavLink>(21);
            __builder.AddComponentParameter(22, "class", "nav-menu__link");
            __builder.AddComponentParameter(23, "href", Href);
            // The callback is bound to this component, so once the click's handler has run the
            // component renders again.
            __builder.AddComponentParameter(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnNavigate));
            __builder.AddComponentParameter(25, "ChildContent", (RenderFragment)(link =>
            {
                link.OpenComponent<Icon>(26);
                link.AddComponentParameter(27, "Glyph", Glyph);
                link.CloseComponent();
                link.AddMarkupContent(28, "\n            ");

                link.OpenElement(29, "span");
                link.AddAttribute(30, "class", "nav-menu__text");

                link.OpenElement(31, "span");
                link.AddAttribute(32, "class", "nav-menu__label");
                link.AddContent(33, ChildContent);
                link.CloseElement();
                link.AddMarkupContent(34, "\n                ");

                link.AddContent(35, BadgeMarker);
                link.CloseElement();
            }));
            __builder.CloseComponent();

            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(36, "li");
            __builder.AddAttribute(37, "class", "nav-menu__item");

            __builder.OpenElement(38, "a");
            __builder.AddAttribute(39, "class", "nav-menu__link " + (IsCurrent.Value ? "active" : null));
            __builder.AddAttribute(40, "href", Href);
            __builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnNavigate));
            // A null value leaves the attribute out of the rendered markup entirely.
            __builder.AddAttribute(42, "aria-current", CurrentState);

            __builder.OpenComponent<Icon>(43);
            __builder.AddComponentParameter(44, "Glyph", Glyph);
            __builder.CloseComponent();
            __builder.AddMarkupContent(45, "\n            ");

            __builder.OpenElement(46, "span");
            __builder.AddAttribute(47, "class", "nav-menu__text");

            __builder.OpenElement(48, "span");
            __builder.AddAttribute(49, "class", "nav-menu__label");
            __builder.AddContent(50, ChildContent);
            __builder.CloseElement();
            __builder.AddMarkupContent(51, "\n                ");

            __builder.AddContent(52, BadgeMarker);
            __builder.CloseElement();

            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    /// <summary>The badge as markup, or null where there is none to render.</summary>
    private RenderFragment BadgeMarker
    {
        get
        {
            // A badge is shown whenever it is not null, including when it is an empty string. Only
            // null hides it.
            if (Badge is not null)
            {
                return marker =>
                {
                    marker.OpenComponent<Marker>(53);
                    marker.AddComponentParameter(54, "Shape", MarkerShape.Note);
                    marker.AddComponentParameter(55, "class", "nav-menu__note");
                    marker.AddComponentParameter(56, "ChildContent", (RenderFragment)(content =>
                        content.AddContent(57, Badge)));
                    marker.CloseComponent();
                };
            }
            return null;
        }
    }

    [Inject] private IStringLocalizer<ComponentText> Text { get; set; }
}
