/*
 * Starts a pipeline on the test server with request localization and both preference endpoints,
 * makes a choice through an endpoint, then asks for a page with or without the cookie it set. The
 * page writes a number and a date in the request's culture, so its text shows which culture
 * applied.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Misadex.Web.Components;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Shell;

namespace Misadex.Tests.Shell;

/// <summary>The colour-mode and language addresses in a host's pipeline, with a page that shows a number and a date.</summary>
public sealed class PreferenceEndpointsTests : IAsyncDisposable
{
    private readonly WebApplication app;
    private readonly HttpClient client;

    public PreferenceEndpointsTests()
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Services.AddSingleton(TimeProvider.System);
        builder.Services.AddInterfaceLanguages([new("en-GB", "English"), new("de-DE", "Deutsch")]);
        app = builder.Build();
        string[] cultures = ["en-GB", "de-DE"];
        // en-GB comes first and is the default, so a request without the cookie writes 1,234.5 and
        // 01/03/2026.
        app.UseRequestLocalization(options => options.SetDefaultCulture(cultures[0]).AddSupportedCultures(cultures).AddSupportedUICultures(cultures));
        app.MapColourModeSelection();
        app.MapLanguageSelection();
        app.MapGet("/page", () => $"{1234.5:N1} {new DateOnly(2026, 3, 1):d}");
        // The app is started before GetTestClient, which needs the server running.
        app.StartAsync().GetAwaiter().GetResult();
        client = app.GetTestClient();
    }

    [Fact]
    public async Task A_language_chosen_is_kept_in_its_cookie_and_the_next_page_writes_its_numbers_and_dates()
    {
        // The culture is asked for in lower case, and the return address is escaped.
        HttpResponseMessage chosen = await client.GetAsync("/language/de-de?returnUrl=%2Fpage");

        Assert.Equal("/page", chosen.Headers.Location?.OriginalString);
        // Only the name=value part before the first semicolon is sent back, as a browser sends a
        // cookie.
        string cookie = Assert.Single(chosen.Headers.GetValues("Set-Cookie")).Split(';')[0];
        Assert.Equal("1.234,5 01.03.2026", await Page(cookie));
        Assert.Equal("1,234.5 01/03/2026", await Page(null));
    }

    [Fact]
    public async Task A_colour_mode_chosen_is_kept_in_its_cookie_and_only_a_local_address_is_returned_to()
    {
        // //elsewhere.example would lead off the site, so the redirect goes to / instead.
        HttpResponseMessage chosen = await client.GetAsync("/colour-mode/dark?returnUrl=%2F%2Felsewhere.example");

        Assert.Equal("/", chosen.Headers.Location?.OriginalString);
        Assert.StartsWith("misadex.colour-mode=dark;", Assert.Single(chosen.Headers.GetValues("Set-Cookie")));
    }

    private async Task<string> Page(string? cookie)
    {
        using HttpRequestMessage request = new(HttpMethod.Get, "/page");
        if (cookie is not null)
        {
            request.Headers.Add("Cookie", cookie);
        }
        return await (await client.SendAsync(request)).Content.ReadAsStringAsync();
    }

    public async ValueTask DisposeAsync()
    {
        // The client goes before the app that serves it.
        client.Dispose();
        await app.DisposeAsync();
    }
}
