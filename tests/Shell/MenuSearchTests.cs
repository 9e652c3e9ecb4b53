/*
 * Renders the menu search and the shortcut list over the shared places and checks that Alt+Q
 * reaches the box, the browser watcher and the list, then types and presses Enter.
 */
using Microsoft.AspNetCore.Components.Web;
using Misadex.Web.Components.Shell;
using Misadex.Web.Components.Shortcuts;

namespace Misadex.Tests.Shell;

public sealed class MenuSearchTests : ShellContext
{
    [Fact]
    public void Alt_Q_reaches_a_box_that_finds_a_place_by_its_words_and_goes_there()
    {
        IRenderedComponent<MenuSearch> search = Render<MenuSearch>(parameters => parameters.Add(p => p.Entries, Places));
        IRenderedComponent<KeyboardShortcutList> shortcuts = Render<KeyboardShortcutList>();

        search.WaitForAssertion(() => Assert.Equal("Alt+Q", search.Find("input.menu-search__box").GetAttribute("aria-keyshortcuts")));
        Assert.Equal("Alt+Q", JSInterop.VerifyInvoke("watchMenuSearch").Arguments[1]);
        Assert.Contains("Search the menu", shortcuts.Markup);

        // admin is the group's name; of its places only People is open to Ann, who holds
        // read-people, so it alone is offered.
        search.Find("input.menu-search__box").Input("admin");
        Assert.Equal(["People"], search.FindAll(".menu-search__label").Select(label => label.TextContent));
        search.Find("input.menu-search__box").KeyDown(new KeyboardEventArgs { Key = "Enter" });

        // Enter goes to the one place offered, at bunit's base address.
        Assert.Equal("http://localhost/people", Navigation.Uri);
    }
}
