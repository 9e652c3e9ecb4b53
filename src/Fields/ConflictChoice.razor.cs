using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

using System;
using System.Threading.Tasks;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// The Conflict of one field: a tray that says that someone else changed the value and offers two choices, to keep one's own
/// value or to take theirs.
/// <code>
/// &lt;div class="field-conflict" role="group" aria-labelledby="{conflict id}"&gt;
///     &lt;span id="{conflict id}"&gt;Icon Words&lt;/span&gt;
///     &lt;span&gt;KeepMine TakeTheirs&lt;/span&gt;
/// &lt;/div&gt;
/// </code>
/// </summary>
/// <remarks>
/// While it is up, a cascaded <see cref="IChangeWatch"/> counts it: <see cref="OnInitialized"/> reports it, and
/// <see cref="DisposeAsync"/> makes the watch forget it.
/// </remarks>
public class ConflictChoice : ComponentBase, IAsyncDisposable
{
    // The components' script module, imported on demand for focusFieldOf.
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    /// <summary>The tray. It is handed to <c>focusFieldOf</c> so that focus lands on the field's control.</summary>
    private ElementReference element;

    /// <summary>
    /// Null until the first choice imports the module; only then does disposal release it.
    /// </summary>
    private IJSObjectReference? script;

    [Parameter, EditorRequired]
    public FieldConflict Conflict { get; set; } = default!;

    /// <summary>
    /// The name of who changed the value ahead of this save, or null when it is not known.
    /// </summary>
    [Parameter]
    public string? ChangedBy { get; set; }

    /// <summary>Signs its change in while it is up.</summary>
    [CascadingParameter]
    private IChangeWatch? Watch { get; set; }

    /// <summary>
    /// Reports as a conflict (true); DisposeAsync forgets with the same flag.
    /// </summary>
    protected override void OnInitialized() => Watch?.Report(this, true);

    /// <summary>
    /// The words of the tray. Where the conflict shows their value, the words say what it was changed to, or "–" when that
    /// value is blank. The words name who changed it when that is known.
    /// </summary>
    private string Words
    {
        get
        {
            // When their value is not shown, the words only say another change happened, with or
            // without the name.
            if (!Conflict.ShowsTheirs)
            {
                return ChangedBy is not null
                    ? Text["Fields.ConflictTooNamed", ChangedBy].Value
                    : Text["Fields.ConflictToo"].Value;
            }

            // A blank or whitespace value shows as "–", so the sentence never ends on nothing: ""
            // and "  " both become "–".
            var theirs = string.IsNullOrWhiteSpace(Conflict.Theirs) ? "–" : Conflict.Theirs;

            return ChangedBy is not null
                ? Text["Fields.ConflictNamed", ChangedBy, theirs].Value
                : Text["Fields.Conflict", theirs].Value;
        }
    }

    /// <summary>
    /// The <c>aria-label</c> of one of the buttons: the choice's words together with the field's label.
    /// </summary>
    private string NameFor(string words) => Text["Fields.ChoiceFor", Text[words].Value, Label].Value;

    /// <summary>
    /// Moves focus to the field's control through the script module, then makes the choice. A page where the module fails
    /// still makes the choice.
    /// </summary>
    private async Task ChooseAsync(Func<Task> choice)
    {
        // Only JSException is caught; focus failing that way still lets the choice run, while
        // other exceptions stop it first.
        try
        {
            // Again, imports on demand (see Field).
            script ??= await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
            // Focus moves before the choice so it lands on the field's control before the
            // re-render can remove this tray.
            _ = await script.InvokeAsync<bool>("focusFieldOf", element, ControlId);
        }
        catch (JSException)
        {
            // Focus is a nicety; the choice goes ahead without it.
        }

        // The chosen delegate is awaited as given; a null KeepMine or TakeTheirs would throw here.
        await choice();
    }

    /// <summary>
    /// Lets the watch forget this conflict, then disposes the module if the page used it.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // Forgets before any await, so the count drops even when module disposal fails.
        Watch?.Forget(this, true);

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
            // The circuit is already gone; there is nothing left to tell.
        }
    }

    [Inject]
    private IJSRuntime JavaScript { get; set; } = default!;

    [Inject]
    private IStringLocalizer<Components.Localization.ComponentText> Text { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "field-conflict");
        __builder.AddAttribute(2, "role", "group");
        // The group is labelled by the words span below, whose id comes from the same ControlId,
        // so both must use FieldIds.ConflictOf.
        __builder.AddAttribute(3, "aria-labelledby", FieldIds.ConflictOf(ControlId));
        __builder.AddElementReferenceCapture(4, value => element = value);
        __builder.OpenElement(5, "span");
        __builder.AddAttribute(6, "class", "field-conflict__words");
        __builder.AddAttribute(7, "id", FieldIds.ConflictOf(ControlId));
        __builder.OpenComponent<Icon>(8);
        __builder.AddComponentParameter(9, nameof(Icon.Glyph), Glyph.Attention);
        __builder.CloseComponent();
        __builder.AddContent(10, " ");
        __builder.AddContent(11, Words);
        __builder.CloseElement();
        __builder.AddMarkupContent(12, "\n    ");
        __builder.OpenElement(13, "span");
        __builder.AddAttribute(14, "class", "field-conflict__choices");

        __builder.OpenComponent<Button>(15);
        __builder.AddComponentParameter(16, nameof(Button.Kind), (ButtonKind?)ButtonKind.Neutral);
        __builder.AddComponentParameter(17, "type", "button");
        __builder.AddComponentParameter(18, "aria-label", NameFor("Fields.KeepMine"));
        // Each lambda reads Conflict when clicked, so a Conflict replaced after render is the one
        // whose choice runs.
        __builder.AddComponentParameter(19, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseAsync(Conflict.KeepMine)));
        __builder.AddAttribute(20, nameof(Button.ChildContent), (RenderFragment)((RenderTreeBuilder __builder2) =>
        {
            __builder2.AddContent(21, Text["Fields.KeepMine"].Value);
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(22, "\n        ");

        __builder.OpenComponent<Button>(23);
        __builder.AddComponentParameter(24, nameof(Button.Kind), (ButtonKind?)ButtonKind.Neutral);
        __builder.AddComponentParameter(25, "type", "button");
        __builder.AddComponentParameter(26, "aria-label", NameFor("Fields.TakeTheirs"));
        __builder.AddComponentParameter(27, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseAsync(Conflict.TakeTheirs)));
        __builder.AddAttribute(28, nameof(Button.ChildContent), (RenderFragment)((RenderTreeBuilder __builder2) =>
        {
            __builder2.AddContent(29, Text["Fields.TakeTheirs"].Value);
        }));
        __builder.CloseComponent();

        __builder.CloseElement();
        __builder.CloseElement();
    }

    [Parameter, EditorRequired]
    public string Label { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string ControlId { get; set; } = string.Empty;
}
