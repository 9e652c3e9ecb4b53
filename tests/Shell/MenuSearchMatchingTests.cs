/*
 * Checks the plain search over a menu of one group, Admin, that holds two places, and one place
 * not yet built.
 */
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Shell;

namespace Misadex.Tests.Shell;

public sealed class MenuSearchMatchingTests
{
    private static readonly NavigationEntry Users =
        NavigationEntry.ToAddress(Glyph.People, "Users", "users", Misadex.Web.Components.Authorization.PageAccess.Requiring());

    /// <summary>
    /// A blank keyword stands beside teams; the blank search below still finds nothing.
    /// </summary>
    private static readonly NavigationEntry UserGroups =
        NavigationEntry.ToAddress(Glyph.People, "Groups of users", "user-groups", Misadex.Web.Components.Authorization.PageAccess.Requiring())
            .WithKeywords("teams", " ");

    private static readonly NavigationEntry Admin = NavigationEntry.Group(Glyph.Access, "Admin", UserGroups, Users);

    private static readonly NavigationEntry Later = NavigationEntry.NotYetBuilt(Glyph.Calendar, "Users later");

    private static readonly IReadOnlyList<NavigationEntry> Menu = [Admin, Later];

    [Fact]
    public void Every_word_is_found_in_the_place_its_group_or_its_keywords_in_any_order()
    {
        // TEAM matches teams whatever the case and as a prefix, and admin matches the group's
        // name. So only UserGroups matches, reported with its group, because Users has no word for
        // team.
        Assert.Equal([new MenuSearchMatch(UserGroups, Admin)], MenuSearchMatching.Find(Menu, "TEAM admin"));
        Assert.Empty(MenuSearchMatching.Find(Menu, "users nowhere"));
        Assert.Empty(MenuSearchMatching.Find(Menu, "   "));
    }

    [Fact]
    public void A_name_that_starts_with_what_was_typed_comes_first_and_a_place_not_built_is_not_found()
    {
        IReadOnlyList<MenuSearchMatch> found = MenuSearchMatching.Find(Menu, "user");

        // Users starts with user and so comes before Groups of users, which has it only inside;
        // Users later is not built and is left out.
        Assert.Equal([Users, UserGroups], found.Select(match => match.Place));
    }

    [Fact]
    public void The_letters_that_match_are_marked_in_runs()
    {
        // OUP matches inside Groups whatever the case, and user matches inside users; the letters
        // between matches form the unmarked runs.
        Assert.Equal(
            [new("Gr", false), new("oup", true), new("s of ", false), new("user", true), new("s", false)],
            MenuSearchMatching.Highlight("Groups of users", "user OUP"));
    }
}
