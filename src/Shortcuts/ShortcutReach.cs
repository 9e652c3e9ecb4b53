namespace Misadex.Web.Components.Shortcuts;

/// <summary>Where a shortcut works and is listed.</summary>
public enum ShortcutReach {
    /// <summary>On the current page only.</summary>
    Page = 0,

    /// <summary>Everywhere in the application.</summary>
    Everywhere
}
