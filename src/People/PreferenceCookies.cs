using Misadex.Web.Components.Shell;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Localization;

namespace Misadex.Web.Components.People;

/// <summary>
/// Writing and reading the language and colours a person saved, as cookies. <see cref="CookieRequestCultureProvider.MakeCookieValue"/>
/// is the culture provider's own, so the cookie reads back through <see cref="CookieRequestCultureProvider.ParseCookieValue"/>.
/// </summary>
internal static class PreferenceCookies
{
    /// <summary>A language is remembered as long as the colours are.</summary>
    internal static readonly TimeSpan Remembered = ColourModeCookie.Remembered;

    /// <summary>Sets the culture cookie to the given language.</summary>
    internal static void WriteLanguage(HttpContext context, string culture, TimeProvider time) =>
        context.Response.Cookies.Append(CookieRequestCultureProvider.DefaultCookieName,
            CookieRequestCultureProvider.MakeCookieValue(new RequestCulture(culture)),
            new CookieOptions
            {
                IsEssential = true,
                Expires = time.GetUtcNow().Add(Remembered),
                Path = "/",
                SameSite = SameSiteMode.Lax
            });

    /// <summary>The first language a request's own culture cookie names, which is the one the localization middleware offers the request first; none where it names nothing.</summary>
    internal static string? LanguageOf(HttpContext context)
    {
        var value = context.Request.Cookies[CookieRequestCultureProvider.DefaultCookieName];
        if (value is null) return null;

        var cookie = CookieRequestCultureProvider.ParseCookieValue(value);
        if (cookie is null) return null;

        // The UI culture is preferred because it decides the text shown; the culture is only a
        // fallback where the cookie names no UI culture.
        return cookie.UICultures.FirstOrDefault().Value ?? cookie.Cultures.FirstOrDefault().Value;
    }

    /// <summary>Sets the colour mode cookie to the given preference.</summary>
    internal static void WriteColourMode(HttpContext context, ColourModePreference preference, TimeProvider time) =>
        context.Response.Cookies.Append(ColourModeCookie.Name, ColourModeCookie.ValueFor(preference),
            new CookieOptions
            {
                IsEssential = true,
                Expires = time.GetUtcNow().Add(Remembered),
                Path = "/",
                SameSite = SameSiteMode.Lax,
                HttpOnly = false
            });
}
