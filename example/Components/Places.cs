using Misadex.Example.Components.Pages;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Shell;

namespace Misadex.Example.Components;

/// <summary>The example's places: one entry for each of its pages, in the order the menu and the home page offer them.</summary>
public static class Places
{
    public static IReadOnlyList<NavigationEntry> Entries { get; } =
    [
        NavigationEntry.ForPage<Home>(Glyph.Home, "Home"),
        NavigationEntry.Group(Glyph.Access, "People and access",
            NavigationEntry.ForPage<People>(Glyph.People, "People"),
            NavigationEntry.ForPage<GrantedAccess>(Glyph.Access, "Granted access"),
            NavigationEntry.ForPage<AuditTrail>(Glyph.Clock, "Audit trail")),
        NavigationEntry.ForPage<Me>(Glyph.Preferences, "Your preferences"),
        NavigationEntry.ForPage<Log>(Glyph.Code, "Live log"),
        NavigationEntry.ForPage<NoteList>(Glyph.Edit, "Notes"),
        NavigationEntry.ForPage<TrashCan>(Glyph.Delete, "Trash can"),
    ];
}
