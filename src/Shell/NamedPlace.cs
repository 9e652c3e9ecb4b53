namespace Misadex.Web.Components.Shell;

/// <summary>
/// The address a page has given as its place, for the navigation trail to use. One cell serves a
/// whole layout, and only one page occupies it at a time.
///
/// The page it was named by is recorded along with the path it was named on, and the address is
/// only given out for that same path, so that a name left standing is never shown against a
/// different place. Only the page that named it may let it go.
/// </summary>
internal sealed class NamedPlace
{
    /// <summary>The page whose name is standing, compared by reference.</summary>
    private object? owner;

    private string? path;
    private string? address;

    /// <summary>
    /// Raised whenever the name is set, changed or let go.
    /// </summary>
    public event Action? Changed;

    /// <summary>A blank address lets go of the page's name.</summary>
    public void Name(object page, string pageAddress, string? placeAddress)
    {
        // A blank or whitespace address counts as letting go, and only releases when this page is
        // the owner.
        if (string.IsNullOrWhiteSpace(placeAddress))
        {
            Let(page);
            return;
        }

        // Only the path is kept, so the name stays tied to the page while its query changes.
        string path = NavigationTrail.PathOf(pageAddress);

        // Nothing has changed, so Changed is not raised and listeners do not re-render for
        // nothing.
        if (owner == page && path == this.path && placeAddress == address)
        {
            return;
        }

        // A different page may take over the cell at any time; the last to name it owns it.
        owner = page;
        this.path = path;
        address = placeAddress;
        Changed?.Invoke();
    }

    /// <summary>Only the page that set it may let it go.</summary>
    public void Let(object page)
    {
        // Owner is compared by reference, so a page going away cannot erase a name set since by
        // the page that replaced it.
        if (owner != page)
        {
            return;
        }

        owner = null;
        path = null;
        address = null;
        Changed?.Invoke();
    }

    /// <summary>The name, where it was named for the page the trail is written on; null where it was not.</summary>
    public string? AddressFor(string currentAddress)
    {
        // The path is compared ignoring case, but the query is not compared at all; nothing is
        // given before a name is set or after it is let go.
        if (path is null || !path.Equals(NavigationTrail.PathOf(currentAddress), StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        return address;
    }
}
