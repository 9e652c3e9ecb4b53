using Microsoft.Extensions.Localization;
using Misadex.Web.Components.Localization;

namespace Misadex.Web.Components.Shortcuts;

// Hands a shell's shortcut list to KeyboardShortcuts, replacing the one it gave before
// only when the list has changed.
internal sealed class ShellShortcutListing(KeyboardShortcuts shortcuts) : IDisposable
{
    public void Say(IReadOnlyList<ListedShortcut> lines)
    {
        // The list is reduced to a string of the words and the key text, so a new list instance
        // with the same content counts as unchanged and is not handed over again.
        string next = string.Join('\n', lines.Select(line => line.Words + "\t"
            + string.Join(' ', line.Keys.Select(keys => keys.AriaKeyShortcuts))));

        if (next == said)
            return;

        // The earlier listing is withdrawn before the new one is added, so at most one listing
        // from this shell stands at a time.
        standing?.Dispose();
        // An empty list withdraws the listing without adding a new one.
        standing = shortcuts is null || lines.Count == 0 ? null : shortcuts.List(lines);
        said = next;
    }

    public void Dispose()
    {
        standing?.Dispose();
        standing = null;
        // Clearing said means a later Say after Dispose lists again, even with the same lines.
        said = null;
    }

    private string said;
    private IDisposable standing;
}
