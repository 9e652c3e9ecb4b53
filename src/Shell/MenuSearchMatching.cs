namespace Misadex.Web.Components.Shell;

/// <summary>
/// One place the search has found, with the group it stands in, if any; the group's name is searched
/// too and shown beside the place. A record, so that equality is by content.
/// </summary>
public sealed record MenuSearchMatch(NavigationEntry Place, NavigationEntry? Group);

/// <summary>
/// A run of a label's letters, and whether it matches a word of what was typed.
/// </summary>
public readonly record struct MenuSearchPiece(string Text, bool Matched);

/// <summary>
/// The pure half of the menu's search: which places a typed question finds, and which letters inside
/// one of them the question matches. It lives apart from the component so that the decision can be
/// checked against hand-made menus without rendering anything.
/// </summary>
public static class MenuSearchMatching
{
    /// <summary>
    /// The places that every word typed is contained in - their own name, their group's, or one of
    /// their keywords. A group's own name is not a place; its children are, and they are searched with
    /// it. Words are split at each space and matched in any order. Places whose name starts with the
    /// whole question come first, then those whose name contains it, then the rest.
    /// </summary>
    public static IReadOnlyList<MenuSearchMatch> Find(IReadOnlyList<NavigationEntry> offered, string? typed)
    {
        // An empty offered list is fine and gives no matches; only null is refused.
        ArgumentNullException.ThrowIfNull(offered);

        string[] words = WordsOf(typed);

        if (words.Length == 0)
        {
            // A box holding only spaces finds nothing, instead of every place.
            return Array.Empty<MenuSearchMatch>();
        }

        // The whole of what was typed, for the question of which kind of match is the better one.
        string whole = string.Join(' ', words);

        List<MenuSearchMatch> found = [];

        found.AddRange(Places(offered)
            .Where(match => words.All(word => Matches(match, word)))
            .OrderBy(match => match.Place.Label.StartsWith(whole, StringComparison.OrdinalIgnoreCase) ? 0
                              : match.Place.Label.Contains(whole, StringComparison.OrdinalIgnoreCase) ? 1
                              : 2));

        return found.AsReadOnly();
    }

    /// <summary>
    /// The places the search may stand on. Only these answer to addresses; groups are searched, but
    /// are not themselves a stopping place.
    /// </summary>
    private static IEnumerable<MenuSearchMatch> Places(IReadOnlyList<NavigationEntry> offered)
    {
        foreach (NavigationEntry entry in offered)
        {
            // Only children with an address are taken; a group's own address, if it has one, is
            // never offered.
            if (entry.IsGroup)
            {
                foreach (NavigationEntry place in entry.Entries.Where(place => place.Href is not null))
                {
                    yield return new MenuSearchMatch(place, entry);
                }
            }
            else if (entry.Href is not null)
            {
                yield return new MenuSearchMatch(entry, null);
            }
        }
    }

    /// <summary>
    /// Each word may be satisfied by a different field: "admin users" matches a place named "Users"
    /// inside a group named "Admin".
    /// </summary>
    private static bool Matches(MenuSearchMatch match, string word) =>
        match.Place.Label.Contains(word, StringComparison.OrdinalIgnoreCase) ||
        (match.Group?.Label.Contains(word, StringComparison.OrdinalIgnoreCase) ?? false) ||
        match.Place.Keywords.Any(keyword => keyword.Contains(word, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The label cut into runs of letters that match a word of what was typed and runs that do not.
    /// </summary>
    public static IReadOnlyList<MenuSearchPiece> Highlight(string label, string? typed)
    {
        ArgumentNullException.ThrowIfNull(label);

        if (label.Length == 0)
        {
            return Array.Empty<MenuSearchPiece>();
        }

        bool[] marked = new bool[label.Length];

        foreach (string word in WordsOf(typed))
        {
            // Every occurrence of every word is marked, and occurrences may overlap, since marking
            // only sets flags.
            int start = label.IndexOf(word, StringComparison.OrdinalIgnoreCase);

            while (start >= 0)
            {
                Array.Fill(marked, true, start, word.Length);
                // The search goes on after the end of the occurrence, so "aa" in "aaaa" is found
                // at 0 and 2.
                start = label.IndexOf(word, start + word.Length, StringComparison.OrdinalIgnoreCase);
            }
        }

        // Consecutive letters that are marked alike go into one piece.
        List<MenuSearchPiece> pieces = [];
        int run = 0;

        // Going to label.Length, one past the end, closes the last run: "Users" with "er" gives
        // "Us", "er" marked, "s".
        for (int next = 1; next <= label.Length; next++)
        {
            if (next == label.Length || marked[next] != marked[run])
            {
                pieces.Add(new(label[run..next], marked[run]));
                run = next;
            }
        }

        return pieces;
    }

    /// <summary>
    /// The words of the question, with the empty ones thrown away.
    /// </summary>
    private static string[] WordsOf(string? typed) => (typed ?? string.Empty).Split(
        ' ',
        StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
}
