#nullable enable

using System;
using System.Threading.Tasks;
using Misadex.Web.Components.Dialogues;
using Misadex.Web.Components.Fields;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace Misadex.Web.Components.Controls
{

/// <summary>
/// A form's write actions: Save, with Undo beside it when the form handles Undo (asked for
/// confirmation first when so configured), plus the guard against leaving with unsaved changes.
/// </summary>
/// <remarks>
/// <para>
/// <strong>Undoing waits for the saves.</strong> Undo reverts the <em>saved</em> values, so a
/// press first settles every working value the fields have not yet committed, through
/// <see cref="PendingValues"/> - the same awaited step a <c>Save</c> press takes - before the
/// form reverts.
/// </para>
/// <para>
/// Whether anything has changed is read from <see cref="Changed"/>, from the record given as
/// <see cref="Edited"/> (<see cref="Misadex.Web.Components.Fields.IEditedRecord"/>), or from the
/// cascaded <see cref="PendingValues"/>; any of them reporting a change enables Undo and the
/// leaving guard.
/// </para>
/// </remarks>
public class SaveActions : ComponentBase, IDisposable
{
  private PendingValues? subscribed;
  private bool confirmingUndo;
  private Button? undoButton;
  private ConfirmedActionDialogue? undoQuestion;
  private bool focusUndo;
  private bool undoing;
  private bool undone;
  private bool settling;

  /// <summary>
  /// What Undo is gauged on: whether the form differs from what was loaded. Omit it only when
  /// <see cref="Edited"/> is given, which reports the same question itself.
  /// </summary>
  [Parameter] public bool? Changed { get; set; }

  /// <summary>
  /// The record the form edits. SaveActions reads <c>Changed</c> (Undo and the leaving guard
  /// are gauged on it) and <c>HasConflicts</c> (Save then names the conflicts to settle first)
  /// from it.
  /// </summary>
  [Parameter] public IEditedRecord? Edited { get; set; }

  /// <summary>Called when Undo is pressed, or confirmed when it asks; the application reverts to what was loaded. Left out, there is no Undo.</summary>
  [Parameter] public EventCallback OnUndo { get; set; }

  /// <summary>Whether Undo confirms first; left out, the application's <c>Editing</c> configuration decides.</summary>
  [Parameter] public bool? UndoAsks { get; set; }

  /// <summary>Set while the form is busy, whatever the cause; Save and Undo follow it.</summary>
  [Parameter] public bool Busy { get; set; }

  /// <summary>
  /// Called when Save is pressed, once any uncommitted working values have been settled; the
  /// form commits its own save here.
  /// </summary>
  [Parameter] public EventCallback OnSave { get; set; }

  /// <summary>Turn the <c>beforeunload</c> guard off; on by default.</summary>
  [Parameter] public bool WarnOnLeave { get; set; } = true;

  [CascadingParameter] private PendingValues? Pending { get; set; }

  [Inject] private IServiceProvider Services { get; set; } = null!;

  [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;

  private bool Undoable => OnUndo.HasDelegate;

  /// <summary>
  /// An explicit UndoAsks wins; otherwise the Editing options decide, and with none registered Undo
  /// does not ask.
  /// </summary>
  private bool Asks => UndoAsks ?? Services.GetService<IOptions<EditingOptions>>()?.Value.UndoChangesAsks ?? false;

  /// <summary>
  /// Undo is off while a save settles or an undo runs, so the two never overlap, and also when
  /// nothing has changed.
  /// </summary>
  private bool UndoDisabled => Busy || settling || undoing || !EffectiveChanged;

  // Why Undo is out: nothing to undo. A busy form gets no reason here.
  private string? UndoReason
    => !EffectiveChanged ? Text["Fields.NothingChanged"].Value : null;

  // Why Save has nothing to do yet: conflicts to choose first, or nothing changed.
  private string? SaveReason
    => Edited?.HasConflicts == true ? Text["Fields.ChooseFirst"].Value
    : !EffectiveChanged ? Text["Fields.NothingChanged"].Value
    : null;

  // What Undo and the leaving guard are gauged on: the value given, the record the form
  // edits, or the working values the field components present through PendingValues.
  private bool EffectiveChanged
    => Changed == true || Edited?.Changed == true || Pending?.IsAnyBehind == true;

  protected override void OnParametersSet()
  {
    // At least one source of change must be given, because Pending alone is not always there.
    // Without it, Undo and the leaving guard would have nothing to go on.
    if (Changed is null && Edited is null)
    {
      throw new InvalidOperationException(
        "SaveActions needs to know whether anything has changed: give it Edited, the record the form edits, or Changed.");
    }

    // A change after an undo withdraws its announcement.
    if (EffectiveChanged) { undone = false; }

    // The cascaded PendingValues can be swapped for another instance; the handler moves to the new
    // one so the old one stops calling this component.
    if (!ReferenceEquals(subscribed, Pending))
    {
      if (subscribed is not null) { subscribed.Changed -= PendingChanged; }
      subscribed = Pending;
      if (subscribed is not null) { subscribed.Changed += PendingChanged; }
    }
  }

  private async Task SaveAsync()
  {
    // A press while settling or undoing is ignored, so a double click cannot start two saves or a
    // save on top of an undo.
    if (settling || undoing) { return; }
    // Working values the fields have not committed yet are settled before the form saves.
    if (Pending?.IsAnyBehind == true)
    {
      // Rendering before the await shows the busy glyph, the "Saving" text and the disabled state
      // while settling is under way.
      settling = true;
      StateHasChanged();
      try
      {
        await Pending.SettleAsync();
      }
      finally { settling = false; }
    }
    await OnSave.InvokeAsync();
  }

  private async Task UndoAsync()
  {
    if (undoing || settling) { return; }
    // Set before any await, so a second Undo press made during the settle returns at the guard.
    undoing = true;
    try
    {
      // Undo answers the saved record, and any working value a field has not yet committed
      // is ahead of that: settle every field first, the same awaited step the save path
      // takes, then revert.
      if (Pending?.IsAnyBehind == true)
      {
        // Re-render so the Undo button shows as disabled while the fields settle.
        StateHasChanged();
        await Pending.SettleAsync();
      }
      await OnUndo.InvokeAsync();
    }
    finally { undoing = false; }
    // Reached only when the settle and OnUndo both complete; an exception from either skips the
    // announcement and the focus change.
    undone = true;
    // Without a question, focus returns to the Undo button now. With one, it waits until the
    // question closes (see QuestionAnswered).
    focusUndo = !Asks;
  }

  private async Task QuestionAnswered(bool confirming)
  {
    // Mirrors the dialogue's open state, so the next render passes it back unchanged.
    confirmingUndo = confirming;
    // Once the question closes after an undo, focus goes back to Undo.
    if (!confirming && undone) { focusUndo = true; }
    await Task.CompletedTask;
  }

  protected override async Task OnAfterRenderAsync(bool firstRender)
  {
    // Focus can be moved only once the elements are rendered, which is why the request is carried
    // to after-render and cleared before the await.
    if (!focusUndo) { return; }
    focusUndo = false;
    if (Asks)
    {
      // With confirmation on, the dialogue stands in for the button, so focus goes to it; the
      // references are null until the first render captures them.
      if (undoQuestion is not null) { await undoQuestion.FocusAsync(); }
    }
    else if (undoButton is not null)
    {
      await undoButton.FocusAsync();
    }
  }

  /// <summary>
  /// Raised by PendingValues, possibly off the render context, hence InvokeAsync.
  /// </summary>
  private void PendingChanged()
  {
    // A working value that moved again after a revert puts the announcement behind it as well.
    if (EffectiveChanged) { undone = false; }
    InvokeAsync(StateHasChanged);
  }

  public void Dispose()
  {
    // Removes the handler from whichever instance was last subscribed, so a PendingValues that
    // outlives the form does not keep calling it.
    if (subscribed is not null) { subscribed.Changed -= PendingChanged; }
  }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    // Undo is rendered only when OnUndo has a handler; Save and the leaving guard appear either
    // way.
    if (Undoable)
    {
      if (Asks)
      {
        builder.OpenComponent<ConfirmedActionDialogue>(0);
        builder.AddComponentParameter(1, "Confirming", confirmingUndo);
        builder.AddComponentParameter(2, "ConfirmingChanged", EventCallback.Factory.Create<bool>(this, QuestionAnswered));
        builder.AddComponentParameter(3, "Label", Text["Fields.UndoChanges"].Value);
        builder.AddComponentParameter(4, "Question", Text["Fields.UndoQuestion"].Value);
        builder.AddComponentParameter(5, "ConfirmLabel", Text["Fields.UndoConfirm"].Value);
        builder.AddComponentParameter(6, "CloseLabel", Text["Fields.UndoKeep"].Value);
        builder.AddComponentParameter(7, "Kind", ButtonKind.Cancel);
        builder.AddComponentParameter(8, "Glyph", Glyph.Undo);
        builder.AddComponentParameter(9, "Disabled", UndoDisabled);
        builder.AddComponentParameter(10, "DisabledReason", UndoReason);
        builder.AddComponentParameter(11, "ReasonBehindMark", true);
        builder.AddComponentParameter(12, "OnConfirm", EventCallback.Factory.Create(this, UndoAsync));
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(content =>
        {
          content.OpenElement(14, "p");
          content.AddContent(15, Text["Fields.UndoBody"].Value);
          content.CloseElement();
        }));
        builder.AddComponentReferenceCapture(16, value => undoQuestion = (ConfirmedActionDialogue)value);
        builder.CloseComponent();
      }
      else
      {
        builder.OpenComponent<Button>(17);
        builder.AddComponentParameter(18, "Kind", ButtonKind.Cancel);
        builder.AddComponentParameter(19, "Glyph", Glyph.Undo);
        builder.AddComponentParameter(20, "type", "button");
        builder.AddComponentParameter(21, "Disabled", UndoDisabled);
        builder.AddComponentParameter(22, "DisabledReason", UndoReason);
        builder.AddComponentParameter(23, "ReasonBehindMark", true);
        builder.AddComponentParameter(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UndoAsync));
        builder.AddAttribute(25, "ChildContent", (RenderFragment)(content =>
        {
          content.AddContent(26, Text["Fields.UndoChanges"].Value);
        }));
        builder.AddComponentReferenceCapture(27, value => undoButton = (Button)value);
        builder.CloseComponent();
      }
    }
    builder.OpenComponent<UnsavedChanges>(28);
    builder.AddComponentParameter(29, "Changed", EffectiveChanged);
    builder.AddComponentParameter(30, "WarnOnLeave", WarnOnLeave);
    // The announcement shows only while the form is back at its saved state; any later change
    // hides it even before undone is reset.
    builder.AddComponentParameter(31, "Undone", undone && !EffectiveChanged);
    builder.CloseComponent();
    builder.AddMarkupContent(32, "\n");
    builder.OpenComponent<Button>(33);
    builder.AddComponentParameter(34, "Kind", ButtonKind.Primary);
    builder.AddComponentParameter(35, "Glyph", settling ? Glyph.Busy : Glyph.Save);
    builder.AddComponentParameter(36, "type", "button");
    // Save stays enabled when nothing has changed or conflicts remain; SaveReason only explains
    // why it has nothing to do.
    builder.AddComponentParameter(37, "Disabled", Busy || settling || undoing);
    builder.AddComponentParameter(38, "aria-busy", settling ? "true" : null);
    builder.AddComponentParameter(39, "data-misadex-saves", true);
    builder.AddComponentParameter(40, "aria-keyshortcuts", EditActions.SaveKeys);
    builder.AddComponentParameter(41, "DisabledReason", SaveReason);
    builder.AddComponentParameter(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
    builder.AddAttribute(43, "ChildContent", (RenderFragment)(content =>
    {
      content.AddContent(44, settling ? Text["Fields.Saving"].Value : Text["Fields.Save"].Value);
    }));
    builder.CloseComponent();
  }
}
}
