namespace Misadex.Web.Components.Shortcuts;

/// <summary>
/// A shortcut the page lists: the keys, what they are called, and where they work.
/// </summary>
/// <param name="Keys">One or more key combinations for the same action.</param>
/// <param name="Words">What the shortcut does, in the user's language.</param>
/// <param name="Reach">Where the shortcut works: on the current page, or everywhere in the application.</param>
internal sealed record ListedShortcut(IReadOnlyList<KeyCombination> Keys, string Words, ShortcutReach Reach);
