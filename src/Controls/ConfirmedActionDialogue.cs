using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Shortcuts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;

namespace Misadex.Web.Components.Controls;

// A control that performs an act, and the dialogue that asks whether to perform it, held
// together so that by using the parts the two cannot come apart.
public sealed class ConfirmedActionDialogue : ComponentBase
{
    private Button? control;

    [Parameter] public bool Confirming { get; set; }

    [Parameter] public EventCallback<bool> ConfirmingChanged { get; set; }

    [Parameter] public bool Asks { get; set; } = true;

    [Parameter, EditorRequired] public string? Question { get; set; }

    [Parameter, EditorRequired] public string? Label { get; set; }

    [Parameter, EditorRequired] public string? ConfirmLabel { get; set; }

    [Parameter, EditorRequired] public string? CloseLabel { get; set; }

    // These mean on the control and in the asking exactly the same, because they are handed to both.
    [Parameter, EditorRequired] public ButtonKind? Kind { get; set; }

    [Parameter] public Glyph? Glyph { get; set; }

    [Parameter] public bool Disabled { get; set; }

    [Parameter] public string? DisabledReason { get; set; }

    [Parameter] public bool ReasonBehindMark { get; set; }

    [Parameter] public KeyboardShortcut Shortcut { get; set; }

    [Parameter, EditorRequired] public EventCallback OnConfirm { get; set; }

    /// <summary>
    /// What the dialogue says: who the act affects, what it does to them, that it cannot be
    /// undone — or for a warning what was overlooked and what will happen to it.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void OnParametersSet()
    {
        // Kind is nullable only so a missing one can be caught here; every render after this hands
        // a value to both the control and the dialogue.
        if (Kind is null)
        {
            throw new InvalidOperationException("A confirmed action says what it is for: give it a Kind.");
        }

        if (string.IsNullOrWhiteSpace(Question))
        {
            throw new InvalidOperationException("A confirmation asks something: give it a Question.");
        }

        if (ChildContent is null)
        {
            throw new InvalidOperationException(
                "A dialogue takes the screen away, so everything a person needs in order to answer has to be inside it: give it" +
                " a body — who the act affects, what it does to them, and that it cannot be undone, or for a warning what was" +
                " overlooked and what will happen to it.");
        }

        // One wording wearing two shapes is a false economy: inline it reads Delete so the
        // screen says what the key means; inside the dialogue it reads Yes delete so the
        // question reads as a sentence, not a label.
        if (string.Equals(Label, ConfirmLabel, StringComparison.Ordinal))
        {
            throw new InvalidOperationException(
                "The control that performs the act names the confirmation rather than repeating the label it wore a moment ago:" +
                " give it a ConfirmLabel of its own.");
        }
    }

    /// <summary>Moves focus to the control.</summary>
    public ValueTask FocusAsync() => control?.FocusAsync() ?? ValueTask.CompletedTask;

    private Task PressAsync()
    {
        // With Asks false the control performs the act at once and the dialogue never opens;
        // Confirming is left as it was.
        return Asks ? SetConfirmingAsync(true) : OnConfirm.InvokeAsync();
    }

    // However the dialogue went — accepted, declined, escaped, or lost when the page
    // changed under it — the asking is over: back to the control.
    private Task ClosedAsync() => SetConfirmingAsync(false);

    // Shared by pressing the control and closing the dialogue: they move the same marker, so the
    // two cannot be left to disagree about which one is open.
    private async Task SetConfirmingAsync(bool confirming)
    {
        // Returning early when nothing changes keeps a repeated press or a second close from
        // raising ConfirmingChanged again, so a two-way binding is not told the same value twice.
        if (Confirming == confirming)
        {
            return;
        }

        // The local value is set before the callback so this render already shows the new state,
        // even where the caller binds nothing back.
        Confirming = confirming;
        await ConfirmingChanged.InvokeAsync(confirming);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Button>(0);
        __builder.AddComponentParameter(1, "Kind", Kind);
        __builder.AddComponentParameter(2, "Glyph", Glyph);
        __builder.AddComponentParameter(3, "type", "button");
        // A null value leaves the attribute off, so the control only announces a popup when
        // pressing it opens the dialogue.
        __builder.AddComponentParameter(4, "aria-haspopup", Asks ? "dialog" : null);
        __builder.AddComponentParameter(5, "Disabled", Disabled);
        __builder.AddComponentParameter(6, "DisabledReason", DisabledReason);
        __builder.AddComponentParameter(7, "ReasonBehindMark", ReasonBehindMark);
        __builder.AddComponentParameter(8, "Shortcut", Shortcut);
        __builder.AddComponentParameter(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PressAsync));
        __builder.AddAttribute(10, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(11, Label);
        }));
        __builder.AddComponentReferenceCapture(12, (__value) => {
            // Captured on each render so FocusAsync reaches the current control; before the first
            // render it is null and focusing does nothing.
            control = (Button)__value;
        });
        __builder.CloseComponent();
        __builder.AddMarkupContent(13, "\n\n");
        __builder.OpenComponent<QuestionDialogue>(14);
        __builder.AddComponentParameter(15, "Asking", Confirming);
        __builder.AddComponentParameter(16, "Question", Question);
        __builder.AddComponentParameter(17, "CloseLabel", CloseLabel);
        __builder.AddComponentParameter(18, "ConfirmLabel", ConfirmLabel);
        __builder.AddComponentParameter(19, "Kind", Kind);
        __builder.AddComponentParameter(20, "Glyph", Glyph);
        __builder.AddComponentParameter(21, "Disabled", Disabled);
        // Wrapped with this component as receiver, so after the act this component re-renders
        // along with the caller.
        __builder.AddComponentParameter(22, "OnConfirm", EventCallback.Factory.Create(this, OnConfirm));
        // The dialogue reports every way it closes through here, so Confirming returns to false
        // whether or not the act was confirmed.
        __builder.AddComponentParameter(23, "OnClosed", EventCallback.Factory.Create(this, ClosedAsync));
        __builder.AddAttribute(24, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(25, ChildContent);
        }));
        __builder.CloseComponent();
    }
}
