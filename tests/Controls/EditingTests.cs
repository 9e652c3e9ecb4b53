/*
 * Checks editing: EditablePanel switching between reading and editing over an EditedRecord,
 * SaveActions undoing changes, and UnsavedChanges asking before navigation leaves. The record
 * compares its current copy with a clone to know whether anything changed, and ReadsStored lets
 * Edit check the stored record first. Messages from deleted or changed records appear in
 * MessageHost.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Bunit.TestDoubles;
using Microsoft.Extensions.DependencyInjection;
using Misadex.Web.Components;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Fields;
using Misadex.Web.Components.Messages;

namespace Misadex.Tests.Controls;

public sealed class EditingTests : PageContext
{
    private sealed class Person
    {
        public string Name { get; set; } = "";
    }

    /// <summary>
    /// The clone function gives the record a copy to compare and revert to; Member names the value
    /// whose change is tracked.
    /// </summary>
    private readonly EditedRecord<Person> record = new EditedRecord<Person>(new Person { Name = "Pat" }, person => new Person { Name = person.Name })
        .Member("Name", person => person.Name);

    /// <summary>
    /// Counts saves per test, as each test has its own instance.
    /// </summary>
    private int saves;

    /// <summary>
    /// Registers the message services that MessageHost and the panel's notices use.
    /// </summary>
    public EditingTests() : base(services => services.AddMessages())
    {
    }

    private IRenderedComponent<EditablePanel> Panel() => Render<EditablePanel>(parameters => parameters
        .Add(p => p.Title, "Person")
        .Add(p => p.Level, 2)
        .Add(p => p.Edited, record)
        .Add(p => p.OnSave, () => saves++)
        .Add(p => p.ChildContent, "fields"));

    /// <summary>
    /// Throws unless exactly one button's text contains the words.
    /// </summary>
    private static AngleSharp.Dom.IElement ButtonSaying(IRenderedComponent<EditablePanel> panel, string words) =>
        panel.FindAll("button").Single(button => button.TextContent.Contains(words));

    [Fact]
    public void An_editable_panel_edits_and_saves_once_something_changed()
    {
        IRenderedComponent<EditablePanel> panel = Panel();

        ButtonSaying(panel, "Edit").Click();
        // Nothing has changed yet, so Save is refused with a reason.
        Assert.Equal("true", ButtonSaying(panel, "Save").GetAttribute("aria-disabled"));

        record.Current.Name = "Pat Doe";
        // Changing the record does not re-render by itself, so the panel is rendered again to see
        // it.
        panel.Render();
        ButtonSaying(panel, "Save").Click();

        Assert.Equal(1, saves);
        // The save handler here only counts, so the record still differs from its copy and the
        // unsaved note stays.
        Assert.Contains("Not saved", panel.Find(".edit-actions__unsaved").TextContent);
    }

    [Fact]
    public void Cancel_puts_the_draft_back_and_leaves_editing()
    {
        IRenderedComponent<EditablePanel> panel = Panel();
        ButtonSaying(panel, "Edit").Click();
        record.Current.Name = "Pat Doe";

        ButtonSaying(panel, "Cancel").Click();

        // Cancel puts back the name from the copy.
        Assert.Equal("Pat", record.Current.Name);
        // One Edit button again means the panel is back to reading.
        Assert.Single(panel.FindAll("button"), button => button.TextContent.Contains("Edit"));
        Assert.Equal(0, saves);
    }

    [Fact]
    public void Edit_reads_the_stored_record_first_and_stays_reading_where_it_was_deleted()
    {
        // The stored record reads as missing, so Edit finds it deleted.
        record.ReadsStored(_ => Task.FromResult<long?>(null), _ => Task.FromResult<Person?>(null), _ => 1);
        IRenderedComponent<MessageHost> messages = Render<MessageHost>();
        IRenderedComponent<EditablePanel> panel = Panel();

        ButtonSaying(panel, "Edit").Click();
        // The second press finds the panel still reading; the host still shows one failure
        // message.
        ButtonSaying(panel, "Edit").Click();

        Assert.Equal(["This record was deleted by someone else before you could edit it."], messages.FindAll(".misadex-failure-message .misadex-message__message").Select(failure => failure.TextContent));
        Assert.DoesNotContain(panel.FindAll("button"), button => button.TextContent.Contains("Save"));
    }

    [Fact]
    public void Edit_on_a_record_changed_meanwhile_reads_it_again_and_says_so()
    {
        var readAgain = 0;
        // The stored version is 2 while the current copy gives 1, so Edit reads the stored record
        // again.
        record.ReadsStored(_ => Task.FromResult<long?>(2), _ => Task.FromResult<Person?>(new Person { Name = "Pat Ng" }), person => person.Name == "Pat" ? 1 : 2);
        IRenderedComponent<MessageHost> messages = Render<MessageHost>();
        IRenderedComponent<EditablePanel> panel = Render<EditablePanel>(parameters => parameters
            .Add(p => p.Title, "Person")
            .Add(p => p.Level, 2)
            .Add(p => p.Edited, record)
            .Add(p => p.OnReadAgain, () => readAgain++)
            .Add(p => p.ChildContent, "fields"));

        ButtonSaying(panel, "Edit").Click();

        // The current copy is replaced by the one read.
        Assert.Equal("Pat Ng", record.Current.Name);
        Assert.Equal(1, readAgain);
        Assert.Contains("This record was changed by someone else. It has been read again: check it before you edit.", messages.Find(".misadex-toast").TextContent);
        // Editing still begins after the record was read again.
        Assert.Contains(panel.FindAll("button"), button => button.TextContent.Contains("Save"));
    }

    [Fact]
    public void Save_actions_undo_the_changes_and_say_so()
    {
        IRenderedComponent<SaveActions> actions = Render<SaveActions>(parameters => parameters
            .Add(p => p.Edited, record)
            .Add(p => p.OnUndo, () => record.Revert())
            .Add(p => p.OnSave, () => saves++));
        Assert.Equal("true", actions.FindAll("button").Single(button => button.TextContent.Contains("Save")).GetAttribute("aria-disabled"));

        record.Current.Name = "Pat Doe";
        actions.Render();
        actions.FindAll("button").Single(button => button.TextContent.Contains("Undo changes")).Click();

        Assert.Equal("Pat", record.Current.Name);
        // The undo is also announced in words.
        Assert.Equal("Changes undone", actions.Find(".field-announcement").TextContent);
    }

    [Theory]
    [InlineData(0, NavigationState.Prevented, "http://localhost/")]
    [InlineData(1, NavigationState.Succeeded, "http://localhost/elsewhere")]
    public async Task Leaving_with_unsaved_changes_asks_first_and_goes_only_when_told(int answer, NavigationState settled, string address)
    {
        NavigationManager navigation = Services.GetRequiredService<NavigationManager>();
        // Unsaved changes with WarnOnLeave make navigation stop and ask.
        IRenderedComponent<UnsavedChanges> unsaved = Render<UnsavedChanges>(parameters => parameters
            .Add(p => p.Changed, true)
            .Add(p => p.WarnOnLeave, true));

        navigation.NavigateTo("/elsewhere");
        // The dialog appears only once the navigation is intercepted.
        unsaved.WaitForElement("dialog");
        // The answer is taken in full before the browser reports the dialogue closed.
        await unsaved.FindAll("dialog button")[answer].ClickAsync(new MouseEventArgs());
        unsaved.Find("dialog").TriggerEvent("onclose", EventArgs.Empty);

        // The navigation settles off the renderer once the handler has answered; its history says when.
        var history = ((BunitNavigationManager)navigation).History;
        // Waits up to five seconds for the history entry and the address.
        Assert.True(SpinWait.SpinUntil(() => history.Count > 0 && navigation.Uri == address, TimeSpan.FromSeconds(5)));
        // One entry whose state tells whether the navigation was prevented or went ahead.
        Assert.Equal(settled, history.Single().State);
    }
}
