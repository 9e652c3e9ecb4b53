using Misadex.Web.Components.People;
using Misadex.Web.Components.Shell;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Options;

namespace Misadex.Web.Components.Localization;

/// <summary>The redirect through which the language selector moves the running host to another language.</summary>
public static class LanguageEndpoint
{
    /// <summary>Maps the redirect at <c>/language/{culture}</c>, returning the builder.</summary>
    public static IEndpointRouteBuilder MapLanguageSelection(this IEndpointRouteBuilder endpoints)
    {
        ArgumentNullException.ThrowIfNull(endpoints);

        endpoints.MapGet("/language/{culture}", async (
            string culture,
            string? returnUrl,
            HttpContext context,
            TimeProvider time,
            SupportedLanguages languages) =>
        {
            // The culture is matched against the configured list with case ignored, so "EN-gb"
            // finds "en-GB". The stored culture is then written from the matched entry, never from
            // the raw route text.
            var language = languages.WithCulture(culture);

            // An unoffered culture writes no cookie and ignores returnUrl, sending the reader to
            // the root.
            if (language is null)
                return Results.LocalRedirect("/");

            // The cookie is written before the preference is kept, and both happen before the
            // redirect, so the next request is already served in the new language.
            PreferenceCookies.WriteLanguage(context, language.Culture, time);
            await PersonPreferencesAtSignIn.KeepAsync(context, language.Culture);

            return Results.LocalRedirect(Local(returnUrl));
        });

        return endpoints;
    }

    /// <summary>Refuses the return URL unless it is a path into this application, so the selector cannot be used
    /// to send an owner to somewhere else afterwards.</summary>
    private static string Local(string? returnUrl)
    {
        if (string.IsNullOrEmpty(returnUrl)
            || !returnUrl.StartsWith('/')
            || returnUrl.StartsWith("//", StringComparison.Ordinal)
            || returnUrl.StartsWith(@"/\", StringComparison.Ordinal))
            return "/";

        return returnUrl;
    }
}
