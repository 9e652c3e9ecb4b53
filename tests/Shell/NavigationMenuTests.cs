/*
 * Renders the navigation menu over the shared places, first for what is shown and marked, then for
 * the open groups kept through the script module.
 */
using AngleSharp.Dom;
using Misadex.Web.Components.Shell;

namespace Misadex.Tests.Shell;

public sealed class NavigationMenuTests : ShellContext
{
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    [Fact]
    public void A_place_the_person_may_not_open_is_left_out_and_the_current_place_is_marked()
    {
        // people/7 lies below the People place, which the menu marks as current.
        Navigation.NavigateTo("people/7");

        IRenderedComponent<NavigationMenu> menu = Render<NavigationMenu>(parameters => parameters.Add(p => p.Entries, Places));

        // Audit needs read-audit, which Ann lacks, so only Home and People are links; Admin shows
        // as a heading button.
        menu.WaitForAssertion(() => Assert.Equal(["Home", "People"], menu.FindAll("a.nav-menu__link").Select(link => link.TextContent.Trim())));
        IElement people = menu.Find("a[href='people']");
        Assert.Contains("active", people.ClassList);
        Assert.Equal("true", people.GetAttribute("aria-current"));
        // The group that holds the current place is shown open.
        Assert.Equal("true", menu.Find("button.nav-menu__heading").GetAttribute("aria-expanded"));
    }

    [Fact]
    public void The_groups_left_open_are_read_from_their_cookie_and_a_toggle_is_written_to_it()
    {
        BunitJSModuleInterop script = JSInterop.SetupModule(Module);
        // The kept value is answered by the module before rendering, and the group shows open
        // after it.
        script.Setup<string?>("navigationGroupsRemembered").SetResult("1");

        IRenderedComponent<NavigationMenu> menu = Render<NavigationMenu>(parameters => parameters.Add(p => p.Entries, Places));

        menu.WaitForAssertion(() => Assert.Equal("true", menu.Find("button.nav-menu__heading").GetAttribute("aria-expanded")));
        menu.Find("button.nav-menu__heading").Click();
        Assert.Equal("false", menu.Find("button.nav-menu__heading").GetAttribute("aria-expanded"));
        // With the only open group closed, an empty string is written back.
        Assert.Equal("", script.VerifyInvoke("rememberNavigationGroups").Arguments[0]);
    }
}
