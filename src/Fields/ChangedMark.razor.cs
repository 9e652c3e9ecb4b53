using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// The Changed mark: the mark inside a field whose value someone else has changed. It is a button that undoes the change. It
/// shows the word that says so, with an id of its own, and a tip hidden from assistive technology.
/// <para>
/// While it is up, a cascaded <see cref="IChangeWatch"/> counts it. The watch forgets it when the mark is disposed.
/// </para>
/// </summary>
public class ChangedMark : ComponentBase, IAsyncDisposable
{
    // The components' script module, imported on demand for focusFieldOf.
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    /// <summary>
    /// The button. It is handed to <c>focusFieldOf</c> so that focus lands on the field's control.
    /// </summary>
    private ElementReference button;

    /// <summary>
    /// Null until the first click imports the module; disposal uses this to tell whether there is
    /// anything to release.
    /// </summary>
    private IJSObjectReference? script;

    /// <summary>Signs its change in while it is up.</summary>
    [CascadingParameter]
    private IChangeWatch? Watch { get; set; }

    /// <summary>
    /// Reports as a change, not a conflict (false); DisposeAsync forgets with the same flag, so the
    /// two calls must keep matching.
    /// </summary>
    protected override void OnInitialized() => Watch?.Report(this, false);

    [Parameter, EditorRequired]
    public FieldChange Change { get; set; } = default!;

    /// <summary>
    /// The button's accessible name: the Changed word together with the offer to undo the change of the field's label.
    /// </summary>
    private string Name =>
        string.Format(CultureInfo.CurrentCulture, Text["Fields.ChangedUndo"], Text["Fields.Changed"],
            string.Format(CultureInfo.CurrentCulture, Text["Fields.UndoChange"], Label));

    [Parameter, EditorRequired]
    public string Label { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string ControlId { get; set; } = string.Empty;

    /// <summary>
    /// The button's handler. It first moves focus to the field's control through the script module, then undoes the change.
    /// A page where the module fails still undoes.
    /// </summary>
    private async Task UndoAsync()
    {
        // Only JSException is caught, so a failed import or focus call still lets the undo run;
        // other exceptions stop the handler before the undo.
        try
        {
            // Again, imports on demand (see Field).
            script ??= await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
            // Focus moves before the undo so it is on the field's control when the re-render
            // removes this button.
            _ = await script.InvokeAsync<bool>("focusFieldOf", button, ControlId);
        }
        catch (JSException)
        {
            // Focus is a nicety; the undo goes ahead without it.
        }

        // Undo is read once into a local, so the null check and the call see the same delegate; a
        // null Undo makes the click do nothing past focus.
        var undo = Change.Undo;
        if (undo is not null)
        {
            await undo();
        }
    }

    /// <summary>
    /// Forgets its report on the watch first, then disposes the module if the page used it.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // Forgets before any await, so the watch's count drops even when disposing the module
        // throws or the circuit is gone.
        Watch?.Forget(this, false);

        // A mark that was never clicked never imported the module and has nothing to dispose.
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
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "field-changed-slot");
        __builder.OpenElement(2, "button");
        __builder.AddAttribute(3, "type", "button");
        __builder.AddAttribute(4, "class", "field-changed");
        __builder.AddAttribute(5, "tabindex", "-1");
        // The label joins two localized texts: the Changed word and the undo offer holding the
        // field's label, placed into Fields.ChangedUndo.
        __builder.AddAttribute(6, "aria-label", Name);
        __builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UndoAsync));
        // The captured reference is what UndoAsync hands to focusFieldOf.
        __builder.AddElementReferenceCapture(8, value => button = value);
        __builder.OpenComponent<Icon>(9);
        __builder.AddComponentParameter(10, nameof(Icon.Glyph), Glyph.Undo);
        __builder.CloseComponent();
        __builder.AddMarkupContent(11, "\n        ");
        __builder.OpenElement(12, "span");
        __builder.AddAttribute(13, "class", "field-changed__word");
        // The word's id is derived from ControlId, so the control can point to it by id; a
        // ControlId shared by two fields would give two equal ids.
        __builder.AddAttribute(14, "id", FieldIds.ChangedOf(ControlId));
        __builder.AddContent(15, Text["Fields.Changed"].Value);
        __builder.CloseElement();
        __builder.AddMarkupContent(16, "\n        ");
        __builder.OpenElement(17, "span");
        __builder.AddAttribute(18, "class", "field-changed__tip");
        // The tip repeats what the aria-label already says, so it is hidden from assistive
        // technology to avoid reading it twice.
        __builder.AddAttribute(19, "aria-hidden", "true");
        __builder.AddContent(20, Text["Fields.ChangedTip"].Value);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
