using Misadex.Web.Components.People;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Misadex.Web.Components.Shell;

/// <summary>
///     The plain address through which a visitor re-chooses the colour mode.
/// </summary>
/// <remarks>
///     A plain address rather than a component event, because a cookie has to be written by
///     the response itself, and interactive rendering cannot reach the response. The browser
///     arrives back at the page with the choice already in force. The address is reached by
///     ordinary navigation, which cannot carry an antiforgery token, so the action it performs
///     is limited to writing the visitor's own preference and sending them back to where they
///     were.
/// </remarks>
public static class ColourModeEndpoint
{
    /// <summary>
    ///     Adds the route through which the colour-mode menu chooses.
    /// </summary>
    public static IEndpointRouteBuilder MapColourModeSelection(this IEndpointRouteBuilder endpoints)
    {
        ArgumentNullException.ThrowIfNull(endpoints);

        endpoints.MapGet("/colour-mode/{preference}", async (
            string preference,
            string? returnUrl,
            HttpContext context,
            TimeProvider time) =>
        {
            // Any unrecognised segment reads as System, so an odd address still writes a known
            // value rather than failing.
            var choice = ColourModeCookie.Read(preference);
            PreferenceCookies.WriteColourMode(context, choice, time);

            // A visitor who has signed in keeps the colour-mode choice with their preferences.
            await PersonPreferencesAtSignIn.KeepAsync(context, colourMode: choice);

            // LocalRedirect throws for a non-local address; LocalAddress has already reduced
            // anything doubtful to "/" before it gets here.
            return Results.LocalRedirect(LocalAddress(returnUrl));
        });

        return endpoints;
    }

    /// <summary>
    ///     Accepts only addresses within this application, so that choosing cannot be turned
    ///     into a redirect to some other site.
    /// </summary>
    private static string LocalAddress(string? returnUrl)
    {
        return !string.IsNullOrEmpty(returnUrl)
               && returnUrl.StartsWith('/')
               && !returnUrl.StartsWith("//", StringComparison.Ordinal)
               && !returnUrl.StartsWith("/\\", StringComparison.Ordinal)
            ? returnUrl
            : "/";
    }
}
