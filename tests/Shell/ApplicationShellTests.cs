/*
 * Renders the whole shell once with every slot filled, checks where each slot's content lands in
 * the markup, then opens the folded menu with its button. The fold is read from the browser module
 * when the shell starts, so the module's answer is set up before rendering. The click is checked
 * by the value the shell writes back through the same module.
 */
using Microsoft.AspNetCore.Components;
using Misadex.Web.Components.Shell;

namespace Misadex.Tests.Shell;

public sealed class ApplicationShellTests : ShellContext
{
    /// <summary>
    /// The path the shell imports its script module from; the setup below must name it exactly for
    /// the shell's calls to get these answers.
    /// </summary>
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    [Fact]
    public void The_shell_frames_the_page_and_keeps_the_menu_folded_as_it_was_left()
    {
        BunitJSModuleInterop script = JSInterop.SetupModule(Module);
        // True stands for a menu left folded, which the first assertion waits to see.
        script.Setup<bool>("navigationFoldRemembered").SetResult(true);

        IRenderedComponent<ApplicationShell> shell = Render<ApplicationShell>(parameters => parameters
            .Add(p => p.ApplicationName, "Misadex example")
            .Add(p => p.Navigation, followed => builder => builder.AddContent(0, "menu"))
            .Add(p => p.ApplicationControls, builder => builder.AddContent(0, "controls"))
            .Add(p => p.Banner, builder =>
            {
                // All three notices share the banner slot, and each is checked by its own markup
                // below.
                builder.OpenComponent<DevelopmentModeBanner>(0);
                builder.CloseComponent();
                builder.OpenComponent<DevelopmentIdentityBanner>(1);
                builder.AddComponentParameter(2, nameof(DevelopmentIdentityBanner.SignedInAs), "ann");
                builder.AddComponentParameter(3, nameof(DevelopmentIdentityBanner.SwitchPath), "/sign-in");
                builder.CloseComponent();
                builder.OpenComponent<ImpersonationNotice>(4);
                builder.AddComponentParameter(5, nameof(ImpersonationNotice.ActingAs), "bob");
                builder.AddComponentParameter(6, nameof(ImpersonationNotice.StopPath), "/stop");
                builder.CloseComponent();
            })
            .Add(p => p.Footer, builder => builder.AddContent(0, "footer"))
            .Add(p => p.ChildContent, builder =>
            {
                builder.AddContent(0, "page");
                // The drawer is written inside the page's content, yet it is found below inside
                // aside#action-drawer, beside the controls.
                builder.OpenComponent<ActionDrawer>(1);
                builder.AddComponentParameter(2, nameof(ActionDrawer.ChildContent), (RenderFragment)(drawn => drawn.AddContent(3, "drawn")));
                builder.CloseComponent();
            }));

        // Waited for, since the remembered fold comes from an asynchronous module call after the
        // first render.
        shell.WaitForAssertion(() => Assert.Contains("app-shell--navigation-folded", shell.Find(".app-shell").ClassList));
        Assert.Equal("Misadex example", shell.Find(".app-header__brand").TextContent);
        Assert.Equal("menu", shell.Find("nav.app-navigation__menu").TextContent);
        Assert.Contains("page", shell.Find("main.app-main").TextContent);
        Assert.Equal("drawn", shell.Find("aside#action-drawer .action-drawer__page").TextContent);
        Assert.Contains("controls", shell.Find("aside#action-drawer").TextContent);
        Assert.Equal("footer", shell.Find("footer.app-footer").TextContent);
        Assert.NotNull(shell.Find(".development-banner:not(.development-banner--identity)"));
        Assert.Equal("/sign-in", shell.Find(".development-banner--identity a").GetAttribute("href"));
        Assert.Equal("/stop", shell.Find(".impersonation-notice form[method=post]").GetAttribute("action"));

        // One click turns folded into open, so the class is gone and false is remembered.
        shell.Find("button.app-header__fold").Click();

        Assert.DoesNotContain("app-shell--navigation-folded", shell.Find(".app-shell").ClassList);
        Assert.Equal(false, script.VerifyInvoke("rememberNavigationFold").Arguments[0]);
    }
}
