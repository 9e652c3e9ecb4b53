using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Dialogues;

/// <summary>
///     A dialogue standing over the page, and how it ends. The part not typed by the dialogue's
///     result type lets the host render and close it without knowing that type.
/// </summary>
/// <remarks>
/// A dialogue's content stands within its frame only while the browser has it up: whatever it has
/// not recorded by the time the element closes ends as cancelled.
/// </remarks>
public abstract class OpenDialogue
{
    /// <summary>
    /// Told when the dialogue settles, so its owner can stop showing it.
    /// </summary>
    private readonly Action<OpenDialogue> closed;

    private IDialogueFrame? frame;
    /// <summary>
    /// Set as soon as a close starts, so a second close, or a question, arriving while the browser
    /// is closing the element is turned away.
    /// </summary>
    private bool closing;

    private protected OpenDialogue(Type content, IReadOnlyDictionary<string, object?>? parameters,
        Action<OpenDialogue> closed)
    {
        Content = content;
        Parameters = parameters;
        this.closed = closed;
    }

    private protected abstract void Complete();

    private protected abstract void Cancelled();

    private protected abstract void Deleted();

    internal Type Content { get; }

    internal IReadOnlyDictionary<string, object?>? Parameters { get; }

    /// <summary>
    ///     Whether the dialogue has closed for good: settled one way or other, from the browser or
    ///     the dialogue itself.
    /// </summary>
    public bool IsClosed { get; private set; }

    internal abstract void RenderContent(RenderTreeBuilder builder);

    /// <summary>
    ///     Cancels the dialogue: it ends without a value and its element is closed. Cancelling a
    ///     dialogue that is closed or closing does nothing.
    /// </summary>
    public Task CancelAsync()
        => CloseAsync(Cancelled);

    /// <summary>
    ///     Closes it as having been deleted. A dialogue that is closed or closing does nothing.
    /// </summary>
    public Task CloseAsDeletedAsync()
        => CloseAsync(Deleted);

    /// <remarks>
    /// Called once the browser reports the element closed, or directly when there is no element to
    /// close.
    /// </remarks>
    internal void ElementClosed()
    {
        // The browser's close event and a direct settle can both arrive; only the first completes
        // the dialogue and calls back.
        if (IsClosed)
        {
            return; // Already settled.
        }

        IsClosed = true;
        Complete();
        closed(this);
    }

    private protected async Task CloseAsync(Action record)
    {
        if (IsClosed || closing)
        {
            return;
        }

        closing = true;
        // The outcome is recorded before the element is asked to close, because the close event
        // may settle the dialogue straight away.
        record();
        // When the element closes, the browser's close event calls ElementClosed, so it is not
        // called again here.
        if (frame is null || !await frame.CloseElementAsync())
        {
            // No element open to close: settle here.
            ElementClosed();
        }
    }

    /// <summary>
    ///     Asks a question of its reader over the dialogue, before the dialogue accepts what the
    ///     reader has entered. Only over a form, and so only over a dialogue for changing something.
    /// </summary>
    /// <returns>
    ///     Whether the reader assents; <c>false</c> as well once the dialogue is closed or closing.
    /// </returns>
    /// <exception cref="InvalidOperationException">
    ///     When the dialogue stands over no form to ask over: its content does not fill one.
    /// </exception>
    public Task<bool> AskAsync(SaveQuestion question)
    {
        ArgumentNullException.ThrowIfNull(question);

        // Once the dialogue is closed or closing, there is nothing for an answer to come to.
        if (IsClosed || closing)
        {
            return Task.FromResult(false);
        }

        // Only a DialogueForm frame can put a question; a DialogueView frame cannot.
        if (frame is not DialogueForm dialogueForm)
        {
            throw new InvalidOperationException(
                "A question before saving is asked over a form: the dialogue's content renders a DialogueForm.");
        }

        return dialogueForm.AskAsync(question);
    }

    internal void Attach(IDialogueFrame frame)
    {
        this.frame = frame;
    }
}

/// <inheritdoc/>
/// <remarks>
/// Settles with a value only when its content reported it saved with one; otherwise it settles as
/// deleted or cancelled.
/// </remarks>
public sealed class OpenDialogue<TResult> : OpenDialogue
{
    /// <summary>
    /// Continuations run asynchronously, so whoever awaits the answer does not run inside the close
    /// event's handler.
    /// </summary>
    private readonly TaskCompletionSource<DialogueResult<TResult>> answer
        = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// Stays null unless one of the close methods records an outcome, so an element closed by the
    /// browser alone settles as cancelled.
    /// </summary>
    private DialogueResult<TResult>? recorded;

    internal OpenDialogue(Type content, IReadOnlyDictionary<string, object?>? parameters,
        Action<OpenDialogue> closed) : base(content, parameters, closed)
    {
    }

    internal Task<DialogueResult<TResult>> Answer
        => answer.Task;

    /// <summary>
    ///     Closes it as having been saved with a value, settling the dialogue's task with that
    ///     value. A dialogue that is closed or closing does nothing.
    /// </summary>
    public Task CloseAsSavedAsync(TResult value)
        => CloseAsync(() => recorded = DialogueResult<TResult>.Saved(value));

    internal override void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<OpenDialogue<TResult>>>(0);
        builder.AddComponentParameter(1, nameof(CascadingValue<OpenDialogue<TResult>>.Value), this);
        // IsFixed holds because the same instance lasts for the dialogue's whole life, so nothing
        // below has to subscribe for changes.
        builder.AddComponentParameter(2, nameof(CascadingValue<OpenDialogue<TResult>>.IsFixed), true);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent(0, Content);
            if (Parameters is not null)
            {
                foreach (var (name, value) in Parameters)
                {
                    // The sequence number is the same for every parameter, which a component's
                    // attribute list allows.
                    content.AddComponentParameter(1, name, value);
                }
            }

            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// TrySetResult, so a second completion, if one ever arrived, does not throw.
    /// </summary>
    private protected override void Complete()
        => answer.TrySetResult(recorded ?? DialogueResult<TResult>.Cancelled);

    private protected override void Cancelled()
        => recorded = DialogueResult<TResult>.Cancelled;

    private protected override void Deleted()
        => recorded = DialogueResult<TResult>.Deleted;
}
