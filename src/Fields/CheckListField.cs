using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Misadex.Application.Results;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Failures;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// A set of switches laid out as a full field: a label, hint, change marks, note and inline
/// validation like every other field. The selection is a list, so it binds two-way with
/// <c>@bind-Value</c>.
///
/// <br/><br/>
///
/// <b>Each option can carry a note of its own</b>, and the option's words are its switch's
/// label, so clicking the words ticks it.
///
/// <br/><br/>
///
/// <b>An ordered one keeps the order the options were picked in.</b> The chosen options come
/// first, numbered, each with a move-up and a move-down button, and every tick and move is
/// announced with the option's place.
///
/// <br/><br/>
///
/// <b>At reading width, two columns of switches</b> once a plain list is longer than five.
/// </summary>
public sealed class CheckListField<TValue> : FieldBase<IReadOnlyList<TValue>>
{
    /// <summary>
    /// Switch references, keyed by the option's index in Options, so focus can be sent back to a
    /// switch after the list is rebuilt in a new order.
    /// </summary>
    private readonly Dictionary<int, ElementReference> toggles = new();
    /// <summary>
    /// Each chosen option's pair of move buttons, under the same index key. An entry is made on
    /// first use and kept afterwards.
    /// </summary>
    private readonly Dictionary<int, Moves> moves = new();

    private string? announcement;
    /// <summary>
    /// Set by a tick or a move and run once in OnAfterRenderAsync, after the reordered list is on
    /// screen. Focusing earlier would reach the element in its old place.
    /// </summary>
    private Func<Task>? pendingFocus;

    [Parameter]
    [EditorRequired]
    public IReadOnlyList<TValue> Options { get; set; } = [];

    /// <summary>The words a tick reads as. <see cref="object.ToString()"/> by default.</summary>
    [Parameter]
    public Func<TValue, string> OptionText { get; set; } = static value => value?.ToString() ?? string.Empty;

    /// <summary>A note shown with an option, describing its switch.</summary>
    [Parameter]
    public Func<TValue, string?>? OptionNote { get; set; }

    /// <summary>
    /// The selection is read back in the order it was picked, and stands as one list:
    /// numbered, movable, announced by position.
    /// </summary>
    [Parameter]
    public bool Ordered { get; set; }

    /// <summary>The options laid across a line rather than down a list.</summary>
    [Parameter]
    public bool Inline { get; set; }

    [CascadingParameter(Name = "Misadex.Fields.EditMode")]
    private bool? InheritedEditMode { get; set; }

    /// <summary>
    /// An explicit EditMode wins over the cascaded one, and with neither set the field is editable.
    /// </summary>
    private bool IsEditing => EditMode ?? InheritedEditMode ?? true;

    private IReadOnlyList<TValue> Held => Value ?? [];

    /// <summary>
    /// Null rather than an empty string when nothing is held. Example: ["Red", "Blue"] reads as
    /// "Red, Blue".
    /// </summary>
    protected override string? TextOf(IReadOnlyList<TValue>? value) =>
        value is { Count: > 0 } held ? string.Join(", ", held.Select(OptionText)) : null;

    /// <summary>What is ticked, in the order it was given.</summary>
    private List<TValue> Chosen => Held.Where(IsOffered).ToList();

    /// <summary>
    /// Rebuilt from Held on every read, so it always matches the current binding.
    /// </summary>
    private int ChosenCount => Chosen.Count;

    /// <summary>The options in listed order; an ordered one puts the ticked ones first, in the order they were picked.</summary>
    private IEnumerable<Offered> Arranged
    {
        get
        {
            var offered = Options.Select((option, index) => new Offered(option, index)).ToList();
            if (!Ordered)
            {
                return offered;
            }

            // Ticked first, in the order they were picked, the others last, in the order
            // they are listed.
            var chosen = Chosen;
            // Chosen holds only offered values, so First always finds a match. When equal options
            // are listed twice, the first listed one stands for both.
            return chosen
                .Select(value => offered.First(option => Same.Equals(option.Value, value)))
                .Concat(offered.Where(option => !chosen.Contains(option.Value, Same)));
        }
    }

    private IReadOnlyDictionary<string, object?> GroupAttributes
    {
        get
        {
            var attributes = new Dictionary<string, object?>(AdditionalAttributes.With(
                $"field{FormField.WidthClass(EffectiveWidth, false)} field--edited field-check-list"));
            attributes["id"] = ControlId;
            attributes["role"] = "group";
            attributes["aria-labelledby"] = LabelId;

            var describedBy = FieldIds.Control(
                ControlId,
                Hint != null,
                IsInvalid,
                Note != null,
                Change?.Undo is not null,
                Change?.Conflict is not null,
                Change?.ChangedByOther ?? false).DescribedBy;

            // The group points at everything that describes its options together; each
            // option's switch points at its own note.
            if (describedBy is not null)
            {
                attributes["aria-describedby"] = describedBy;
            }

            return attributes;
        }
    }

    /// <summary>
    /// What the read-only field shows: the chosen options' words, in the order they were
    /// picked when ordered and in the listed order otherwise; nothing when none is chosen.
    /// </summary>
    private RenderFragment? Shown
    {
        get
        {
            // Unordered, the read-only list follows Options and drops held values that are not
            // offered; ordered, it follows the picking order.
            var chosen = Ordered ? Chosen : Options.Where(option => Held.Contains(option, Same)).ToList();
            return chosen.Count == 0 ? null : Render;

            void Render(RenderTreeBuilder builder)
            {
                builder.OpenElement(0, Ordered ? "ol" : "ul");
                builder.AddAttribute(1, "class", "field-check-list__shown");
                foreach (var value in chosen)
                {
                    builder.OpenElement(2, "li");
                    builder.AddContent(3, OptionText(value));
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
        }
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        // An ordered list needs its numbers and move buttons down one column.
        if (Inline && Ordered)
        {
            throw new InvalidOperationException(
                "An ordered check list reads its order down one line, its numbers and move buttons with it: it cannot stand Inline.");
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus set aside by a tick or a move is given once the new order is on screen.
        if (pendingFocus is null)
        {
            return;
        }

        // Cleared before awaiting, so a render set off during the focus call cannot run the same
        // focus twice.
        var focus = pendingFocus;
        pendingFocus = null;
        await focus();
    }

    private bool IsOffered(TValue value) => Options.Contains(value, Same);

    /// <summary>
    /// The first listed index of an equal option, or -1 when the value is not offered. This matches
    /// Offered.Key, so move buttons are found under the same key in MoveAsync and BuildOption.
    /// </summary>
    private int KeyOf(TValue option) => Options.ToList().FindIndex(value => Same.Equals(value, option));

    /// <summary>An ordered option's place, at 1 its first: the number on screen, its words, and what is announced.</summary>
    private int PlaceOf(TValue option) => Chosen.FindIndex(value => Same.Equals(value, option)) + 1;

    /// <summary>The switch's id, which the option's label points at with <c>for</c>.</summary>
    private string ToggleIdOf(int index) => $"{ControlId}-{index}";

    private string LabelId => ControlId + "-label";

    private string NoteIdOf(int index) => $"{ControlId}-{index}-note";

    private string? NoteOf(TValue option)
    {
        var note = OptionNote?.Invoke(option);
        // An empty note counts as none, so no switch points aria-describedby at an empty span.
        return note is { Length: > 0 } ? note : null;
    }

    /// <summary>
    /// Two columns only for a plain list: not inline, not ordered, no notes, and more than
    /// OneColumnAtMost options. Example: 6 options give two columns, 5 stay in one.
    /// </summary>
    private string OptionsClass => Inline
        ? "field-check-list__options field-check-list__options--inline"
        : Ordered || OptionNote is not null || Options.Count <= OneColumnAtMost
            ? "field-check-list__options"
            : "field-check-list__options field-check-list__options--columns";

    private static string OptionClass(int place) => place > 0
        ? "field-check-list__option field-check-list__option--chosen"
        : "field-check-list__option";

    private Moves MovesOf(int key)
    {
        if (moves.TryGetValue(key, out var buttons))
        {
            return buttons;
        }

        buttons = new Moves();
        moves[key] = buttons;
        return buttons;
    }

    /// <summary>
    /// The option's words and, when ordered and chosen, its place for screen readers, since
    /// the number on screen is hidden from them.
    /// </summary>
    private RenderFragment WordsOf(TValue option, int place) => builder =>
    {
        builder.AddContent(0, OptionText(option));

        if (Ordered && place > 0)
        {
            builder.OpenElement(1, "span");
            builder.AddAttribute(2, "class", "field-check-list__unseen");
            builder.AddContent(3, $", {Text["CheckList.Position", place, ChosenCount]}");
            builder.CloseElement();
        }
    };

    private Task TickAsync(TValue option, bool ticked)
    {
        // Every equal copy is removed before a tick adds one back. A re-tick therefore moves the
        // option to the end, and duplicates collapse to one.
        var held = Held.ToList();
        held.RemoveAll(value => Same.Equals(value, option));
        if (ticked)
        {
            held.Add(option);
        }

        // Cleared on every tick, so an unordered change or an untick does not repeat the last
        // status message.
        announcement = null;

        if (!Ordered)
        {
            // Unordered, the selection is kept in the listed order, with any values that
            // are not offered after it.
            var set = held;
            // Example: Options [a, b, c] and held [c, x, a] become [a, c, x]. Listed order comes
            // first, then values that are not offered, in their held order.
            var arranged = new List<TValue>();
            arranged.AddRange(Options.Where(value => set.Contains(value, Same)));
            arranged.AddRange(set.Where(value => !IsOffered(value)));
            held = arranged;
        }
        else
        {
            // Ordered, a new choice goes to the end; focus stays on its switch and the
            // announcement says its place.
            var key = KeyOf(option);
            // The key is taken now, because the switch's element is replaced when the list
            // reorders.
            pendingFocus = () => FocusToggleAsync(key);
            // Only a tick is announced; an untick leaves the status empty.
            announcement = ticked ? Placed(option, held) : null;
        }

        return ChangeAsync(held);
    }

    /// <summary>
    /// Swaps the option with its nearest chosen neighbour on that side, passing over values
    /// that are not offered; at either end nothing happens.
    /// </summary>
    private Task MoveAsync(TValue option, int offset)
    {
        var held = Held.ToList();
        var index = held.FindIndex(value => Same.Equals(value, option));
        // Steps over held values that are not offered, since they have no row on screen. Example:
        // held [a, x, b], moving b up: index 2, then target 1 is x and is skipped, then target 0.
        // The swap gives [b, x, a].
        var target = index + offset;
        while (target >= 0 && target < held.Count && !IsOffered(held[target]))
        {
            target += offset;
        }

        // Covers an option no longer held (index -1) and a move past either end. Both leave the
        // binding untouched.
        if (index < 0 || target < 0 || target >= held.Count)
        {
            return Task.CompletedTask;
        }

        (held[index], held[target]) = (held[target], held[index]);

        // The place counts only offered values, matching the number on screen. reachedTheEnd
        // compares it with the new list, because the binding has not changed yet.
        var place = held.Where(IsOffered).ToList().FindIndex(value => Same.Equals(value, option)) + 1;
        var chosenCount = held.Where(IsOffered).Count();
        var reachedTheEnd = offset < 0 ? place == 1 : place == chosenCount;
        var buttons = MovesOf(KeyOf(option));
        var pressed = offset < 0 ? buttons.Up : buttons.Down;
        var other = offset < 0 ? buttons.Down : buttons.Up;

        // Focus goes back to the pressed button, or to the other one when the option reached
        // the end and the pressed button is disabled.
        pendingFocus = () => FocusAsync(reachedTheEnd ? other : pressed);
        announcement = Placed(option, held);
        return ChangeAsync(held);
    }

    /// <summary>
    /// Its place among the chosen options of the list just built rather than of the current
    /// binding, which has not changed yet.
    /// </summary>
    private string Placed(TValue option, List<TValue> held)
    {
        var chosen = held.Where(IsOffered).ToList();
        var place = chosen.FindIndex(value => Same.Equals(value, option)) + 1;
        return Text["CheckList.Placed", OptionText(option), place, chosen.Count];
    }

    private async Task FocusToggleAsync(int key)
    {
        // Context is null until the element has been rendered, and focusing it then would fail.
        if (toggles.TryGetValue(key, out var toggle) && toggle.Context is not null)
        {
            await toggle.FocusAsync();
        }
    }

    private static async Task FocusAsync(Button? control)
    {
        if (control is not null)
        {
            await control.FocusAsync();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!IsEditing)
        {
            BuildShown(builder);
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, GroupAttributes);
        BuildHead(builder);
        // Sequence numbers are fixed per source position so the diff matches frames across
        // renders. BuildHead uses 2 to 16, BuildOption 21 to 82, and the rest continue from there.
        builder.AddMarkupContent(17, "\n        ");

        builder.OpenElement(18, "ul");
        builder.AddAttribute(19, "class", OptionsClass);
        builder.AddAttribute(20, "role", "list");
        foreach (var option in Arranged)
        {
            BuildOption(builder, option);
        }

        builder.CloseElement();
        builder.AddMarkupContent(82, "\n        ");

        builder.OpenElement(83, "span");
        builder.AddAttribute(84, "class", "field-announcement");
        builder.AddAttribute(85, "role", "status");
        // Lives in the group through every render, so a role="status" change is read out when the
        // text changes.
        builder.AddContent(86, announcement);
        builder.CloseElement();

        if (Change?.Conflict is { } conflict)
        {
            builder.OpenComponent<ConflictChoice>(87);
            builder.AddComponentParameter(88, "Label", Label);
            builder.AddComponentParameter(89, "ControlId", ControlId);
            builder.AddComponentParameter(90, "Conflict", conflict);
            builder.AddComponentParameter(91, "ChangedBy", Change.ChangedBy);
            builder.CloseComponent();
        }

        if (Note != null)
        {
            builder.OpenElement(92, "p");
            builder.AddAttribute(93, "class", "field__note");
            builder.AddAttribute(94, "id", FieldIds.NoteOf(ControlId));
            builder.AddContent(95, Note);
            builder.CloseElement();
        }

        builder.OpenComponent<FieldFailure>(96);
        builder.AddComponentParameter(97, "Error", Error);
        builder.AddComponentParameter(98, "Errors", Errors);
        builder.AddComponentParameter(99, "Field", Field ?? string.Empty);
        builder.AddComponentParameter(100, "Id", FieldIds.FailureOf(ControlId));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildHead(RenderTreeBuilder builder)
    {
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

        if (Hint != null)
        {
            builder.OpenComponent<FieldTip>(12);
            builder.AddComponentParameter(13, "Label", Label);
            builder.AddComponentParameter(14, "Id", FieldIds.HintOf(ControlId));
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(hint => hint.AddContent(16, Hint)));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void BuildOption(RenderTreeBuilder builder, Offered option)
    {
        var place = PlaceOf(option.Value);
        var toggleId = ToggleIdOf(option.Index);
        var note = NoteOf(option.Value);

        builder.OpenElement(21, "li");
        builder.AddAttribute(22, "class", OptionClass(place));
        // Keyed by listed index, so on a reorder the element moves with its option instead of
        // being rewritten in place. The switch's focus and reference stay with the option.
        builder.SetKey(option.Key);

        if (Ordered)
        {
            // An unticked row still gets the number span, left empty.
            int? number = place > 0 ? place : null;
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "field-check-list__number");
            builder.AddAttribute(25, "aria-hidden", "true");
            // Hidden from screen readers; WordsOf puts the place into the label instead.
            builder.AddContent(26, number);
            builder.CloseElement();
        }

        builder.OpenElement(27, "span");
        builder.AddAttribute(28, "class", "field-toggle field-check-list__toggle");

        builder.OpenElement(29, "input");
        builder.AddAttribute(30, "type", "checkbox");
        builder.AddAttribute(31, "role", "switch");
        builder.AddAttribute(32, "class", "field-toggle__input");
        builder.AddAttribute(33, "id", toggleId);
        builder.AddAttribute(34, "checked", place > 0);
        builder.AddAttribute(35, "disabled", Disabled);
        builder.AddAttribute(36, "aria-invalid", IsInvalid ? "true" : null);
        // Points only at the option's own note. Notes shared by all options hang off the group.
        builder.AddAttribute(37, "aria-describedby", note == null ? null : NoteIdOf(option.Index));
        builder.AddAttribute(38, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(
            this, change => TickAsync(option.Value, change.Value is true)));
        // Runs on each render, replacing the reference under the option's key.
        builder.AddElementReferenceCapture(39, reference => toggles[option.Key] = reference);
        builder.CloseElement();

        builder.AddMarkupContent(40, "\n                        ");
        builder.AddMarkupContent(41, "<span class=\"field-toggle__track\" aria-hidden=\"true\"><span class=\"field-toggle__thumb\"></span></span>");

        if (note != null)
        {
            builder.OpenElement(42, "span");
            builder.AddAttribute(43, "class", "field-check-list__text");

            builder.OpenElement(44, "label");
            builder.AddAttribute(45, "class", "field-check-list__words");
            builder.AddAttribute(46, "for", toggleId);
            builder.AddContent(47, WordsOf(option.Value, place));
            builder.CloseElement();

            builder.AddMarkupContent(48, "\n                                ");

            builder.OpenElement(49, "span");
            builder.AddAttribute(50, "class", "field-check-list__note");
            builder.AddAttribute(51, "id", NoteIdOf(option.Index));
            builder.AddContent(52, note);
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(53, "label");
            builder.AddAttribute(54, "class", "field-check-list__words");
            builder.AddAttribute(55, "for", toggleId);
            builder.AddContent(56, WordsOf(option.Value, place));
            builder.CloseElement();
        }

        builder.CloseElement();

        if (Ordered && place > 0)
        {
            var words = OptionText(option.Value);
            var buttons = MovesOf(option.Key);

            builder.OpenElement(57, "span");
            builder.AddAttribute(58, "class", "field-check-list__moves");
            // Move-up is disabled at place 1 and move-down at the last place, as well as when the
            // field is disabled.
            BuildMove(builder, 59, option.Value, -1, Disabled || place == 1, Glyph.MoveUp,
                Text["CheckList.MoveUp", words], button => buttons.Up = button);
            builder.AddMarkupContent(70, "\n                            ");
            BuildMove(builder, 71, option.Value, 1, Disabled || place == ChosenCount, Glyph.MoveDown,
                Text["CheckList.MoveDown", words], button => buttons.Down = button);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Uses the 11 sequence numbers sequence to sequence + 10. That is why the two calls start at
    /// 59 and 71, with 70 and 82 free for what follows.
    /// </summary>
    private void BuildMove(
        RenderTreeBuilder builder,
        int sequence,
        TValue option,
        int offset,
        bool disabled,
        Glyph glyph,
        string word,
        Action<Button> capture)
    {
        builder.OpenComponent<Button>(sequence);
        builder.AddComponentParameter(sequence + 1, "Kind", ButtonKind.Secondary);
        builder.AddComponentParameter(sequence + 2, "Glyph", glyph);
        builder.AddComponentParameter(sequence + 3, "type", "button");
        builder.AddComponentParameter(sequence + 4, "Disabled", disabled);
        builder.AddComponentParameter(sequence + 5, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveAsync(option, offset)));
        builder.AddAttribute(sequence + 6, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(sequence + 7, "span");
            content.AddAttribute(sequence + 8, "class", "field-check-list__move-word");
            content.AddContent(sequence + 9, word);
            content.CloseElement();
        }));
        // The captured Button is written into this option's Moves entry so MoveAsync can focus it
        // after the rerender.
        builder.AddComponentReferenceCapture(sequence + 10, reference => capture((Button)reference));
        builder.CloseComponent();
    }

    private void BuildShown(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FormField>(101);
        builder.AddComponentParameter(102, "Change", Change);
        builder.AddComponentParameter(103, "Label", Label);
        builder.AddComponentParameter(104, "Hint", Hint);
        builder.AddComponentParameter(105, "Note", Note);
        builder.AddComponentParameter(106, "Error", Error);
        builder.AddComponentParameter(107, "Errors", Errors);
        builder.AddComponentParameter(108, "Field", Field);
        builder.AddComponentParameter(109, "Id", ControlId);
        builder.AddComponentParameter(110, "EditMode", false);
        builder.AddComponentParameter(111, "Width", EffectiveWidth);
        builder.AddComponentParameter(112, "Display", Shown);
        builder.CloseComponent();
    }

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <summary>
    /// Default equality: Equals for types that override it, and reference identity otherwise.
    /// </summary>
    private static readonly EqualityComparer<TValue> Same = EqualityComparer<TValue>.Default;

    /// <summary>An option and its place among <i>all</i> of them, whatever its value.</summary>
    private sealed record Offered(TValue Value, int Index)
    {
        /// <summary>
        /// Equal to Index, so rows key and focus by position in Options rather than by value.
        /// </summary>
        public int Key => Index;
    }

    /// <summary>One chosen option's two buttons, so focus can return to them after a move.</summary>
    private sealed class Moves
    {
        public Button? Up { get; set; }

        public Button? Down { get; set; }
    }

    /// <summary>How many options stay in one column; a longer plain list goes into two.</summary>
    internal const int OneColumnAtMost = 5;
}
