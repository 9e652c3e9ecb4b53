using System.Globalization;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Failures;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// An event category field: the one event colour a form takes. Bound to the one-based
/// category number (<see cref="Value"/>; zero a blank), shown as a swatch beside the
/// category's name.
/// </summary>
/// <remarks>
/// <para>While editing, a group of radios in one named group, one per category slot, each a
/// swatch and its name; a value outside the slots renders no option chosen. Read-only, a
/// <see cref="FormField"/> showing the chosen slot's swatch and name.</para>
/// <para>The names are "CategoryField.Colour" of the slot; <see cref="OptionText"/> adds a
/// note beneath a slot's name.</para>
/// </remarks>
public class CategoryField : FieldBase<int>
{
    // Full measure: the options take the whole row.
    protected override FieldWidth KindWidth => FieldWidth.Full;

    // The chosen slot's own words; none outside the eight slots.
    protected override string? TextOf(int value) => value is >= 1 and <= CategorySlots.Count ? NameOf(value) : null;

    /// <summary>The id of the group's label, which <c>aria-labelledby</c> points at.</summary>
    private string LabelId => ControlId + "-label";

    /// <summary>
    /// The cascade is named so this field takes only the form's edit mode, not any other cascading
    /// bool.
    /// </summary>
    [CascadingParameter(Name = "Misadex.Fields.EditMode")]
    private bool? InheritedEditMode { get; set; }

    /// <summary>
    /// The field's own EditMode wins, then the cascaded one; with neither, the field edits.
    /// </summary>
    private bool IsEditing => EditMode ?? InheritedEditMode ?? true;

    /// <summary>
    /// Maps a slot to a note shown beneath its name — the consumer's own words for one choice.
    /// A blank answer shows no note.
    /// </summary>
    [Parameter]
    public Func<int, string>? OptionText { get; set; }

    // The read view: the chosen slot's swatch beside its name.
    private Microsoft.AspNetCore.Components.RenderFragment? Shown =>
        DisplayText is null
            ? null
            : (RenderFragment)(swatch =>
            {
                // Sequence numbers start at 73 so they do not overlap those of BuildRenderTree,
                // which this fragment renders within.
                swatch.OpenComponent<CategorySwatch>(73);
                swatch.AddComponentParameter(74, "Category", (int?)Value);
                swatch.AddAttribute(75, "ChildContent", (RenderFragment)(words => words.AddContent(76, DisplayText)));
                swatch.CloseComponent();
            });

    // The group's attributes: the additional attributes and the field's classes, the group's
    // own id, role=radiogroup with an aria-labelledby pointing at the label above, and an
    // aria-describedby where the field has a hint, failure, note or change marks.
    private IReadOnlyDictionary<string, object?> GroupAttributes
    {
        get
        {
            var attributes = new Dictionary<string, object?>(ClassAttributes.With(
                AdditionalAttributes,
                "field" + FormField.WidthClass(EffectiveWidth, false) + " field--edited field-category"));
            attributes["id"] = ControlId;
            attributes["role"] = "radiogroup";
            attributes["aria-labelledby"] = LabelId;

            // Each flag here must match an element rendered below with the matching id, or
            // aria-describedby points at nothing.
            if (FieldIds.Control(ControlId, Hint is not null, IsInvalid, Note is not null,
                    Change?.Undo is not null, Change?.Conflict is not null, Change?.ChangedByOther == true)
                    .DescribedBy is { } described)
            {
                attributes["aria-describedby"] = described;
            }

            return attributes;
        }
    }

    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <summary>
    /// Zero is the blank and skips the check; any other value must be a valid slot or
    /// CategorySlots.Check is called to reject it.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Value != 0)
            CategorySlots.Check(Value, nameof(Value));
    }

    private string NameOf(int slot) => Text["CategoryField.Colour", slot].Value;

    private string OptionClass(int slot) => Value == slot
        ? "field-category__option field-category__option--chosen"
        : "field-category__option";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (IsEditing)
        {
            builder.OpenElement(0, "div");
            builder.AddMultipleAttributes(1, GroupAttributes);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "field__head");
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "field__label");
            builder.AddAttribute(6, "id", LabelId);
            builder.AddContent(7, Label);
            builder.CloseElement();
            if (Change is { } change)
            {
                builder.OpenComponent<ChangeMarks>(8);
                builder.AddComponentParameter(9, "Label", Label);
                builder.AddComponentParameter(10, "ControlId", ControlId);
                builder.AddComponentParameter(11, "Change", change);
                builder.CloseComponent();
            }
            if (Hint is not null)
            {
                builder.OpenComponent<FieldTip>(12);
                builder.AddComponentParameter(13, "Label", Label);
                builder.AddComponentParameter(14, "Id", FieldIds.HintOf(ControlId));
                builder.AddAttribute(15, "ChildContent", (RenderFragment)(tip => tip.AddContent(16, Hint)));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.AddMarkupContent(17, "\n");

            builder.OpenElement(18, "ul");
            builder.AddAttribute(19, "class", "field-category__options");
            builder.AddAttribute(20, "role", "list");
            foreach (var slot in CategorySlots.All)
            {
                // Each radio id is the control id plus the slot number, written culture-free so it
                // is the same in every locale: "x" and slot 3 give "x-3".
                var optionId = ControlId + "-" + slot.ToString(CultureInfo.InvariantCulture);
                var note = OptionText?.Invoke(slot);

                builder.OpenElement(21, "li");
                builder.AddAttribute(22, "class", OptionClass(slot));
                builder.OpenElement(23, "input");
                builder.AddAttribute(24, "type", "radio");
                builder.AddAttribute(25, "class", "field-category__input");
                builder.AddAttribute(26, "id", optionId);
                // Every radio shares the control id as its name, so the browser lets only one be
                // chosen.
                builder.AddAttribute(27, "name", ControlId);
                builder.AddAttribute(28, "value", slot);
                builder.AddAttribute(29, "checked", Value == slot);
                builder.AddAttribute(30, "disabled", Disabled);
                builder.AddAttribute(31, "aria-invalid", IsInvalid ? "true" : null);
                // The handler captures this loop's slot, so each radio reports its own number.
                builder.AddAttribute(32, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ChangeAsync(slot)));
                builder.CloseElement();
                builder.AddMarkupContent(33, "\n");
                builder.OpenElement(34, "label");
                builder.AddAttribute(35, "class", "field-category__words");
                builder.AddAttribute(36, "for", optionId);
                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", CategorySwatch.SwatchClass(slot));
                builder.AddAttribute(39, "aria-hidden", "true");
                builder.CloseElement();
                builder.AddMarkupContent(40, "\n");
                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "class", "field-category__name");
                builder.AddContent(43, NameOf(slot));
                builder.CloseElement();
                if (!string.IsNullOrWhiteSpace(note))
                {
                    builder.OpenElement(44, "span");
                    builder.AddAttribute(45, "class", "field-category__note");
                    builder.AddContent(46, note);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            if (Change?.Conflict is { } conflict)
            {
                builder.OpenComponent<ConflictChoice>(47);
                builder.AddComponentParameter(48, "Label", Label);
                builder.AddComponentParameter(49, "ControlId", ControlId);
                builder.AddComponentParameter(50, "Conflict", conflict);
                builder.AddComponentParameter(51, "ChangedBy", Change.ChangedBy);
                builder.CloseComponent();
            }
            if (Note is not null)
            {
                builder.OpenElement(52, "p");
                builder.AddAttribute(53, "class", "field__note");
                builder.AddAttribute(54, "id", FieldIds.NoteOf(ControlId));
                builder.AddContent(55, Note);
                builder.CloseElement();
            }
            builder.OpenComponent<FieldFailure>(56);
            builder.AddComponentParameter(57, "Error", Error);
            builder.AddComponentParameter(58, "Errors", Errors);
            // The failure lookup takes an empty string when Field is null, while the read view
            // receives Field as it is.
            builder.AddComponentParameter(59, "Field", Field ?? string.Empty);
            builder.AddComponentParameter(60, "Id", FieldIds.FailureOf(ControlId));
            builder.CloseComponent();

            builder.CloseElement();
            return;
        }

        builder.OpenComponent<FormField>(61);
        builder.AddComponentParameter(62, "Change", Change);
        builder.AddComponentParameter(63, "Label", Label);
        builder.AddComponentParameter(64, "Hint", Hint);
        builder.AddComponentParameter(65, "Note", Note);
        builder.AddComponentParameter(66, "Error", Error);
        builder.AddComponentParameter(67, "Errors", Errors);
        builder.AddComponentParameter(68, "Field", Field);
        builder.AddComponentParameter(69, "Id", ControlId);
        // Edit mode is forced off so the FormField shows the read view even under an editing
        // cascade.
        builder.AddComponentParameter(70, "EditMode", (bool?)false);
        builder.AddComponentParameter(71, "Width", (FieldWidth?)EffectiveWidth);
        builder.AddComponentParameter(72, "Display", Shown);
        builder.CloseComponent();
    }
}
