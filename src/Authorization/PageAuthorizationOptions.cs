namespace Misadex.Web.Components.Authorization;

/// <summary>
/// Options for the components' authorization.
/// </summary>
public sealed class PageAuthorizationOptions
{
    /// <summary>
    /// The user kind a page is held to when it declares none, or 
    /// <c>null</c> when no default applies.
    /// </summary>
    public string? DefaultUserKind { get; set; }
}
