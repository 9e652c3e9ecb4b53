using System;
using System.Threading.Tasks;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Fields;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Dialogues;

/// <summary>
/// The frame a form dialogue wears: a caption, the body's inputs, a Delete where the caller gave
/// <see cref="OnDelete"/>, and Cancel / Save. Save first settles whatever values are still pending in the
/// dialogue (<see cref="Pending"/>) and then runs <see cref="OnSave"/>. A question before saving can be put
/// on it through <see cref="AskAsync"/>, and the caller awaits the person's answer.
/// </summary>
public sealed class DialogueForm : ComponentBase, IDialogueFrame, IAsyncDisposable
{
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";
    private const string OpenFormDialogue = "openFormDialogue";
    private const string CloseDialogue = "closeDialogue";

    /// <summary>
    /// Each instance gets its own id, so stacked dialogues do not share an aria-labelledby target.
    /// </summary>
    private readonly string titleId = $"misadex-dialogue-title-{Guid.NewGuid():N}";
    private ElementReference element;
    private ElementReference form;
    private IJSObjectReference? script;
    private bool opened;

    // A question before saving standing on this dialogue (at most one), whether the person confirmed it,
    // and the task its asker awaits. Disposing the dialogue answers an open question with "no".
    // Settling is true while Save is settling pending values.
    private SaveQuestion? question;
    private bool goOn;
    private TaskCompletionSource<bool>? answer;
    private bool settling;

    /// <summary>
    /// The host's open dialogue, handed down by the cascade, that this frame sits in; the host is what carries it.
    /// A body rendered on its own, outside the host, has no dialogue to attach to and fails.
    /// </summary>
    [CascadingParameter] private OpenDialogue? Dialogue { get; set; }

    /// <summary>Values in the dialogue that may still be pending; Save settles them before it runs.</summary>
    [CascadingParameter] private PendingValues? Pending { get; set; }

    /// <summary>The header's label: what this dialogue is for.</summary>
    [Parameter, EditorRequired] public string Title { get; set; } = default!;

    /// <summary>The dialogue's body: its inputs.</summary>
    [Parameter, EditorRequired] public RenderFragment ChildContent { get; set; } = default!;

    /// <summary>Save: runs when the form is submitted, after any pending values have settled.</summary>
    [Parameter, EditorRequired] public EventCallback OnSave { get; set; }

    /// <summary>
    /// Delete: runs when the person takes the Delete action. Omit it where this dialogue never offers a delete.
    /// </summary>
    [Parameter] public EventCallback OnDelete { get; set; }

    /// <summary>
    /// How a delete takes effect: <see cref="DeleteTakesEffect.OnLaterSave"/> offers a plain Delete button,
    /// and otherwise Delete asks for a confirmation of its own first.
    /// </summary>
    [Parameter] public DeleteTakesEffect DeleteTakesEffect { get; set; }

    /// <summary>
    /// What is being deleted, named in the Delete confirmation's question (<c>Dialogue.DeleteSubjectQuestion</c>),
    /// rather than the generic <c>Dialogue.DeleteQuestion</c>.
    /// </summary>
    [Parameter] public string? DeleteSubject { get; set; }

    /// <summary>True while something is saving, so the form cannot be sent twice.</summary>
    [Parameter] public bool Busy { get; set; }

    /// <summary>
    /// The Save button's words. Defaults to <c>Fields.Save</c> when omitted.
    /// </summary>
    [Parameter] public string? SaveLabel { get; set; }

    /// <summary>
    /// Save's icon. Defaults to <see cref="Glyph.Save"/>.
    /// </summary>
    [Parameter] public Glyph SaveGlyph { get; set; } = Glyph.Save;

    /// <summary>
    /// Wears the wider frame, for a body that needs more room.
    /// </summary>
    [Parameter] public bool Large { get; set; }

    /// <summary>
    /// Blank or whitespace subjects fall back to the generic question. A subject is trimmed, so "
    /// Invoice 7 " is named as "Invoice 7".
    /// </summary>
    private string DeleteQuestion => string.IsNullOrWhiteSpace(DeleteSubject)
        ? Text["Dialogue.DeleteQuestion"]
        : Text["Dialogue.DeleteSubjectQuestion", DeleteSubject.Trim()];

    private string SaveWords => string.IsNullOrWhiteSpace(SaveLabel) ? Text["Fields.Save"] : SaveLabel.Trim();

    private string ClassName => Large
        ? "misadex-dialogue misadex-dialogue--form misadex-dialogue--large"
        : "misadex-dialogue misadex-dialogue--form";

    [Inject] private IJSRuntime JavaScript { get; set; } = default!;
    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = default!;

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        // An open question is answered "no" before anything else, so an asker awaiting AskAsync is
        // never left hanging when the dialogue goes away, even where no script was ever loaded.
        Answer(false);
        if (script is null)
        {
            return;
        }

        try
        {
            await script.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // The circuit is already gone: the script dies with it.
        }
    }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        if (Dialogue is null)
        {
            throw new InvalidOperationException(
                "A DialogueForm stands in a dialogue: render it from the component DialogueService.OpenAsync opens.");
        }
        if (string.IsNullOrWhiteSpace(Title))
        {
            throw new InvalidOperationException("A dialogue says what it is for: give it a Title.");
        }

        // Attaching runs on every parameter set, not only the first, so the open dialogue always
        // has this frame.
        Dialogue.Attach(this);
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (opened || !RendererInfo.IsInteractive)
        {
            return;
        }

        opened = true;
        // Runs once per instance: opened is set before the awaits, so a render arriving while the
        // import is still pending does not open the dialogue a second time. Prerendering never
        // reaches here, because there is no browser to call.
        script ??= await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
        await script.InvokeVoidAsync(OpenFormDialogue, element, form);
    }

    /// <inheritdoc />
    async Task<bool> IDialogueFrame.CloseElementAsync() => await CloseElementAsync();

    internal async Task<bool> CloseElementAsync()
    {
        // False tells the caller nothing was closed in the browser, either because the dialogue
        // never opened there or the script never loaded.
        if (!opened || script is null)
        {
            return false;
        }

        await script.InvokeVoidAsync(CloseDialogue, element);
        return true;
    }

    internal Task<bool> AskAsync(SaveQuestion asked)
    {
        ArgumentNullException.ThrowIfNull(asked);
        if (string.IsNullOrWhiteSpace(asked.Question))
        {
            throw new InvalidOperationException("A question before saving asks something: give it a Question.");
        }
        if (string.IsNullOrWhiteSpace(asked.Body))
        {
            throw new InvalidOperationException(
                "A question that takes the screen says what a person needs in order to answer: give it a Body.");
        }
        // Only one question may stand at a time, because goOn and answer hold the state of a
        // single question.
        if (question is not null)
        {
            throw new InvalidOperationException(
                "A question before saving is standing already: await its answer before asking another.");
        }

        question = asked;
        // A fresh question starts unconfirmed; only QuestionConfirmed can turn it into a "yes".
        goOn = false;
        // Continuations run asynchronously, so the asker's code after the await does not run
        // inside QuestionClosed while this component is still handling the close event.
        answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        StateHasChanged();
        return answer.Task;
    }

    private Task CancelAsync() => Dialogue?.CancelAsync() ?? Task.CompletedTask;

    private async Task SaveAsync()
    {
        // Save is ignored while the caller reports it busy, while a question is waiting for an
        // answer, or while an earlier Save is still settling, so one submit never runs OnSave
        // twice.
        if (Busy || question is not null || settling)
        {
            return;
        }

        // Every value still pending anywhere in this dialogue is settled first; with nothing pending this
        // does nothing and Save runs at once.
        if (Pending?.IsAnyBehind ?? false)
        {
            // The render before the await shows the busy glyph, the Saving words and a disabled
            // Save button while values are being settled.
            settling = true;
            StateHasChanged();
            try
            {
                await Pending.SettleAsync();
            }
            finally
            {
                // Cleared even when settling throws, so Save does not stay disabled. A failure
                // still propagates, and OnSave does not run.
                settling = false;
            }
        }

        await OnSave.InvokeAsync();
    }

    private void ElementClosed() => Dialogue?.ElementClosed();

    /// <summary>
    /// Confirming only records the choice. The answer is delivered when the question dialogue
    /// reports it has closed, so the asker resumes after the question has left the screen.
    /// </summary>
    private void QuestionConfirmed() => goOn = true;

    private void QuestionClosed()
    {
        // The question is cleared before answering, so an asker that asks again straight after the
        // await finds no question standing.
        question = null;
        Answer(goOn);
    }

    private void Answer(bool saving)
    {
        // The task is taken and cleared before its result is set, so a second call, from close and
        // then dispose, delivers nothing more; TrySetResult would also ignore it.
        var asked = answer;
        answer = null;
        goOn = false;
        asked?.TrySetResult(saving);
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "dialog");
        builder.AddAttribute(1, "class", ClassName);
        // Closing the element from the browser, for example with Escape, is routed to the open
        // dialogue, so the host learns of it the same way it does for a button.
        builder.AddAttribute(2, "onclose", EventCallback.Factory.Create<EventArgs>(this, ElementClosed));
        builder.AddAttribute(3, "data-busy", Busy);
        builder.AddAttribute(4, "aria-labelledby", titleId);
        builder.AddAttribute(5, "tabindex", "-1");
        builder.AddElementReferenceCapture(6, value => element = value);

        builder.OpenElement(7, "form");
        builder.AddAttribute(8, "class", "misadex-dialogue__form");
        builder.AddAttribute(9, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, SaveAsync));
        // Browser validation is turned off, so submit always reaches SaveAsync, and the fields
        // report their own errors.
        builder.AddAttribute(10, "novalidate");
        builder.AddElementReferenceCapture(11, value => form = value);

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "misadex-dialogue__header");
        builder.OpenElement(14, "p");
        builder.AddAttribute(15, "class", "misadex-dialogue__title");
        builder.AddAttribute(16, "id", titleId);
        builder.AddContent(17, Title);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "misadex-dialogue__body");
        builder.AddContent(20, ChildContent);
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "misadex-dialogue__footer");
        // Delete is shown only when the caller supplied a handler. OnLaterSave gets a plain
        // button, because nothing takes effect until the form is saved.
        if (OnDelete.HasDelegate)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "misadex-dialogue__footer-start");
            if (DeleteTakesEffect == DeleteTakesEffect.OnLaterSave)
            {
                builder.OpenComponent<Button>(25);
                builder.AddComponentParameter(26, "Kind", (ButtonKind?)ButtonKind.Destructive);
                builder.AddComponentParameter(27, "Glyph", (Glyph?)Glyph.Delete);
                builder.AddComponentParameter(28, "type", "button");
                builder.AddComponentParameter(29, "Disabled", Busy);
                builder.AddComponentParameter(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDelete));
                builder.AddComponentParameter(31, "ChildContent",
                    (RenderFragment)(content => content.AddContent(0, Text["Dialogue.Delete"].Value)));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<ConfirmedActionDialogue>(32);
                builder.AddComponentParameter(33, "Kind", (ButtonKind?)ButtonKind.Destructive);
                builder.AddComponentParameter(34, "Glyph", (Glyph?)Glyph.Delete);
                builder.AddComponentParameter(35, "Disabled", Busy);
                builder.AddComponentParameter(36, "Label", Text["Dialogue.Delete"].Value);
                builder.AddComponentParameter(37, "Question", DeleteQuestion);
                builder.AddComponentParameter(38, "ConfirmLabel", Text["Dialogue.DeleteConfirm"].Value);
                builder.AddComponentParameter(39, "CloseLabel", Text["Dialogue.DeleteNotNow"].Value);
                builder.AddComponentParameter(40, "OnConfirm", EventCallback.Factory.Create(this, OnDelete));
                builder.AddComponentParameter(41, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(0, "p");
                    content.AddContent(1, Text["Dialogue.DeleteBody"].Value);
                    content.CloseElement();
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "misadex-dialogue__footer-end");

        builder.OpenComponent<Button>(44);
        builder.AddComponentParameter(45, "Kind", (ButtonKind?)ButtonKind.Cancel);
        builder.AddComponentParameter(46, "Glyph", (Glyph?)Glyph.Cancel);
        builder.AddComponentParameter(47, "type", "button");
        builder.AddComponentParameter(48, "Disabled", Busy);
        builder.AddComponentParameter(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
        builder.AddComponentParameter(50, "ChildContent",
            (RenderFragment)(content => content.AddContent(0, Text["Fields.Cancel"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<Button>(51);
        builder.AddComponentParameter(52, "Kind", (ButtonKind?)ButtonKind.Primary);
        // Settling swaps the glyph and words and disables the button, on top of the caller's Busy.
        builder.AddComponentParameter(53, "Glyph", (Glyph?)(settling ? Glyph.Busy : SaveGlyph));
        builder.AddComponentParameter(54, "type", "submit");
        builder.AddComponentParameter(55, "Disabled", Busy || settling);
        builder.AddComponentParameter(56, "aria-busy", settling ? "true" : null);
        builder.AddComponentParameter(57, "aria-keyshortcuts", EditActions.SaveKeys);
        builder.AddComponentParameter(58, "ChildContent",
            (RenderFragment)(content => content.AddContent(0, settling ? Text["Fields.Saving"].Value : SaveWords)));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The question dialogue is always rendered and toggled with Asking, so AskAsync only has
        // to set state and render again.
        builder.OpenComponent<QuestionDialogue>(59);
        builder.AddComponentParameter(60, "Asking", question is not null);
        builder.AddComponentParameter(61, "Question", question?.Question);
        builder.AddComponentParameter(62, "CloseLabel", Text["Dialogue.SaveNotNow"].Value);
        builder.AddComponentParameter(63, "ConfirmLabel", question?.ConfirmLabel ?? Text["Dialogue.SaveConfirm"].Value);
        builder.AddComponentParameter(64, "Kind", (ButtonKind?)ButtonKind.Primary);
        builder.AddComponentParameter(65, "Glyph", (Glyph?)Glyph.Save);
        builder.AddComponentParameter(66, "Disabled", Busy);
        builder.AddComponentParameter(67, "OnConfirm", EventCallback.Factory.Create(this, QuestionConfirmed));
        builder.AddComponentParameter(68, "OnClosed", EventCallback.Factory.Create(this, QuestionClosed));
        builder.AddComponentParameter(69, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(0, "p");
            content.AddContent(1, question?.Body);
            content.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
