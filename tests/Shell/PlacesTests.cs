/*
 * Renders single navigation cards for places Ann may open, may not open and that are not built,
 * then the breadcrumb trail for a page that names its place.
 */
using Microsoft.AspNetCore.Components;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Shell;

namespace Misadex.Tests.Shell;

/// <summary>The home page's cards, and the trail of places a page stands at.</summary>
public sealed class PlacesTests : ShellContext
{
    [Fact]
    public void A_card_leads_to_a_place_the_person_may_open_and_shows_nothing_for_one_they_may_not()
    {
        IRenderedComponent<NavigationCard> people = Card(People);
        IRenderedComponent<NavigationCard> audit = Card(Audit);
        IRenderedComponent<NavigationCard> later = Card(NavigationEntry.NotYetBuilt(Glyph.Calendar, "Calendar"));

        people.WaitForAssertion(() => Assert.Equal("people", people.Find("a.navigation-card").GetAttribute("href")));
        // Ann lacks read-audit, so the card renders no markup at all, not even a disabled link.
        Assert.Empty(audit.Markup.Trim());
        // A place not yet built renders as an unavailable div, not a link.
        Assert.Contains("Not built yet", later.Find("div.navigation-card--unavailable").TextContent);
    }

    [Fact]
    public void The_trail_leads_through_the_group_to_the_place_the_page_names()
    {
        // person/ann matches no place's address, so the trail goes by the place PlaceInForce
        // names.
        Navigation.NavigateTo("person/ann");

        Render<PlaceInForce>(parameters => parameters.Add(p => p.Address, "people"));
        IRenderedComponent<Breadcrumbs> trail = Render<Breadcrumbs>(parameters => parameters.Add(p => p.Entries, Places));

        // The group gives a crumb without a link; only the place's crumb links to it.
        trail.WaitForAssertion(() => Assert.Equal(["Admin", "People"], trail.FindAll("li.breadcrumbs__crumb").Select(crumb => crumb.TextContent)));
        Assert.Equal("people", trail.Find("li.breadcrumbs__crumb a").GetAttribute("href"));
    }

    /// <summary>
    /// Builds a card from an entry's own glyph, address, access and label.
    /// </summary>
    private IRenderedComponent<NavigationCard> Card(NavigationEntry place) => Render<NavigationCard>(parameters => parameters
        .Add(p => p.Glyph, place.Glyph)
        .Add(p => p.Href, place.Href)
        .Add(p => p.Access, place.Access)
        .Add<RenderFragment>(p => p.ChildContent, builder => builder.AddContent(0, place.Label)));
}
