using Microsoft.AspNetCore.Http;
using System;

namespace Misadex.Web.Components.Shell;

/// <summary>
/// Reads the cookie that remembers whether the navigation drawer is folded.
/// </summary>
/// <remarks>
/// This is the one place that knows the cookie's name and the shape it takes —
/// <see cref="Folded"/> when folded, absent otherwise.
/// </remarks>
internal static class NavigationFoldCookie
{
    /// <summary>The cookie's name, under the application's <c>misadex.</c> prefix.</summary>
    public const string Name = "misadex.navigation";

    /// <summary>The value that means folded; any other value, or an absent cookie, means open.</summary>
    public const string Folded = "folded";

    /// <summary>Whether this request carries the fold cookie.</summary>
    /// <param name="context">The request's context.</param>
    /// <returns>true when the drawer is to be shown folded.</returns>
    public static bool Read(HttpContext context)
        => string.Equals(
               context.Request.Cookies[Name],
               Folded,
               StringComparison.Ordinal);
}
