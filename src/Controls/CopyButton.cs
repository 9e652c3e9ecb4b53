namespace Misadex.Web.Components.Controls;

using System;
using System.Threading;
using System.Threading.Tasks;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

/// <summary>
/// A button that puts a value on the clipboard and <em>says so</em>: the button itself changes, with words and the <see cref="Glyph.Copied">tick</see>, after the Browser has taken the value.
/// The script hands back a <em>said</em> — <c>"copied"</c>, <c>"refused"</c> or <c>"unavailable"</c> — and C# says the button's line: <em>Copied</em> with the
/// <see cref="Glyph.Copied">tick</see>, or the words of a refusal or of an unavailable clipboard with the <see cref="Glyph.Failure">cross</see>. None reveal the value.
/// </summary>
/// <remarks>
/// <para>
/// The value is a <b>parameter</b>, not a slot: the script needs its <em>text</em>, and <see cref="ChildContent"/> is a fragment the script cannot copy because it is not text.
/// One thing is copied, so giving both a <see cref="Value"/> and a <see cref="FetchValue"/>, or neither, is a defect and says so. A value that has to be re-read at the press takes
/// the <see cref="FetchValue"/> delegate.
/// </para>
/// <para>
/// <see cref="FetchValue"/> is the one way the value is read <em>at the press</em>, so a value that changes after the render — a reveal's unmasking, a counter — is copied as it is
/// when the button is pressed. The button awaits the delegate inside its own handler.
/// </para>
/// <para>
/// The outcome's mark and words are one <c>role="status"</c> region beside the button. On a button with no words of its own the <see cref="Label"/> stands beside it, hidden from
/// assistive technology, which hears the button's own name instead.
/// </para>
/// </remarks>
public sealed class CopyButton : ComponentBase, IAsyncDisposable
{
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    /// <summary>How long the outcome is said before the button is the clipboard's own again. A test winds the clock with a fake <see cref="TimeProvider"/> rather than waiting.</summary>
    internal static readonly TimeSpan CopiedStands = TimeSpan.FromSeconds(2);

    private enum CopyOutcome { Copied, Refused, Unavailable }

    private readonly CancellationTokenSource gone = new();
    private ElementReference element;
    private IJSObjectReference? script;
    private CopyOutcome? said;
    private bool copying;
    private CancellationTokenSource? fade;

    /// <summary>A browser and an operating system provide this.</summary>
    [Inject]
    private IJSRuntime JavaScript { get; set; } = null!;

    /// <summary>The framework sets this.</summary>
    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <summary>
    /// The clock, for the words' standing. Injected rather than read from <see cref="TimeProvider.System"/>, so a test winds a fake clock instead
    /// of waiting out seconds.
    /// </summary>
    [Inject]
    private TimeProvider Time { get; set; } = null!;

    /// <summary>The value to put on the clipboard, read in full — a password, a key, a link. Give this <b>or</b> <see cref="FetchValue"/>, not both.</summary>
    [Parameter]
    public string? Value { get; set; }

    /// <summary>
    /// The value to put on the clipboard, <em>read at the press</em>. The delegate is awaited inside the button's own handler. Give this <b>or</b> <see cref="Value"/>, not both.
    /// </summary>
    [Parameter]
    public Func<CancellationToken, Task<string>>? FetchValue { get; set; }

    /// <summary>
    /// The whole button's name — <b>required</b> when <see cref="SymbolOnly"/> is <c>true</c>, a defect thrown before the first render if it is missing or blank. Say what
    /// <em>is</em> copied: a button with no words <em>is</em> its label.
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>
    /// A button with no words of its own, showing only its glyph. <see cref="Label"/> names the button, and stands beside it as text hidden from assistive technology.
    /// </summary>
    [Parameter]
    public bool SymbolOnly { get; set; }

    /// <summary>
    /// The button's words run one line in the space the column gives them. The copied <see cref="Value"/> is whole either way.
    /// </summary>
    [Parameter]
    public bool Truncate { get; set; }

    /// <summary>The button's words — "Copy the backup key". Without them the button says "Copy"; a symbol-only button shows none.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Told how the press went: given only once the Browser has taken the value.
    /// </summary>
    [Parameter]
    public EventCallback OnCopied { get; set; }

    private string? ClassName => SymbolOnly ? "copy-button copy-button--symbol" : "copy-button";

    /// <summary>The attribute an end-to-end test reads the button's saying by; dead to the eye.</summary>
    private string? SaidName => said switch
    {
        CopyOutcome.Copied => "copied",
        CopyOutcome.Refused => "refused",
        CopyOutcome.Unavailable => "unavailable",
        _ => null,
    };

    /// <summary>The button's glyph: the clipboard's own until something has happened, then the outcome's mark.</summary>
    private Glyph Mark => said is { } outcome ? MarkFor(outcome) : Glyph.Copy;

    /// <summary>The words' place — <see langword="null"/> on a symbol-only button, which has none.</summary>
    private RenderFragment? Words => SymbolOnly ? null
        : ChildContent is { } words ? words
        : builder => builder.AddContent(0, Text["Copy.Copy"].Value);

    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
        // Throws when both are missing or both are given, since the two nulls compare equal in
        // either case.
        if (Value is null == (FetchValue is null))
        {
            throw new InvalidOperationException(
                "A copy button copies one thing: give it a Value, or a FetchValue that reads the value at the press — one of the two.");
        }

        // A symbol-only button has no words of its own, so a missing or blank Label would leave it
        // with no accessible name.
        if (SymbolOnly && string.IsNullOrWhiteSpace(Label))
        {
            throw new InvalidOperationException(
                "A copy button with no words is named by its Label, which says what it copies: \"Copy the password for Online banking\".");
        }
    }

    /// <inheritdoc/>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // A prerender has no browser to run script in, so the module is imported only on the first
        // interactive render.
        if (firstRender && RendererInfo.IsInteractive)
        {
            // Both calls take the gone token, so disposal cancels an import or watch still in
            // flight.
            script = await JavaScript.InvokeAsync<IJSObjectReference>("import", gone.Token, Module);
            await script.InvokeVoidAsync("watchCopyButtons", gone.Token);
        }
    }

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", ClassName);
        // A null attribute value is left out of the markup, so data-said appears only while there
        // is an outcome.
        builder.AddAttribute(2, "data-said", SaidName);
        builder.AddElementReferenceCapture(3, reference => element = reference);

        builder.OpenComponent<Button>(4);
        builder.AddComponentParameter(5, "Kind", (ButtonKind?)ButtonKind.Neutral);
        builder.AddComponentParameter(6, "Glyph", (Glyph?)Mark);
        builder.AddComponentParameter(7, "Truncate", Truncate);
        builder.AddComponentParameter(8, "ChildContent", Words);
        // When Label is null no aria-label is rendered, and the button's words name it.
        builder.AddComponentParameter(9, "aria-label", Label);
        builder.AddComponentParameter(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyAsync));
        builder.CloseComponent();

        // The Label is shown for sighted readers but hidden from assistive technology, which
        // already hears it as the button's aria-label.
        if (SymbolOnly)
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "copy-button__name");
            builder.AddAttribute(13, "aria-hidden", "true");
            builder.AddContent(14, Label);
            builder.CloseElement();
        }

        // The status region is rendered even when it is empty, so the outcome is added to a live
        // region that already exists and is announced.
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "copy-button__said");
        builder.AddAttribute(17, "role", "status");
        if (said is { } outcome)
        {
            builder.OpenComponent<Icon>(18);
            builder.AddComponentParameter(19, "Glyph", MarkFor(outcome));
            builder.CloseComponent();
            builder.AddMarkupContent(20, "\n");
            builder.OpenElement(21, "span");
            builder.AddContent(22, WordsFor(outcome));
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Copies the value and <em>says</em> how it went: the value is read, the script is asked to write it, and its said is heard back. JSInterop has no <c>promise.catch</c>,
    /// so a <see cref="JSException"/> is caught <em>here</em> and becomes a refusal; a circuit that went, or a host that left, says nothing.
    /// </summary>
    private async Task CopyAsync()
    {
        // The flag is set before the first await, so a second press while the first is pending
        // returns here.
        if (copying) // a second press while the first is pending says it once; a held Enter repeats too
        {
            return;
        }

        copying = true;
        // Any pending fade is cancelled and disposed first, so an old timer cannot clear the
        // outcome this press is about to say.
        fade?.Cancel();
        fade?.Dispose();
        fade = null;
        said = null; // a fresh attempt says its own line, not its predecessor's

        try
        {
            // The value is read at the press, before anything is written.
            string? value = Value ?? await FetchValue!(gone.Token);

            // A press can land before the first-render import has finished, so the module is
            // imported here if it is not there yet.
            script ??= await JavaScript.InvokeAsync<IJSObjectReference>("import", gone.Token, Module);
            string outcome = await script.InvokeAsync<string>("copyText", gone.Token, element, value);
            // Any answer other than the two known words is said as a refusal.
            said = outcome switch { "copied" => CopyOutcome.Copied, "unavailable" => CopyOutcome.Unavailable, _ => CopyOutcome.Refused };
        }
        catch (JSException) // a page whose script did not answer is one that cannot copy, not one that crashed
        {
            said = CopyOutcome.Refused;
        }
        catch (JSDisconnectedException) // the circuit went while the click was in flight
        {
            // The circuit is gone, so there is no render left to change.
            return;
        }
        catch (OperationCanceledException) when (gone.IsCancellationRequested) // the host already left; there is no motion left to make
        {
            return;
        }
        finally
        {
            // This runs on the early returns too, so a cancelled or disconnected press never
            // leaves the button blocked.
            copying = false;
        }

        // A refused or unavailable outcome stays until the next press, because only a copy starts
        // the fade.
        if (said == CopyOutcome.Copied) // only a value that arrived is said so, and only once
        {
            // The fade token is linked to gone, so disposing the component also ends a pending
            // stand.
            fade = CancellationTokenSource.CreateLinkedTokenSource(gone.Token);
            _ = GoAfterAWhileAsync(fade.Token); // fire and forget: nothing awaits it
            // OnCopied is invoked only after the script has answered "copied".
            await OnCopied.InvokeAsync();
        }
    }

    /// <summary>The words stand for <see cref="CopiedStands"/>, then go — canceled the moment the next press lands.</summary>
    private async Task GoAfterAWhileAsync(CancellationToken cancellation)
    {
        try
        {
            // The delay runs on the injected clock, so a fake TimeProvider can end it without real
            // seconds passing.
            await Task.Delay(CopiedStands, Time, cancellation);
        }
        catch (OperationCanceledException) // the words were said again, or the circuit left; either way there is no motion left to make
        {
            return;
        }

        said = null; // the button is the clipboard's own again
        // The continuation may not run on the renderer's context, so the re-render is dispatched
        // through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    /// <inheritdoc/>
    public async ValueTask DisposeAsync()
    {
        // Cancelling `gone` ends a pending press and the pending stand.
        await gone.CancelAsync();
        // gone is disposed only after it has been cancelled, so waiting work sees the cancellation
        // first.
        gone.Dispose();
        fade?.Dispose();

        // The module reference exists only if an import finished.
        if (script is not null)
        {
            try
            {
                await script.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
        }
    }

    /// <summary>
    /// Refused and Unavailable share the cross and differ only in their words.
    /// </summary>
    private static Glyph MarkFor(CopyOutcome outcome) => outcome is CopyOutcome.Copied ? Glyph.Copied : Glyph.Failure;

    /// <summary>
    /// Any outcome other than Copied or Unavailable gets the refusal's words.
    /// </summary>
    private string WordsFor(CopyOutcome outcome) => outcome switch
    {
        CopyOutcome.Copied => Text["Copy.Copied"],
        CopyOutcome.Unavailable => Text["Copy.Unavailable"],
        _ => Text["Copy.Refused"],
    };
}
