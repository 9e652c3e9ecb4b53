using System;
using System.Threading.Tasks;
using Misadex.Web.Components.Authorization;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Shell;

/// <summary>
/// One door on the navigation home page: a glyph, a label, and either an address or
/// a note that the place will be built.
/// </summary>
public sealed class NavigationCard : ComponentBase
{
    /// <summary>
    /// The glyph for this place.
    /// </summary>
    [Parameter] public Glyph Glyph { get; set; }

    /// <summary>
    /// Where the card leads: an absolute address, or null when the place has not been
    /// built yet and the home page shows it as a note instead.
    /// </summary>
    [Parameter] public string Href { get; set; }

    /// <summary>
    /// The label, as the translated text.
    /// </summary>
    [Parameter] public RenderFragment ChildContent { get; set; }

    /// <summary>
    /// The capability needed to see this place. Where it is set, the door is offered
    /// only to a person holding it.
    /// </summary>
    [Parameter] public PageAccess Access { get; set; }

    /// <summary>
    /// Supplied by an enclosing authentication state provider; it is handed to the admission check
    /// unchanged.
    /// </summary>
    [CascadingParameter] private Task<AuthenticationState> AuthenticationState { get; set; }
    [Inject] private IServiceProvider Services { get; set; }

    /// <summary>
    /// Whether the door is offered, resolved when the parameters are set.
    /// </summary>
    private bool Offered { get; set; }

    /// <inheritdoc />
    protected override async Task OnParametersSetAsync()
    {
        // This runs again on every parameter change, so a new Access or a new signed-in person is
        // weighed again. Offered starts false, so the card renders nothing until the check has
        // answered.
        Offered = await PageAdmission.AdmitsForComponentAsync(
            Services, AuthenticationState, Access, nameof(NavigationCard));
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // A person not admitted gets no element at all, not a disabled one, so no hidden door is
        // left in the markup.
        if (!Offered)
        {
            return;
        }

        // A null address marks a place not yet built. It renders as a plain div with no link, so
        // nothing can be clicked through.
        if (Href is null)
        {
            // The sequence numbers are fixed per source position so the renderer can diff between
            // renders. The two branches use separate ranges (0–13 and 14–22), so switching branch
            // replaces the subtree instead of patching it.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "record-card navigation-card navigation-card--unavailable");

            __builder.OpenComponent<Icon>(2);
            __builder.AddComponentParameter(3, "Glyph", Glyph);
            __builder.CloseComponent();
            __builder.AddMarkupContent(4, "\n        ");

            __builder.OpenElement(5, "span");
            __builder.AddAttribute(6, "class", "navigation-card__label");
            __builder.AddContent(7, ChildContent);
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\n        ");

            __builder.OpenComponent<Marker>(9);
            __builder.AddComponentParameter(10, "Shape", MarkerShape.Note);
            __builder.AddComponentParameter(11, "class", "navigation-card__note");
            // The note's text comes from the localizer on every render, so a change of culture is
            // picked up the next time the card renders.
            __builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(note =>
                note.AddContent(13, Text["Navigation.NotYetBuilt"].Value)));
            __builder.CloseComponent();

            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(14, "a");
            __builder.AddAttribute(15, "class", "record-card navigation-card");
            __builder.AddAttribute(16, "href", Href);

            __builder.OpenComponent<Icon>(17);
            __builder.AddComponentParameter(18, "Glyph", Glyph);
            __builder.CloseComponent();
            __builder.AddMarkupContent(19, "\n        ");

            __builder.OpenElement(20, "span");
            __builder.AddAttribute(21, "class", "navigation-card__label");
            __builder.AddContent(22, ChildContent);
            __builder.CloseElement();

            __builder.CloseElement();
        }
    }

    [Inject] private IStringLocalizer<ComponentText> Text { get; set; }
}
