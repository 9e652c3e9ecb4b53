using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Fields;

public sealed partial class SecretField : FieldBase<string>
{
    // The two buttons are mutually exclusive (one renders or the other), so a
    // reference plus a pending callback is enough to refocus the survivor.
    Button? removeButton, keepButton;
    bool shown;
    string? typed;
    Func<Button?>? focusPending;

    [Parameter] public bool Stored { get; set; }

    [Parameter] public bool Remove { get; set; }

    [Parameter] public EventCallback<bool> RemoveChanged { get; set; }

    [Inject] IStringLocalizer<ComponentText> Text { get; set; } = null!;

    // A stored value exists and, removal being an offered act, can be set
    // aside. No delegate means a form that never offers removal — a secret
    // there can only be replaced, never cleared.
    bool OffersRemove => RemoveChanged.HasDelegate && Stored;
    /// <summary>
    /// A removal flag with nothing stored is ignored, so an empty field cannot show as being
    /// removed.
    /// </summary>
    bool Removing => Remove && Stored;

    string StateId => ControlId + "-state";

    /// <summary>
    /// Removal wins over every other state; the other four cases follow from whether a value is
    /// stored and whether one is typed.
    /// </summary>
    string StateText => (Removing, Stored, string.IsNullOrEmpty(Value)) switch
    {
        (true, _, _) => Text["Secret.RemovedOnSave"],
        (false, true, true) => Text["Secret.Stored"],
        (false, true, false) => Text["Secret.Replaces"],
        (false, false, true) => Text["Secret.NoneStored"],
        (false, false, false) => Text["Secret.StoredOnSave"],
    };

    /// <summary>
    /// The read-only text never shows the secret, only that one is stored; with none stored it is
    /// null.
    /// </summary>
    protected override string? TextOf(string? value) => Stored ? Text["Secret.IsStored"].Value : null;

    protected override void OnParametersSet()
    {
        // A value emptied from outside while text was typed hides the text
        // again; the buffer then follows the value that came back.
        if (string.IsNullOrEmpty(Value) && !string.IsNullOrEmpty(typed))
            shown = false;
        // Mirrors the incoming value every render, so typed text never outlives a value reset from
        // outside.
        typed = Value;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The getter runs only after the render, so it reads whichever button the new mode kept;
        // clearing first stops a later render from refocusing again.
        if (focusPending?.Invoke() is { } button)
        {
            focusPending = null;
            await button.FocusAsync();
        }
    }

    // The state line is announced with the control, ahead of whatever the
    // field already describes it by.
    IReadOnlyDictionary<string, object?> ControlAttributes(FieldControl control)
    {
        var attributes = new Dictionary<string, object?>(AttributesFor(control, "field-control"));
        // The state id goes first, so it is announced before any existing description, e.g.
        // "x-state x-hint".
        attributes["aria-describedby"] = control.DescribedBy is { } described
            ? $"{StateId} {described}"
            : StateId;
        return attributes;
    }

    Task TypeAsync(ChangeEventArgs change)
    {
        typed = change.Value as string;
        return ChangeAsync(typed);
    }

    void ToggleShown() => shown = !shown;

    // Clearing takes both the typed text and its display: leaving the buffer
    // behind would put the old value back on screen the moment the form
    // re-renders with it empty. The callbacks go first, focus after — once
    // the mode determines which button survives.
    async Task RemoveAsync()
    {
        shown = false;
        focusPending = () => keepButton;
        if (!string.IsNullOrEmpty(Value))
        {
            typed = null;
            await ChangeAsync(null);
        }

        await SetRemoveAsync(true);
    }

    Task KeepAsync()
    {
        focusPending = () => removeButton;
        return SetRemoveAsync(false);
    }

    Task SetRemoveAsync(bool remove)
    {
        // Set locally as well, so the button swaps on this render even before the parent passes
        // the new value back.
        Remove = remove;
        return RemoveChanged.InvokeAsync(remove);
    }
}
