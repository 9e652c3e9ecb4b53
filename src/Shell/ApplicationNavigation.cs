namespace Misadex.Web.Components.Shell;

/// <summary>The navigation entries for the application.</summary>
internal sealed class ApplicationNavigation
{
    /// <summary>
    /// The list is kept as given, not copied.
    /// </summary>
    public ApplicationNavigation(IReadOnlyList<NavigationEntry> entries)
    {
        Entries = entries;
    }

    public IReadOnlyList<NavigationEntry> Entries { get; }
}
