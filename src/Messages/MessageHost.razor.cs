namespace Misadex.Web.Components.Messages;

using System.Linq;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

/// <summary>
/// Shows the messages carried across a redirect and the ones raised on this page.
/// </summary>
public class MessageHost : ComponentBase, IDisposable
{
    /// <summary>The texts the messages are labelled with.</summary>
    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = default!;

    /// <summary>Carries a rendered message to the page that follows the redirect.</summary>
    [Inject] private CarriedMessages Carried { get; set; } = default!;

    /// <summary>Raises and dismisses failures for this page.</summary>
    [Inject] private FailureMessageService Failures { get; set; } = default!;

    /// <summary>Raises and takes back toasts for this page.</summary>
    [Inject] private ToastService Toasts { get; set; } = default!;

    /// <summary>The toasts now standing.</summary>
    private IReadOnlyList<StandingToast> shown = [];

    /// <summary>The failures now standing.</summary>
    private IReadOnlyList<StandingFailureMessage> failures = [];

    /// <summary>
    /// Whether this page renders once and never reloads, which decides how long a toast shows.
    ///
    /// A page that renders statically has no connection to report a dismissal over, so each toast goes
    /// after its own time – the client clock is the thing running. A page with an attached connection
    /// leaves that to the server clock: it keeps the toast up until it knows the user has seen it.
    /// </summary>
    private bool RendersStatically => !RendererInfo.IsInteractive && AssignedRenderMode == null;

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        // Whether this render is interactive is passed on, because the carried messages are taken
        // differently with a live connection than without one.
        foreach (var message in Carried.Take(interactive: RendererInfo.IsInteractive))
        {
            if (message.IsFailure)
            {
                Failures.Show(message.Text);
            }
            else
            {
                Toasts.Show(message.AsToast());
            }
        }

        // Read what stands only after the carried messages are shown, so that the first render
        // already holds them.
        shown = Toasts.Standing();
        failures = Failures.Standing();
        // Subscribe after the first read; a change raised before this line is already in the lists
        // read just above.
        Toasts.Changed += Rerender;
        Failures.Changed += Rerender;
    }

    /// <inheritdoc />
    protected override void OnAfterRender(bool firstRender) => Toasts.OnScreen(shown);

    /// <inheritdoc />
    public void Dispose()
    {
        // Unsubscribe both handlers, or the services keep this component alive and keep calling
        // Rerender on a disposed component.
        Toasts.Changed -= Rerender;
        Failures.Changed -= Rerender;
    }

    /// <summary>Re-reads what stands and re-renders, for a toast or failure raised or taken back elsewhere.</summary>
    private void Rerender() =>
        InvokeAsync(() =>
        {
            // Both lists are re-read in full rather than patched, so a change from either service
            // leaves the two views matching their services.
            shown = Toasts.Standing();
            failures = Failures.Standing();
            StateHasChanged();
        });

    /// <summary>
    /// The id of the message's kind, named on the region with <c>aria-labelledby</c> so the kind is
    /// announced when the message is moved to and before the message itself.
    /// </summary>
    private static string KindId(string list, int id) => $"misadex-message-{list}-{id}";

    /// <summary>The class a toast carries together with its kind.</summary>
    private string ToastClass(StandingToast toast) =>
        "misadex-message misadex-toast misadex-toast--" + KindName(toast.Toast.Kind) +
            (RendersStatically && toast.Toast.Timeout != Timeout.InfiniteTimeSpan
                ? " misadex-toast--goes-by-itself"
                : null);

    /// <summary>The name a kind takes as part of a toast's class, stable to style against.</summary>
    private static string KindName(ToastKind kind) =>
        kind switch
        {
            ToastKind.Success => "success",
            ToastKind.Notice => "notice",
            ToastKind.Warning => "warning",
            _ => "attention",
        };

    /// <summary>The mark set beside a toast of the given kind.</summary>
    private static Glyph KindGlyph(ToastKind kind) =>
        kind switch
        {
            ToastKind.Success => Glyph.Positive,
            ToastKind.Notice => Glyph.Information,
            ToastKind.Warning => Glyph.Warning,
            _ => Glyph.Attention,
        };

    /// <summary>The word for a toast of the given kind, kept next to the coloured rail for the blind.</summary>
    private string KindWord(ToastKind kind) =>
        kind switch
        {
            ToastKind.Success => Text["Toast.Success"],
            ToastKind.Notice => Text["Toast.Notice"],
            ToastKind.Warning => Text["Toast.Warning"],
            _ => Text["Toast.Attention"],
        };

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "misadex-messages");

        builder.OpenElement(2, "section");
        builder.AddAttribute(3, "class", "misadex-failure-messages");
        // Failures use role alert and toasts use role status, so failures are announced at once
        // and toasts wait for a pause.
        builder.AddAttribute(4, "role", "alert");
        // aria-atomic false makes a new message announce on its own, not the whole list again.
        builder.AddAttribute(5, "aria-atomic", "false");
        builder.AddAttribute(6, "aria-label", (string)Text["FailureMessage.Region"]);
        foreach (var failure in failures)
        {
            BuildFailure(builder, failure);
        }
        builder.CloseElement();

        // The sequence numbers skip ahead to 37 here, because 7 to 36 are used inside
        // BuildFailure; each call site must keep a fixed number so the diff lines up across
        // renders.
        builder.AddMarkupContent(37, "\n\n    ");

        builder.OpenElement(38, "section");
        builder.AddAttribute(39, "class", "misadex-toasts");
        builder.AddAttribute(40, "role", "status");
        builder.AddAttribute(41, "aria-atomic", "false");
        builder.AddAttribute(42, "aria-label", (string)Text["Toast.Region"]);
        foreach (var toast in shown)
        {
            BuildToast(builder, toast);
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>Renders one standing failure with its mark, kind, text and dismiss button.</summary>
    private void BuildFailure(RenderTreeBuilder builder, StandingFailureMessage failure)
    {
        var kindId = KindId("failure", failure.Id);

        // An open dialog is shown inline without being modal, and this gives the dismiss form
        // below a dialog to close.
        builder.OpenElement(7, "dialog");
        builder.AddAttribute(8, "open");
        builder.AddAttribute(9, "class", "misadex-message misadex-failure-message");
        // The region is labelled by the kind word below, so the kind is read out before the text.
        builder.AddAttribute(10, "aria-labelledby", kindId);
        // Keyed by id, so dismissing one failure removes just its element and does not reuse the
        // element for the next one.
        builder.SetKey(failure.Id);

        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "misadex-message__mark");
        builder.OpenComponent<Icon>(13);
        builder.AddComponentParameter(14, "Glyph", Glyph.Failure);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(15, "\n                ");

        builder.OpenElement(16, "p");
        builder.AddAttribute(17, "class", "misadex-message__text");
        builder.OpenElement(18, "strong");
        builder.AddAttribute(19, "class", "misadex-message__kind");
        builder.AddAttribute(20, "id", kindId);
        builder.AddContent(21, (string)Text["FailureMessage.Kind"]);
        builder.CloseElement();
        builder.AddMarkupContent(22, "\n                    ");
        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "class", "misadex-message__message");
        builder.AddContent(25, failure.Message);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(26, "\n                ");

        // With method dialog, submitting closes the dialog in the browser even when no connection
        // exists to run the onclick handler.
        builder.OpenElement(27, "form");
        builder.AddAttribute(28, "method", "dialog");
        builder.AddAttribute(29, "class", "misadex-message__dismiss-form");
        builder.OpenElement(30, "button");
        builder.AddAttribute(31, "type", "submit");
        builder.AddAttribute(32, "class", "icon-control misadex-message__dismiss");
        builder.AddAttribute(33, "aria-label", (string)Text["Message.Dismiss"]);
        builder.AddAttribute(34, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => Failures.Dismiss(failure)));
        builder.OpenComponent<Icon>(35);
        builder.AddComponentParameter(36, "Glyph", Glyph.Dismiss);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>Renders one standing toast, held while the pointer or focus rests on it.</summary>
    private void BuildToast(RenderTreeBuilder builder, StandingToast toast)
    {
        // The list name is part of the id, so a failure and a toast with the same numeric id do
        // not share an element id.
        var kindId = KindId("toast", toast.Id);

        builder.OpenElement(43, "dialog");
        builder.AddAttribute(44, "open");
        builder.AddAttribute(45, "class", ToastClass(toast));
        builder.AddAttribute(46, "aria-labelledby", kindId);
        // Hover and focus each hold the toast and leaving releases it; a toast that is both
        // hovered and focused gets two holds, so the service has to balance them.
        builder.AddAttribute(47, "onmouseenter",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => Toasts.Hold(toast)));
        builder.AddAttribute(48, "onmouseleave",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => Toasts.Release(toast)));
        builder.AddAttribute(49, "onfocusin",
            EventCallback.Factory.Create<FocusEventArgs>(this, () => Toasts.Hold(toast)));
        builder.AddAttribute(50, "onfocusout",
            EventCallback.Factory.Create<FocusEventArgs>(this, () => Toasts.Release(toast)));
        // The key keeps each hold and release bound to the same element as toasts come and go
        // around it.
        builder.SetKey(toast.Id);

        builder.OpenElement(51, "span");
        builder.AddAttribute(52, "class", "misadex-message__mark misadex-toast__mark");
        builder.OpenComponent<Icon>(53);
        builder.AddComponentParameter(54, "Glyph", KindGlyph(toast.Toast.Kind));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(55, "\n                ");

        builder.OpenElement(56, "p");
        builder.AddAttribute(57, "class", "misadex-message__text misadex-toast__text");
        builder.OpenElement(58, "strong");
        builder.AddAttribute(59, "class", "misadex-message__kind misadex-toast__kind");
        builder.AddAttribute(60, "id", kindId);
        builder.AddContent(61, KindWord(toast.Toast.Kind));
        builder.CloseElement();
        builder.AddMarkupContent(62, "\n                    ");
        builder.OpenElement(63, "span");
        builder.AddAttribute(64, "class", "misadex-message__message misadex-toast__message");
        builder.AddContent(65, toast.Toast.Message);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(66, "\n                ");

        builder.OpenElement(67, "form");
        builder.AddAttribute(68, "method", "dialog");
        builder.AddAttribute(69, "class", "misadex-message__dismiss-form");
        builder.OpenElement(70, "button");
        builder.AddAttribute(71, "type", "submit");
        builder.AddAttribute(72, "class", "icon-control misadex-message__dismiss misadex-toast__dismiss");
        builder.AddAttribute(73, "aria-label", (string)Text["Message.Dismiss"]);
        builder.AddAttribute(74, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => Toasts.Dismiss(toast)));
        builder.OpenComponent<Icon>(75);
        builder.AddComponentParameter(76, "Glyph", Glyph.Dismiss);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
