namespace Misadex.Web.Components.Shortcuts;

/// <summary>A keyboard shortcut's combination of keys with the words it is known by.</summary>
/// <param name="Keys">The combination of keys.</param>
/// <param name="Words">The shortcut in words, as the list of shortcuts says it.</param>
public sealed record KeyboardShortcut(KeyCombination Keys, string Words) {
	/// <summary>Where on the page the shortcut is listed and may act.</summary>
	public ShortcutReach Reach { get; init; }
}
