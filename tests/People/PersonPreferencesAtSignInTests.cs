/*
 * Ada saves her preferences, then a GET request for an HTML page passes through
 * UsePersonPreferences alone, as a new browser's first page would. The middleware answers with a
 * 302 back to the same path and sets the colour-mode cookie, the culture cookie and a marker
 * cookie.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Misadex.Application;
using Misadex.Application.People.ChangePreferences;
using Misadex.Web.Components.People;

namespace Misadex.Tests.People;

public sealed class PersonPreferencesAtSignInTests
{
    [Fact]
    public async Task The_preferences_a_person_kept_are_brought_to_a_new_browser_at_its_first_page()
    {
        using SignedInPeople people = new();
        IServiceProvider ada = people.As("ada");
        await ada.GetRequiredService<ChangePreferences>().ExecuteAsync(new(new("ada"), "de-DE", "dark", true));
        DefaultHttpContext page = new() { RequestServices = ada, User = ada.GetRequiredService<ICurrentPrincipal>().Principal! };
        page.Request.Method = "GET";
        page.Request.Path = "/people";
        // A GET asking for HTML makes the request a page load.
        page.Request.Headers.Accept = "text/html";

        await new ApplicationBuilder(ada).UsePersonPreferences().Build()(page);

        Assert.Equal((StatusCodes.Status302Found, "/people"), (page.Response.StatusCode, page.Response.Headers.Location.ToString()));
        string cookies = string.Join("; ", page.Response.Headers.SetCookie.ToArray());
        Assert.Contains("misadex.colour-mode=dark", cookies);
        // The culture cookie's value is "c=de-DE|uic=de-DE" URL-encoded, so culture and UI culture
        // are both set.
        Assert.Contains(".AspNetCore.Culture=c%3Dde-DE%7Cuic%3Dde-DE", cookies);
        Assert.Contains(PersonPreferencesAtSignIn.MarkerCookie + "=", cookies);
    }
}
