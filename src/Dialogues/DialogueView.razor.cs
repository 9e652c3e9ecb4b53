using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Dialogues;

/// <summary>
///     A read-only dialogue: a <c>&lt;dialog&gt;</c> with its title in the header, its content
///     scrolling in the body, and its closing controls in the footer. It stands in a dialogue that
///     <c>DialogueService</c> opens, which fills in <see cref="ChildContent"/>.
/// </summary>
public sealed class DialogueView : ComponentBase, IDialogueFrame, IAsyncDisposable
{
    /// <summary>
    /// The module is imported once, on the first open, and kept until disposal.
    /// </summary>
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";
    private const string OpenViewDialogue = "openViewDialogue";
    private const string CloseDialogue = "closeDialogue";

    /// <summary>
    /// Unique per instance, so two dialogues standing at once never share an id for aria-labelledby
    /// to point at.
    /// </summary>
    private readonly string titleId = $"misadex-dialogue-title-{Guid.NewGuid():N}";

    private ElementReference element;
    private ElementReference body;
    private ElementReference footer;
    private IJSObjectReference? script;
    /// <summary>
    /// Guards the open call: later renders, including parameter changes, must not ask the browser
    /// to open the element again.
    /// </summary>
    private bool opened;

    [Inject]
    private IJSRuntime JavaScript { get; set; } = null!;

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    [CascadingParameter]
    private OpenDialogue? Dialogue { get; set; }

    /// <summary>
    ///     The dialogue's title: what the reader has opened it for. Names the dialogue to assistive
    ///     technology.
    /// </summary>
    [Parameter, EditorRequired] public string Title { get; set; } = null!;

    /// <summary>
    ///     The dialogue's content: the text it shows. Kept apart from <see cref="Actions"/> so that
    ///     scrolling a long text leaves its controls in place.
    /// </summary>
    [Parameter, EditorRequired] public RenderFragment ChildContent { get; set; } = null!;

    /// <summary>
    ///     The controls set at the end of the footer. Which controls those are is decided where the
    ///     dialogue is opened. A close control always comes after them; left out, the dialogue
    ///     offers nothing else to do.
    /// </summary>
    [Parameter] public RenderFragment? Actions { get; set; }

    /// <summary>
    ///     Whether this dialogue takes up as much room as it may, rather than only what its content
    ///     needs. For dialogues full of detail to read.
    /// </summary>
    [Parameter] public bool Large { get; set; }

    private string ClassName
        => Large ? "misadex-dialogue misadex-dialogue--view misadex-dialogue--large" : "misadex-dialogue misadex-dialogue--view";

    public async ValueTask DisposeAsync()
    {
        if (script is null)
        {
            return;
        }

        // The circuit may already be gone by the time the component is disposed.
        try
        {
            await script.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }
    }

    /// <summary>
    /// Runs on every parameter update, so the checks and the attach repeat each time; attaching the
    /// same frame again changes nothing.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Dialogue is null)
        {
            throw new InvalidOperationException(
                "A DialogueView stands in a dialogue: render it from the component DialogueService.ShowAsync opens.");
        }

        if (string.IsNullOrWhiteSpace(Title))
        {
            throw new InvalidOperationException("A dialogue says what it shows: give it a Title.");
        }

        // Lets the open dialogue close this element and ask questions over it; until this runs,
        // closing settles at once with no element to close.
        Dialogue.Attach(this);
    }

    /// <summary>
    /// Not gated on firstRender: during prerendering there is no browser, so the first interactive
    /// render is the one that opens it.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (opened || !RendererInfo.IsInteractive)
        {
            return; // Opened once, and only where there is a browser to open it in.
        }

        // Set before the awaits, so a render arriving while the import is pending does not open
        // the element a second time.
        opened = true;
        script ??= await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
        await script.InvokeVoidAsync(OpenViewDialogue, element, body, footer);
    }

    Task<bool> IDialogueFrame.CloseElementAsync()
        => CloseElementAsync();

    /// <remarks>
    /// `true` once the browser has been asked to close it; `false` if the dialogue was never opened.
    /// </remarks>
    internal async Task<bool> CloseElementAsync()
    {
        // Before the open call has run there is nothing in the browser to close; the caller then
        // settles the dialogue itself.
        if (!opened || script is null)
        {
            return false;
        }

        await script.InvokeVoidAsync(CloseDialogue, element);
        return true;
    }

    /// <summary>
    /// The close button cancels rather than closing the element directly, so the result is recorded
    /// as cancelled before the browser reports the close.
    /// </summary>
    private Task CloseAsync()
        => Dialogue?.CancelAsync() ?? Task.CompletedTask;

    /// <summary>
    /// The browser's close event, from the close call, the Escape key or anything else, is what
    /// finally settles the dialogue.
    /// </summary>
    private void ElementClosed()
        => Dialogue?.ElementClosed();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "dialog");
        builder.AddAttribute(1, "class", ClassName);
        builder.AddAttribute(2, "onclose", EventCallback.Factory.Create<EventArgs>(this, ElementClosed));
        builder.AddAttribute(3, "aria-labelledby", titleId);
        builder.AddElementReferenceCapture(4, value => element = value);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "misadex-dialogue__header");
        builder.OpenElement(7, "p");
        builder.AddAttribute(8, "class", "misadex-dialogue__title");
        builder.AddAttribute(9, "id", titleId);
        builder.AddContent(10, Title);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "misadex-dialogue__body");
        // The body is its own labelled region, so it can scroll apart from the header and footer.
        builder.AddAttribute(13, "aria-labelledby", titleId);
        builder.AddAttribute(14, "role", "region");
        builder.AddElementReferenceCapture(15, value => body = value);
        builder.AddContent(16, ChildContent);
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "misadex-dialogue__footer");
        builder.AddElementReferenceCapture(19, value => footer = value);
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "misadex-dialogue__footer-end");
        builder.AddContent(22, Actions);

        builder.OpenComponent<Button>(23);
        builder.AddComponentParameter(24, "Kind", ButtonKind.Neutral);
        builder.AddComponentParameter(25, "Glyph", Glyph.Close);
        builder.AddComponentParameter(26, "type", "button");
        // Marks the close control for the script, which is given the footer element.
        builder.AddComponentParameter(27, "data-misadex-close", true);
        builder.AddComponentParameter(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddComponentParameter(29, "ChildContent",
            (RenderFragment)(content => content.AddContent(30, Text["Dialogue.Close"])));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
