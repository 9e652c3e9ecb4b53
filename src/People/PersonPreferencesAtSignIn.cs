using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Misadex.Application.People;
using Misadex.Application.People.ChangePreferences;
using Misadex.Application.Security;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Shell;

namespace Misadex.Web.Components.People;

/// <summary>
///     Brings a signed-in person's kept colour mode and language to a browser that has not had them yet: on the first
///     page request the stored preferences are written as cookies and the same address is loaded again, so the page
///     opens as the person chose. A browser that already carries the person's marker, or a request that does not ask
///     for a page, is passed on unchanged.
/// </summary>
public static class PersonPreferencesAtSignIn
{
    /// <summary>
    ///     The cookie that records, per person, that this browser has already been given their preferences.
    /// </summary>
    public const string MarkerCookie = "misadex.preferences";

    /// <summary>
    ///     Adds the step to the request pipeline; it needs the signed-in person, so it goes after authentication.
    /// </summary>
    public static IApplicationBuilder UsePersonPreferences(this IApplicationBuilder app)
    {
        ArgumentNullException.ThrowIfNull(app);

        return app.Use(async (context, next) =>
            {
                if (await BroughtAsync(context))
                    return;

                await next(context);
            });
    }

    /// <summary>
    ///     Keeps the colours and the language the person has just chosen with the person, so another browser can be
    ///     given them later. Without a signed-in person or the service nothing is kept; a failure is only logged.
    /// </summary>
    internal static async Task KeepAsync(HttpContext context, string? language = null, ColourModePreference? colourMode = null)
    {
        if (context.User.Identity?.IsAuthenticated != true)
            return;

        var service = context.RequestServices.GetService<ChangePreferences>();
        UserIdentity? person = service is null ? null : Identity(context);
        if (service is null || person is null)
            return;

        try
        {
            // The colour mode is stored in its cookie form, so it can later be read back with
            // ColourModeCookie.Read.
            var attempt = await service.ExecuteAsync(
                new ChangePreferencesInput(person, language, colourMode is { } mode ? ColourModeCookie.ValueFor(mode) : null, false),
                context.RequestAborted);

            if (!attempt.IsSuccess)
                Log(context).LogWarning("A preference the person chose was not kept: {Code}.", attempt.Error.Code);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Log(context).LogWarning(exception, "A preference the person chose could not be kept.");
        }
    }

    private static async Task<bool> BroughtAsync(HttpContext context)
    {
        // Only signed-in GET requests that accept HTML are handled, so API calls, form posts and
        // assets are never redirected; without the store, the registration or an identity the step
        // stands aside.
        if (context.User.Identity?.IsAuthenticated != true
            || !HttpMethods.IsGet(context.Request.Method)
            || !context.Request.Headers.Accept.ToString().Contains("text/html", StringComparison.OrdinalIgnoreCase)
            || context.RequestServices.GetService<IPersonPreferencesStore>() is not { } store
            || context.RequestServices.GetService<PreferencesRegistration>() is null
            || Identity(context) is not { } person)
            return false;

        var marker = MarkerFor(person);
        // The marker is per person, so a browser used by someone else is brought up to date again;
        // a matching marker means this person's preferences were already applied here.
        if (context.Request.Cookies[MarkerCookie] == marker)
            return false;

        PersonPreferences? preferences;

        try
        {
            preferences = await store.ReadAsync(person, context.RequestAborted);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // A failed read leaves no marker, so the next page request tries the store again.
            Log(context).LogWarning(exception, "The person's preferences could not be read; the browser's own decide.");

            return false;
        }

        // The marker is written before the cookies are compared, so even when nothing changes this
        // browser is not read from the store again on later pages.
        context.Response.Cookies.Append(MarkerCookie, marker, new CookieOptions
        {
            IsEssential = true, Path = "/", SameSite = SameSiteMode.Lax, HttpOnly = true
        });

        var clock = context.RequestServices.GetRequiredService<TimeProvider>();
        var kept = false;

        // A stored language the site does not support is ignored, and the cookie is only rewritten
        // when its culture differs, ignoring case.
        if (preferences?.Language is { } language
            && context.RequestServices.GetService<SupportedLanguages>()?.WithCulture(language) is { } interfaceLanguage
            && !string.Equals(PreferenceCookies.LanguageOf(context), interfaceLanguage.Culture, StringComparison.OrdinalIgnoreCase))
        {
            PreferenceCookies.WriteLanguage(context, interfaceLanguage.Culture, clock);
            kept = true;
        }

        if (preferences?.ColourMode is { } colours)
        {
            var mode = ColourModeCookie.Read(colours);
            if (ColourModeCookie.Read(context) != mode)
            {
                PreferenceCookies.WriteColourMode(context, mode, clock);
                kept = true;
            }
        }

        // When the browser already holds both values there is nothing to reload, so the page is
        // served as it is.
        if (!kept)
            return false;

        // Reloading the same address with its path base and query lets the page render under the
        // new cookies; returning true ends the request here without calling the next step.
        context.Response.Redirect($"{context.Request.PathBase}{context.Request.Path}{context.Request.QueryString}");

        return true;
    }

    /// <summary>
    ///     The identity the current user service names, or nothing when it is not registered or cannot tell.
    /// </summary>
    private static UserIdentity? Identity(HttpContext context)
    {
        try
        {
            return context.RequestServices.GetService<Misadex.Application.Security.ICurrentUser>()?.EffectiveIdentity;
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    ///     The marker value for a person: the first sixteen hex characters of the SHA-256 hash of their identity.
    /// </summary>
    private static string MarkerFor(UserIdentity person)
    {
        // Hashing keeps the identity itself out of the cookie; sixteen hex characters are the
        // first eight bytes of the hash.
        return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(person.Value)))[..16];
    }

    private static ILogger Log(HttpContext context)
    {
        return context.RequestServices.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(PersonPreferencesAtSignIn));
    }
}
