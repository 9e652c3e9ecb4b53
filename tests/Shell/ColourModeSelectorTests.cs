/*
 * Puts a dark colour-mode cookie on the request and a query on the address, then checks the marked
 * choice and the count of choices.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Misadex.Web.Components.Shell;

namespace Misadex.Tests.Shell;

public sealed class ColourModeSelectorTests : ShellContext
{
    [Fact]
    public void The_mode_kept_in_its_cookie_is_marked_and_each_choice_comes_back_to_the_page()
    {
        DefaultHttpContext request = new();
        request.Request.Headers.Cookie = "misadex.colour-mode=dark";
        Services.GetRequiredService<IHttpContextAccessor>().HttpContext = request;
        Navigation.NavigateTo("people?page=2");

        IRenderedComponent<ColourModeSelector> selector = Render<ColourModeSelector>();

        // The return address keeps its path and query, escaped: people?page=2 becomes
        // %2Fpeople%3Fpage%3D2.
        Assert.Equal("/colour-mode/dark?returnUrl=%2Fpeople%3Fpage%3D2", selector.Find("a[aria-current=true]").GetAttribute("href"));
        Assert.Equal(3, selector.FindAll("a.dropdown__item").Count);
    }
}
