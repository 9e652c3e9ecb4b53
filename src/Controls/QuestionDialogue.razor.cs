using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
namespace Misadex.Web.Components.Controls;

/// <summary>
/// Asks a question of the operator and offers two answers.
/// </summary>
public sealed class QuestionDialogue : ComponentBase, System.IAsyncDisposable
{
    /// <summary>
    /// The ES module that opens and closes a <c>&lt;dialog&gt;</c>.
    /// </summary>
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    /// <summary>
    /// Opens a <c>&lt;dialog&gt;</c> as a modal.
    /// </summary>
    private const string OpenDialogue = "openDialogue";

    /// <summary>
    /// Closes a <c>&lt;dialog&gt;</c>.
    /// </summary>
    private const string CloseDialogue = "closeDialogue";

    /// <summary>
    /// The id the question is drawn under, which names the dialogue.
    /// </summary>
    private readonly string questionId = $"misadex-dialogue-question-{System.Guid.NewGuid():N}";

    /// <summary>
    /// The id the body is drawn under, which describes the dialogue.
    /// </summary>
    private readonly string bodyId = $"misadex-dialogue-body-{System.Guid.NewGuid():N}";

    /// <summary>
    /// The dialogue, held to be opened and closed.
    /// </summary>
    private ElementReference element;

    /// <summary>
    /// The module that drives switching the dialogue, read once on the way in.
    /// </summary>
    private IJSObjectReference? script;

    /// <summary>
    /// Whether the question has been put to the dialogue.
    /// </summary>
    private bool asked;

    /// <summary>
    /// Whether the dialogue is standing — which needs the module it is opened through.
    /// </summary>
    private bool standing;

    /// <summary>
    /// Whether the operator has answered while <see cref="Asking"/> is still true.
    /// </summary>
    private bool answered;

    /// <summary>
    /// Where the browser is reached, through the module that knows how to open and close a
    /// <c>&lt;dialog&gt;</c>.
    /// </summary>
    [Inject]
    private IJSRuntime JavaScript { get; set; } = default!;

    /// <summary>
    /// Whether the operator is being asked.
    /// </summary>
    [Parameter]
    public bool Asking { get; set; }

    /// <summary>
    /// The question, drawn above what the dialogue holds.
    /// </summary>
    [Parameter, EditorRequired]
    public string Question { get; set; } = null!;

    /// <summary>
    /// The dialogue's body: why the question is asked and what each answer decides.
    /// </summary>
    [Parameter, EditorRequired]
    public RenderFragment ChildContent { get; set; } = null!;

    /// <summary>
    /// What the closing button says: whatever the question is, the way out — no decision made,
    /// nothing done.
    /// </summary>
    [Parameter, EditorRequired]
    public string CloseLabel { get; set; } = null!;

    /// <summary>
    /// What the confirming button says.
    /// </summary>
    [Parameter, EditorRequired]
    public string ConfirmLabel { get; set; } = null!;

    /// <summary>
    /// The kind of the confirming button, which carries the stakes of what it does.
    /// </summary>
    [Parameter, EditorRequired]
    public ButtonKind? Kind { get; set; }

    /// <summary>
    /// What is drawn inside the confirming button, before its words.
    /// </summary>
    [Parameter]
    public Glyph? Glyph { get; set; }

    /// <summary>
    /// Whether the buttons are switched off.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// What happens when the operator confirms.
    /// </summary>
    [Parameter]
    public EventCallback OnConfirm { get; set; }

    /// <summary>
    /// What happens when the dialogue closes — by closing at once, by confirming, or by the host
    /// taking the question away.
    /// </summary>
    [Parameter]
    public EventCallback OnClosed { get; set; }

    /// <summary>
    /// Asked and not yet answered.
    /// </summary>
    private bool Wanted
    {
        get { return Asking && !answered; }
    }

    /// <summary>
    /// Lets go of the module. Never fails: a circuit that has gone has taken the page down.
    /// </summary>
    /// <returns>The hand-back.</returns>
    public async System.Threading.Tasks.ValueTask DisposeAsync()
    {
        // Nothing was imported if the dialogue was never asked, or the page never became
        // interactive.
        if (script is null) return;

        try
        {
            await script.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // The page is taken down: there is no connection left to tell.
        }
    }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // Once the host lets the question go, the next time Asking turns true counts as a fresh
        // question.
        if (!Asking) answered = false;
    }

    /// <inheritdoc />
    protected override async System.Threading.Tasks.Task OnAfterRenderAsync(bool firstRender)
    {
        // Prerendering has no browser to reach, so nothing is opened there. Acting only when the
        // shown state differs from Wanted keeps each render after the first from opening or
        // closing the dialogue again.
        if (!RendererInfo.IsInteractive || asked == Wanted) return;

        asked = Wanted;
        // The module is imported on the first change that needs it and kept until disposal, so
        // later openings reuse it.
        script ??= await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
        if (asked)
        {
            // Set before the call, so a close that arrives while the open is still in flight finds
            // the dialogue standing and clears it.
            standing = true;
            await script.InvokeVoidAsync(OpenDialogue, element);
        }
        else if (standing)
        {
            // The question is withdrawn while the dialogue stands — confirmed, or taken away
            // with Asking held false.
            await script.InvokeVoidAsync(CloseDialogue, element);
        }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The markup stays while the dialogue stands even after the question is withdrawn, so the
        // close call still has an element to act on and its close event can arrive.
        if (!Wanted && !standing) return;

        // What the dialogue holds sits under no table row's actions.
        builder.OpenComponent<CascadingValue<RowActionScope>>(0);
        // A null value cascaded as fixed hides any row action scope around the host, so buttons in
        // the dialogue do not bind to a table row.
        builder.AddComponentParameter(1, "Value", null);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)DrawDialogue);
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws the dialogue: the question, the body and the two answers.
    /// </summary>
    /// <param name="builder">Where the dialogue is drawn.</param>
    private void DrawDialogue(RenderTreeBuilder builder)
    {
        builder.OpenElement(4, "dialog");
        builder.AddAttribute(5, "class", "misadex-dialogue");
        // Every way out (the close button, confirming, the Escape key, or the host withdrawing)
        // ends in the browser's close event, so ClosedAsync is the one place the state is reset.
        builder.AddAttribute(6, "onclose", EventCallback.Factory.Create<System.EventArgs>(this, ClosedAsync));
        // Stopping propagation keeps this close from reaching an enclosing dialog's own close
        // handler.
        builder.AddEventStopPropagationAttribute(7, "onclose", true);
        builder.AddAttribute(8, "aria-labelledby", questionId);
        builder.AddAttribute(9, "aria-describedby", bodyId);
        builder.AddElementReferenceCapture(10, value => element = value);

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "misadex-dialogue__header");
        builder.OpenElement(13, "p");
        builder.AddAttribute(14, "class", "misadex-dialogue__question");
        builder.AddAttribute(15, "id", questionId);
        builder.AddContent(16, Question);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(17, "\n\n        ");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "misadex-dialogue__body");
        builder.AddAttribute(20, "id", bodyId);
        builder.AddContent(21, ChildContent);
        builder.CloseElement();
        builder.AddMarkupContent(22, "\n\n        ");

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "misadex-dialogue__footer misadex-dialogue__actions");

        builder.OpenComponent<Button>(25);
        builder.AddComponentParameter(26, "Kind", (ButtonKind?)ButtonKind.Neutral);
        builder.AddComponentParameter(27, "Glyph", (Icons.Glyph?)Icons.Glyph.NotNow);
        builder.AddComponentParameter(28, "Confirming", true);
        builder.AddComponentParameter(29, "type", "button");
        builder.AddComponentParameter(30, "Disabled", Disabled);
        builder.AddComponentParameter(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, WithdrawAsync));
        builder.AddAttribute(32, "ChildContent", (RenderFragment)(content => content.AddContent(33, CloseLabel)));
        builder.CloseComponent();
        builder.AddMarkupContent(34, "\n            ");

        builder.OpenComponent<Button>(35);
        builder.AddComponentParameter(36, "Kind", Kind);
        builder.AddComponentParameter(37, "Glyph", Glyph);
        builder.AddComponentParameter(38, "Confirming", true);
        builder.AddComponentParameter(39, "type", "button");
        builder.AddComponentParameter(40, "Disabled", Disabled);
        builder.AddComponentParameter(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmAsync));
        builder.AddAttribute(42, "ChildContent", (RenderFragment)(content => content.AddContent(43, ConfirmLabel)));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Closes with no decision made and nothing done — and says nothing about it.
    /// </summary>
    /// <returns>The hand-back.</returns>
    private async System.Threading.Tasks.Task WithdrawAsync()
    {
        // Before the module is loaded nothing has been opened, so there is nothing to close.
        if (script is not null) await script.InvokeVoidAsync(CloseDialogue, element);
    }

    /// <summary>
    /// Closes, then passes the confirmation on to the caller.
    /// </summary>
    /// <returns>The hand-back.</returns>
    private async System.Threading.Tasks.Task ConfirmAsync()
    {
        // The dialogue is closed before the caller hears of the confirmation, so whatever
        // OnConfirm does runs with the modal already going away.
        await WithdrawAsync();
        await OnConfirm.InvokeAsync();
    }

    /// <summary>
    /// Says the question closed and is done with it, whoever closed it.
    /// </summary>
    /// <returns>The hand-back.</returns>
    private async System.Threading.Tasks.Task ClosedAsync()
    {
        standing = false;

        // If Asking still holds, the host has not yet taken the question away — hold back until it does.
        asked = false;
        // While the host still holds Asking true, Wanted reads false from here on, so the dialogue
        // is not opened again on the next render. OnParametersSet clears this once Asking drops.
        answered = Asking;
        await OnClosed.InvokeAsync();
    }
}
