using Misadex.Application.Results;
using Misadex.Web.Components.Failures;
using Microsoft.AspNetCore.Components;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// Behavior shared by the interactive field components.
///
/// It holds the label and the control id so those fields need them once, and it holds the
/// rule they share.
/// </summary>
/// <typeparam name="TValue">The type of the bound value.</typeparam>
public abstract class FieldBase<TValue> : ComponentBase
{
   // The id a control falls back to when none is given. Each field has its own, so two
   // copies of one field on a page still do not share it.
   private readonly string generatedId = FieldIds.Next();

   /// <summary>
   /// Text describing the field, without which there is no accessible name.
   /// </summary>
   [Parameter, EditorRequired]
   public string Label { get; set; } = string.Empty;

   /// <summary>
   /// Extra guidance shown with the field.
   /// </summary>
   [Parameter]
   public RenderFragment? Hint { get; set; }

   /// <summary>
   /// Supplementary information that is neither a hint nor a requirement of the form: a
   /// longer description, a worked example, a pointer to further detail.
   /// </summary>
   [Parameter]
   public RenderFragment? Note { get; set; }

   /// <summary>
   /// The reason the last save refused the value the person gave, when it concerns this field.
   /// </summary>
   [Parameter]
   public ResultError? Error { get; set; }

   /// <summary>
   /// The refusals of the last save; those concerning <see cref="Field"/> mark the field as
   /// invalid.
   /// </summary>
   [Parameter]
   public IReadOnlyList<ResultError>? Errors { get; set; }

   /// <summary>
   /// The member of the record this field binds, in the terms refusals name it by.
   /// </summary>
   [Parameter]
   public string? Field { get; set; }

   /// <summary>
   /// The id given to the control, used to tie the field to its hint text. Generated when
   /// not given.
   /// </summary>
   [Parameter]
   public string? Id { get; set; }

   /// <summary>
   /// The control id in effect: <see cref="Id"/> when given, otherwise a generated one.
   /// </summary>
   protected string ControlId => Id ?? generatedId;

   /// <summary>
   /// Whether this field is disabled: the control is rendered but not editable.
   /// </summary>
   [Parameter]
   public bool Disabled { get; set; }

   /// <summary>
   /// Whether the field is in edit mode: the control is rendered and editable.
   /// </summary>
   [Parameter]
   public bool? EditMode { get; set; }

   /// <summary>
   /// How much room the field takes across the form. Defaults to <see cref="KindWidth"/>.
   /// </summary>
   [Parameter]
   public FieldWidth? Width { get; set; }

   /// <summary>
   /// The bound value.
   /// </summary>
   [Parameter]
   public TValue Value { get; set; } = default!;

   /// <summary>
   /// Raised when the bound value changes.
   /// </summary>
   [Parameter]
   public EventCallback<TValue> ValueChanged { get; set; }

   /// <summary>
   /// The width in effect: <see cref="Width"/> when given, otherwise <see cref="KindWidth"/>.
   /// </summary>
   protected FieldWidth EffectiveWidth => Width ?? KindWidth;

   /// <summary>
   /// The width a field of this kind defaults to: <see cref="FieldWidth.Column"/> unless the
   /// kind overrides it.
   /// </summary>
   protected virtual FieldWidth KindWidth => FieldWidth.Column;

   /// <summary>
   /// The cascading bind's record of what the control was told, when it is under one, else <c>null</c>.
   /// </summary>
   [CascadingParameter(Name = "Misadex.Fields.Edited")]
   private IEditedRecord? Edited { get; set; }

   /// <summary>
   /// Extra attributes rendered on the control.
   /// </summary>
   [Parameter(CaptureUnmatchedValues = true)]
   public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

   /// <summary>
   /// The attributes the control is drawn with: <see cref="AdditionalAttributes"/>, with the
   /// given class put before any class of their own, and the control's own attributes last.
   /// </summary>
   protected IReadOnlyDictionary<string, object> AttributesFor(FieldControl control, string cssClass)
   {
      // A copy is taken so the caller's dictionary is never changed by the class or the control's
      // attributes written below.
      var given = AdditionalAttributes is null
         ? []
         : new Dictionary<string, object>(AdditionalAttributes);
      // The given class comes first, then any of the caller's, so "field" and a caller's "wide"
      // become "field wide".
      given["class"] = given.TryGetValue("class", out var theirs) ? $"{cssClass} {theirs}" : cssClass;

      // The control's own id, aria-describedby and aria-invalid are written last, so they replace
      // any the caller passed under the same names.
      foreach (var (name, text) in control.Attributes)
         given[name] = text;

      return given;
   }

   /// <summary>
   /// <see cref="AttributesFor(FieldControl, string)"/>, and where the control holds an entry
   /// it could not read, the id of the line explaining it added to <c>aria-describedby</c>.
   /// </summary>
   private protected IReadOnlyDictionary<string, object> AttributesFor(FieldControl control, string cssClass, UnreadableEntry unreadable)
   {
      // The base attributes are built first, so the refusal id is appended after any
      // aria-describedby they already carry.
      var given = AttributesFor(control, cssClass);

      // With no mark there is nothing to explain, and the shared dictionary is returned as it is.
      if (unreadable.Mark is null)
         return given;

      // A fresh dictionary is made so the added entries do not land in the one the other overload
      // returned.
      var attributes = new Dictionary<string, object>(given);
      // With a control id of "field-3", the refusal line is "field-3-refusal"; it is appended
      // after the ids already present, such as "field-3-hint field-3-refusal".
      var refusal = FieldIds.RefusalOf(control.Id);
      attributes["aria-describedby"] = attributes.TryGetValue("aria-describedby", out var theirs) ? $"{theirs} {refusal}" : refusal;

      // Every input is reported, so the unreadable entry learns the person has edited it.
      attributes["oninput"] = EventCallback.Factory.Create<ChangeEventArgs>(this, unreadable.Edited);

      return attributes;
   }

   /// <summary>
   /// What the control should draw and offer about a change of the bound member, decided from
   /// the cascading <see cref="IEditedRecord"/>. <c>null</c> when the field is not bound, the
   /// record does not compare the member, or there is nothing to show.
   /// </summary>
   protected FieldChange? Change
   {
      get
      {
         // Nothing is shown unless the field names a member, sits under a cascading record, and
         // that record compares the member.
         if (Field is not { } member || Edited is not { } edited || !edited.Compares(member))
            return null;

         // The conflict is read before the disabled check, because a conflict must still be
         // settled on a disabled field.
         var inConflict = edited.InConflict(member);

         // A disabled field offers nothing unless its value is in conflict.
         if (Disabled && !inConflict)
            return null;

         var mineChanged = edited.MemberChanged(member);
         var changedByOther = edited.ChangedByOther(member);

         // With neither change there is nothing to draw or offer.
         if (!mineChanged && !changedByOther)
            return null;

         var read = edited.ReadValueOf(member);
         // The value read is the one the record holds for the member, and it is what undo and
         // "take theirs" set the field back to.
         if (read is not TValue theirs)
         {
            // A value of another type is a misconfiguration; an absent one stands for the
            // field's default when that can be absent.
            if (read is not null)
            {
               throw new InvalidOperationException(
                  $"The field \"{Label}\" binds {typeof(TValue).Name}, but the member " +
                  $"{member} is listed as reading {read.GetType().Name}. " +
                  $"List it as the field binds it: Member(nameof(...), input => input.{member}).");
            }

            // A non-nullable value type cannot stand for an absent value, so the change is not
            // offered at all.
            if (default(TValue) is not null)
               return null;

            // For a reference or nullable type, an absent value is taken as the field's default,
            // such as null.
            theirs = default!;
         }

         // A name is given only when exactly one person changed the record meanwhile; with none or
         // several it is null.
         var by = edited.ChangedMeanwhileBy is { Count: 1 } one ? one[0] : null;

         if (inConflict)
         {
            // A conflict replaces undo, since "take theirs" already sets the value back, and it
            // suppresses the changed-by-other line.
            return new FieldChange(
               Undo: null,
               Conflict: new FieldConflict(
                  Theirs: ShowsTheirs ? TextOf(theirs) : null,
                  ShowsTheirs: ShowsTheirs,
                  KeepMine: () => KeepMineAsync(edited, member),
                  TakeTheirs: () => UndoAsync(theirs)),
               ChangedByOther: false,
               ChangedBy: by);
         }

         // Changed-by-other is shown only when the person has not changed the member as well;
         // otherwise the undo takes its place.
         return new FieldChange(
            Undo: mineChanged ? () => UndoAsync(theirs) : null,
            ChangedByOther: changedByOther && !mineChanged,
            ChangedBy: by);
      }
   }

   /// <summary>
   /// The conflict's "keep mine": the record keeps this field's value for the member, and the
   /// current value is sent again.
   /// </summary>
   private async Task KeepMineAsync(IEditedRecord edited, string member)
   {
      // A value still being worked on is caught up first.
      if (this is IPendingValue { IsBehind: true } paused)
         await paused.CatchUpAsync();

      // The record is told to keep this value before it is sent again, so the send is not taken as
      // a fresh conflict.
      edited.KeepMine(member);

      // The current value is sent again unchanged, so anyone bound hears it once more after the
      // conflict is settled.
      await ChangeAsync(Value!);
   }

   /// <summary>
   /// "Undo" -- and the conflict's "take theirs": the value is set back to the given one.
   /// </summary>
   private async Task UndoAsync(TValue value)
   {
      // A value still being worked on is caught up first.
      if (this is IPendingValue { IsBehind: true } paused)
         await paused.CatchUpAsync();

      // This goes through the shared path, so the bound parent hears of the undo as it would of
      // any edit.
      await ChangeAsync(value);
   }

   /// <summary>
   /// The shared path for a component's value changing: set the member's value for this
   /// component, and tell anyone bound that it changed. Returns the callback's task so the
   /// caller can await it.
   /// </summary>
   protected Task ChangeAsync(TValue value)
   {
      // The value is set before the callback, so the field already shows it while the parent
      // handles the change.
      Value = value;
      return ValueChanged.InvokeAsync(value);
   }

   /// <summary>
   /// The current value as worded to a person.
   /// </summary>
   protected string? DisplayText => TextOf(Value);

   /// <summary>
   /// How the value is worded to a person. The default is <c>ToString()</c>; a field whose
   /// value has a wording of its own overrides it.
   /// </summary>
   protected virtual string? TextOf(TValue value) => value?.ToString();

   /// <summary>
   /// Whether a conflict shows the other value as well as offering the choice. On by default.
   /// </summary>
   protected virtual bool ShowsTheirs => true;

   /// <summary>
   /// Whether the control should be described as invalid: a refusal of the last save concerns
   /// the member this field binds.
   /// </summary>
   protected bool IsInvalid => Failures.FieldFailure.ConcernsAny(Error, Errors, Field);
}
