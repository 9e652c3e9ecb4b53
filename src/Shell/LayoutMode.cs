namespace Misadex.Web.Components.Shell;

/// <summary>
///     How the application shell lays its page out.
/// </summary>
public enum LayoutMode
{
    /// <summary>
    ///     The header and navigation stay in place; only the main content scrolls.
    /// </summary>
    Fixed = 0,

    /// <summary>
    ///     The whole page scrolls, header and navigation with it.
    /// </summary>
    Scrolling
}
