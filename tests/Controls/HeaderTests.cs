/*
 * Renders header controls beside a DialogueHost, with keyboard shortcuts registered, so that the
 * help they open can be checked. Each test renders a control with parameters and clicks its help
 * or legend. It then reads the result from the host's markup, because the dialogue is drawn there
 * and not inside the control.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Misadex.Web.Components;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Dialogues;
using Misadex.Web.Components.Shortcuts;

namespace Misadex.Tests.Controls;

public sealed class HeaderTests : PageContext
{
    /// <summary>
    /// Rendered once per test instance in the constructor. Dialogues opened from a header land in
    /// this host's markup, so every help assertion reads from it rather than from the header.
    /// </summary>
    private readonly IRenderedComponent<DialogueHost> dialogues;

    /// <summary>
    /// The service registration goes to the base constructor first, and the host is rendered after
    /// it, so the host resolves the shortcut services when it starts.
    /// </summary>
    public HeaderTests() : base(services => services.AddKeyboardShortcuts()) => dialogues = Render<DialogueHost>();

    [Fact]
    public void A_content_header_names_the_page_leads_back_and_opens_its_help()
    {
        IRenderedComponent<ContentHeader> header = Render<ContentHeader>(parameters => parameters
            .Add(p => p.Heading, "Pat Doe")
            .Add(p => p.BackHref, "people")
            .Add(p => p.BackLabel, "Back to people")
            .Add(p => p.Help, "Who Pat is and what Pat may do."));

        Assert.Equal("Pat Doe", header.Find("h1").TextContent.Trim());
        Assert.Equal("people", header.Find("a[href=people]").GetAttribute("href"));

        // Single throws unless exactly one button's text contains "Help", so a duplicated or
        // missing help button also fails the test.
        header.FindAll("button").Single(button => button.TextContent.Contains("Help")).Click();

        Assert.Contains("Who Pat is and what Pat may do.", dialogues.Find(".page-help__text").TextContent);
    }

    [Fact]
    public void A_command_bar_puts_a_reason_behind_its_mark_and_shows_its_shortcuts_in_the_help()
    {
        var shortcut = new KeyboardShortcut(KeyCombination.AltShift("D"), "Deactivate");
        IRenderedComponent<CommandBar> bar = Render<CommandBar>(parameters => parameters
            .Add(p => p.Label, "Pat Doe")
            .Add(p => p.ChildContent, (RenderFragment)(builder =>
            {
                // Builder sequence numbers run from 0 to 8 without repeating within this fragment.
                // The first button carries the shortcut that the legend should list. The second
                // carries only a disabled reason.
                builder.OpenComponent<Button>(0);
                builder.AddComponentParameter(1, nameof(Button.Kind), ButtonKind.Secondary);
                builder.AddComponentParameter(2, nameof(Button.Shortcut), shortcut);
                builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { }));
                builder.AddComponentParameter(4, nameof(Button.ChildContent), (RenderFragment)(words => words.AddContent(0, "Deactivate")));
                builder.CloseComponent();
                builder.OpenComponent<Button>(5);
                builder.AddComponentParameter(6, nameof(Button.Kind), ButtonKind.Destructive);
                builder.AddComponentParameter(7, nameof(Button.DisabledReason), "Pat holds the last administration.");
                builder.AddComponentParameter(8, nameof(Button.ChildContent), (RenderFragment)(words => words.AddContent(0, "Delete")));
                builder.CloseComponent();
            })));

        // Only the button given a DisabledReason is expected to carry the reasoned mark; the
        // shortcut button must not add a second one.
        Assert.Single(bar.FindAll(".misadex-btn-reasoned--mark"));
        // The legend opens the page help, and the shortcut's description is then expected in the
        // host's shortcut list.
        bar.Find(".command-bar__legend").Click();

        Assert.Contains("Deactivate", dialogues.Find(".page-help__shortcuts").TextContent);
    }
}
