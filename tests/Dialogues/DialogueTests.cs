/*
 * Opens dialogues through DialogueService into the DialogueHost rendered in the constructor, and
 * checks the result each one hands back. The result task only completes after the dialog's close
 * event, which BrowserCloses fires. Each test therefore performs an action (save, cancel or
 * delete) first, then fires the close event, and only then awaits. It also checks that navigating
 * away cancels every open dialogue and that opening fails without a host.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Misadex.Web.Components;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Dialogues;

namespace Misadex.Tests.Dialogues;

public sealed class DialogueTests : PageContext
{
    private readonly IRenderedComponent<DialogueHost> host;

    /// <summary>
    /// AddDialogues registers the dialogue services through the base constructor before the host is
    /// rendered.
    /// </summary>
    public DialogueTests() : base(services => services.AddDialogues()) => host = Render<DialogueHost>();

    private DialogueService Dialogues => Services.GetRequiredService<DialogueService>();

    /// <summary>
    /// OpenAsync is called through the host's dispatcher. The dialogue's own result task is
    /// captured in the closure and returned. The task returned by InvokeAsync is not awaited.
    /// </summary>
    private Task<DialogueResult<string>> Open()
    {
        Task<DialogueResult<string>> result = null!;
        // The dictionary supplies NameForm's Name parameter as the starting value.
        host.InvokeAsync(() => result = Dialogues.OpenAsync<NameForm, string>(new() { ["Name"] = "Pat" }));
        return result;
    }

    /// <summary>The browser's close event, which the script's closeDialogue fires.</summary>
    private void BrowserCloses() => host.Find("dialog").TriggerEvent("onclose", EventArgs.Empty);

    [Fact]
    public async Task A_saved_dialogue_hands_back_what_was_entered()
    {
        Task<DialogueResult<string>> result = Open();

        host.Find("#name").Change("Pat Doe");
        host.Find("form").Submit();
        BrowserCloses();

        DialogueResult<string> saved = await result;
        Assert.True(saved.IsSaved);
        Assert.Equal("Pat Doe", saved.Value);
        // Once closed, the dialog element is removed from the host.
        Assert.Empty(host.FindAll("dialog"));
    }

    [Fact]
    public async Task A_cancelled_dialogue_leaves_no_value()
    {
        Task<DialogueResult<string>> result = Open();

        host.Find("#name").Change("Pat Doe");
        // Single picks the footer button labelled Cancel and fails if there is not exactly one.
        host.FindAll(".misadex-dialogue__footer button").Single(button => button.TextContent.Contains("Cancel")).Click();
        BrowserCloses();

        DialogueResult<string> cancelled = await result;
        Assert.True(cancelled.IsCancelled);
        Assert.Null(cancelled.Value);
    }

    [Fact]
    public async Task A_deleted_dialogue_says_so_without_a_value()
    {
        Task<DialogueResult<string>> result = Open();

        // The button at the start of the footer is the delete action, which yields a deleted
        // result with no value.
        host.Find(".misadex-dialogue__footer-start button").Click();
        BrowserCloses();

        DialogueResult<string> deleted = await result;
        Assert.True(deleted.IsDeleted);
        Assert.Null(deleted.Value);
    }

    [Fact]
    public async Task Leaving_the_page_cancels_every_standing_dialogue()
    {
        Task<DialogueResult<string>> first = Open();
        Task<DialogueResult<string>> second = Open();

        // Navigating away is expected to cancel both open dialogues. Their close events are still
        // fired so that the result tasks can complete.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/elsewhere");
        foreach (var dialogue in host.FindAll("dialog"))
        {
            dialogue.TriggerEvent("onclose", EventArgs.Empty);
        }

        Assert.True((await first).IsCancelled && (await second).IsCancelled);
    }

    [Fact]
    public async Task A_dialogue_opened_where_no_host_is_rendered_fails_at_once()
    {
        // Disposing all rendered components removes the host.
        await DisposeComponentsAsync();

        // The call must throw directly rather than return a faulted task; discarding the task
        // inside the lambda lets Assert.Throws see that.
        Assert.Throws<InvalidOperationException>(() => { _ = Dialogues.OpenAsync<NameForm, string>(); });
    }

    [Fact]
    public void Page_help_shows_the_pages_help_and_article_in_a_view()
    {
        // PageHelp shows its view in the same host; its title is "Help" and a footer button closes
        // it.
        PageHelp help = Services.GetRequiredService<PageHelp>();

        host.InvokeAsync(() => help.ShowAsync());

        Assert.Equal("Help", host.Find(".misadex-dialogue__title").TextContent);
        host.Find(".misadex-dialogue__footer button").Click();
        BrowserCloses();
        Assert.Empty(host.FindAll("dialog"));
    }
}
