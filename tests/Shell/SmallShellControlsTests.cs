/*
 * Checks page focus across navigations, and the version display with and without a version.
 */
using Misadex.Web.Components.Shell;

namespace Misadex.Tests.Shell;

public sealed class SmallShellControlsTests : ShellContext
{
    [Fact]
    public void A_new_page_takes_the_focus_to_its_start_and_a_new_query_leaves_it()
    {
        IRenderedComponent<PageFocus> focus = Render<PageFocus>();
        // The first render moves the focus once.
        Assert.Single(JSInterop.Invocations["focusPageStart"]);

        Navigation.NavigateTo("people");
        focus.WaitForAssertion(() => Assert.Equal(2, JSInterop.Invocations["focusPageStart"].Count));
        // Only the query changes here, so the focus is not moved again and the count stays at two.
        Navigation.NavigateTo("people?sort=name");

        Assert.Equal(2, JSInterop.Invocations["focusPageStart"].Count);
    }

    [Fact]
    public void The_version_and_the_environment_are_shown_and_nothing_without_them()
    {
        IRenderedComponent<ApplicationVersion> version = Render<ApplicationVersion>(parameters => parameters
            .Add(p => p.Version, "1.2.3")
            .Add(p => p.Environment, "Staging"));

        Assert.Equal("Staging", version.Find(".application-version__environment").TextContent);
        Assert.Equal("Version 1.2.3", version.Find(".application-version__version").TextContent);
        // A version of only a space counts as none and renders no markup.
        Assert.Empty(Render<ApplicationVersion>(parameters => parameters.Add(p => p.Version, " ")).Markup);
    }
}
