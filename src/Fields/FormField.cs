using Misadex.Application.Results;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Failures;
using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// One labelled field of a page: its label row, a hint bubble, its value, its note, and its messages, as the
/// design defines them (§21.29), the one composition of the label, the control, the hint, and the message
/// block, and the one ID a label, a control, an error and a hint share (§21.26.3), with
/// <c>aria-describedby</c> rendered only when it holds something real.
/// </summary>
/// <remarks>
/// Its children ARE the one value control (<c>&lt;TextField Name="…" /&gt;</c>, <c>&lt;OptionField&gt;</c>,
/// <c>&lt;NumberField&gt;</c>, a button field): the content receives the composed <see cref="FieldControl"/>
/// and hands its parts to the control, and that is ALL a page writes (§21.31).
/// When the field is not editing, <see cref="Display"/> or <see cref="DisplayText"/> is shown instead.
/// A <see cref="FieldFailure"/> below the value shows the messages of <see cref="Error"/> and
/// <see cref="Errors"/>. A record loaded during editing adds the other two failure shapes, over this same
/// frame: a <see cref="ConflictChoice"/> naming both values beneath the control when someone else changed
/// it, and a standing mark in the label for a value the field could not show at all.
/// </remarks>
public sealed class FormField : ComponentBase
{
    /// <summary>
    /// Cascades a panel's narrow-width flag to its fields: where a field names no <see cref="Width"/>, the
    /// flag narrows it (<see cref="WidthClass"/>).
    /// </summary>
    internal const string NarrowKindName = "Misadex.Fields.NarrowKind";

    /// <summary>
    /// Cascades one refusal to compose into a <b>field</b> (§10.21): a field carries the words of the
    /// inherited <see cref="UnreadableEntry"/> in its label while it edits.
    /// </summary>
    internal const string RefusalName = "Misadex.Fields.Refusal";

    /// <summary>
    /// Drawn once per instance, so the id stays the same across renders and the label, hint, note
    /// and failure ids derived from it do not move when the page re-renders.
    /// </summary>
    private readonly string generatedId = FieldIds.Next();

    /// <summary>
    /// The inherited <see cref="UnreadableEntry"/>, mute when none names this page's defect.
    /// </summary>
    [CascadingParameter(Name = RefusalName)]
    private UnreadableEntry? Refusal { get; set; }

    /// <summary>
    /// This page's <b>Edit mode</b>, inherited over the cascade from the <b>controller</b>: every field on
    /// a page edits, or none does (§10.20). One field may narrow itself through <see cref="EditMode"/>.
    /// </summary>
    [CascadingParameter(Name = "Misadex.Fields.EditMode")]
    private bool? InheritedEditMode { get; set; }

    /// <summary>
    /// Yes, when an enclosing panel narrows its fields (<see cref="NarrowKindName"/>).
    /// </summary>
    [CascadingParameter(Name = NarrowKindName)]
    private bool NarrowKind { get; set; }

    /// <summary>
    /// Yes, when this field is placed in a panel's folded <b>summary</b>, which takes compact text only, so
    /// a field there is refused on sight (§10.19).
    /// </summary>
    [CascadingParameter(Name = "Misadex.Panel.Summary")]
    private bool InSummary { get; set; }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // A field inside a folded summary is a layout error, so it fails on the first parameter
        // set instead of rendering something the summary cannot hold.
        if (InSummary)
        {
            // The message names the label, so the page author can find which field was put in the
            // summary.
            throw new InvalidOperationException(
                "A folded panel's Summary is compact text: give \"" + Label +
                "\" as a SummaryValue, not as a field.");
        }
    }

    /// <summary>The field's label.</summary>
    [Parameter]
    [EditorRequired]
    public string Label { get; set; } = string.Empty;

    /// <summary>The move made on this field, when the record behind the page is being edited (§21.32).</summary>
    [Parameter]
    public FieldChange? Change { get; set; }

    /// <summary>
    /// The guidance: reference copy (§9.15) shown in a bubble behind the label's tip; arbitrary content,
    /// since a hint may be prose some sentences long rather than a <see cref="string"/>.
    /// </summary>
    [Parameter]
    public RenderFragment? Hint { get; set; }

    /// <summary>
    /// Note copy for this field, drawn in a visible <c>&lt;p class="field__note"&gt;</c> paragraph.
    /// </summary>
    [Parameter]
    public RenderFragment? Note { get; set; }

    /// <summary>
    /// The single result error for this field: decides <c>aria-invalid</c> and the message tied by
    /// <c>aria-describedby</c> (§21.26.3).
    /// </summary>
    [Parameter]
    public ResultError? Error { get; set; }

    /// <summary>
    /// The result errors, possibly several for this field: the plural form of <see cref="Error"/>.
    /// </summary>
    [Parameter]
    public IReadOnlyList<ResultError>? Errors { get; set; }

    /// <summary>
    /// The member name this component reads its messages for out of <see cref="Error"/> and
    /// <see cref="Errors"/>.
    /// </summary>
    [Parameter]
    public string? Field { get; set; }

    /// <summary>
    /// The id this field's control is rendered with: the label's <c>for</c>, the <c>aria-describedby</c>
    /// target, and the failure's target (§21.33); the generated <see cref="FieldIds.Next"/> id stands
    /// where none is given, so every composed label still points to a real control.
    /// </summary>
    [Parameter]
    public string? Id { get; set; }

    /// <summary>
    /// This field's own <b>Edit mode</b> (§10.20), <see langword="null"/> (the default) to follow the
    /// <b>controller</b>'s: <see langword="false"/> draws the field shown even on a page that edits, so a
    /// role that must not edit a field draws it read-only (§7.17).
    /// </summary>
    [Parameter]
    public bool? EditMode { get; set; }

    /// <summary>
    /// How much of the row the composed <i>box</i> takes (§21.27): <c>Full</c> the whole row,
    /// <c>Narrow</c> a narrower box, winning over an inherited panel narrowing; otherwise that cascade
    /// decides, or the field stays full-width where none narrows. Four-word and longer fields stay
    /// <c>Full</c> (§10.15), a decision the caller makes for itself.
    /// </summary>
    [Parameter]
    public FieldWidth? Width { get; set; }

    /// <summary>
    /// The one value control (§21.31): receives the composed <see cref="FieldControl"/> and hands its parts
    /// to a <c>&lt;TextField&gt;</c>, <c>&lt;NumberField&gt;</c>, <c>&lt;OptionField&gt;</c>,
    /// <c>&lt;SelectField&gt;</c>, <c>&lt;DateField&gt;</c>, <c>&lt;TextAreaField&gt;</c>, <c>&lt;RichTextField&gt;</c>,
    /// <c>&lt;TableField&gt;</c>, <c>&lt;Switch&gt;</c>, or button field (§21.30); invoked once with the
    /// composed <see cref="FieldControl"/> while the field edits.
    /// </summary>
    [Parameter]
    public RenderFragment<FieldControl>? ChildContent { get; set; }

    /// <summary>
    /// The shown copy: when the field is not editing, it replaces the control entirely, and wins over
    /// <see cref="DisplayText"/>.
    /// </summary>
    [Parameter]
    public RenderFragment? Display { get; set; }

    /// <summary>
    /// The shown copy where a line computed in the page is what a user sees: drawn with the
    /// <c>field__text</c> class; unlike <see cref="Display"/>, a <see cref="string"/>. Where neither is
    /// given, or this is blank, a dash is shown.
    /// </summary>
    [Parameter]
    public string? DisplayText { get; set; }

    /// <summary>
    /// Caller attributes for the <i>shown</i> composed element (§21.27): <c>class</c> is joined with the
    /// shown element's own class, every other attribute passes through, except <c>aria-describedby</c>,
    /// which the field sets when it has a description.
    /// </summary>
    [Parameter]
    public IReadOnlyDictionary<string, object>? ValueAttributes { get; set; }

    /// <summary>Yes, when <see cref="ChildContent"/> draws this field editable.</summary>
    internal bool IsEditing => ChildContent != null && (EditMode ?? InheritedEditMode ?? true);

    /// <summary>
    /// An explicit Id always wins. The generated one only stands in, so a caller who sets Id must
    /// keep it unique on the page.
    /// </summary>
    private string ControlId => Id ?? generatedId;

    /// <summary>
    /// Yes, when this field has at least one message: what <see cref="FieldIds.Control"/>'s invalid-state
    /// attributes read (§21.26.3).
    /// </summary>
    private bool IsInvalid => FieldFailure.ConcernsAny(Error, Errors, Field);

    /// <summary>
    /// Rebuilt on every read from the current parameters, so the control and the shown element
    /// always see the same description as this render.
    /// </summary>
    private FieldControl Control
    {
        get
        {
            var controlId = ControlId;
            var hasHint = Hint != null;
            var invalid = IsInvalid;
            var hasNote = Note != null;
            // Revert, conflict and changed-by-other apply only while editing. A shown field never
            // offers them, even when Change carries them.
            var canRevert = IsEditing && Change?.Undo != null;
            var inConflict = IsEditing && Change?.Conflict != null;
            var changedByOther = IsEditing && (Change?.ChangedByOther ?? false);

            return FieldIds.Control(
                controlId, hasHint, invalid, hasNote,
                canRevert, inConflict, changedByOther);
        }
    }

    /// <summary>
    /// Caller attributes with the shown element's class joined in, plus the control's
    /// <c>aria-describedby</c> when it describes something (§21.26.3).
    /// </summary>
    private IReadOnlyDictionary<string, object>? ShownAttributes
    {
        // A new dictionary each time, so the caller's ValueAttributes are never written into.
        get
        {
            // The class is joined first. Setting aria-describedby afterwards replaces any value
            // the caller passed under that key.
            var attributes = new Dictionary<string, object>(ClassAttributes.With(ValueAttributes, "field__shown"));
            var describedBy = Control.DescribedBy;
            // Left out when there is nothing to describe, so aria-describedby never points at ids
            // that are not in the page.
            if (describedBy != null)
            {
                attributes["aria-describedby"] = describedBy;
            }

            return attributes;
        }
    }

    /// <summary>
    /// The field's classes: its width modifier, and whether it is edited or shown.
    /// </summary>
    private string ClassName
    {
        get
        {
            // A null Width becomes the enum's default value, which falls to the switch's last arm,
            // where the panel's narrowing flag decides.
            var width = WidthClass(Width.GetValueOrDefault(), NarrowKind);
            return "field" + width + " " + (IsEditing ? "field--edited" : "field--shown");
        }
    }

    /// <summary>
    /// The modifier (leading space) for a field's effective <i>width</i> (§21.27): the caller's explicit
    /// <paramref name="width"/> wins, otherwise a panel's narrowing (the cascaded flag) narrows, the
    /// remainder stays full width.
    /// </summary>
    internal static string WidthClass(FieldWidth width, bool narrowKind) => width switch
    {
        FieldWidth.Narrow => " field--narrow",
        FieldWidth.Full => " field--full",
        _ => narrowKind ? " field--narrow" : string.Empty
    };

    /// <summary>
    /// The sequence numbers are fixed constants, one per call site, so the diff can match frames
    /// between renders. Reusing or reordering them across branches breaks that matching.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", ClassName);
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "field__head");
        // While editing the label is a real label tied to the control by for. When shown, it is a
        // plain span, because there is no control to point at.
        if (IsEditing)
        {
            __builder.OpenElement(4, "label");
            __builder.AddAttribute(5, "class", "field__label");
            __builder.AddAttribute(6, "for", ControlId);
            __builder.AddContent(7, Label);
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(8, "span");
            __builder.AddAttribute(9, "class", "field__label");
            __builder.AddContent(10, Label);
            __builder.CloseElement();
        }

        if (IsEditing)
        {
            // Only the refusal's Mark decides whether the slot is drawn. Corrected only changes
            // the class and the glyph once a mark is there.
            var marker = Refusal?.Mark;
            if (marker != null)
            {
                __builder.OpenElement(11, "span");
                __builder.AddAttribute(12, "class", "field-refusal-slot");
                __builder.OpenElement(13, "span");
                __builder.AddAttribute(14, "class", Refusal!.Corrected ? "field-refusal field-refusal--corrected" : "field-refusal");
                __builder.OpenComponent<Icon>(15);
                __builder.AddComponentParameter(16, "Glyph", Refusal.Corrected ? Glyph.Attention : Glyph.Failure);
                __builder.CloseComponent();
                __builder.AddMarkupContent(17, "\n                    ");
                __builder.OpenElement(18, "span");
                __builder.AddAttribute(19, "class", "field-refusal__words");
                // The words get a derived id so the control can point at the refusal text, the
                // same way it does for the hint, note and failure.
                __builder.AddAttribute(20, "id", FieldIds.RefusalOf(ControlId));
                __builder.AddContent(21, marker);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        // The change marks sit in the label row and appear only while editing, in line with
        // canRevert and inConflict in Control.
        if (IsEditing && Change is { } change)
        {
            __builder.OpenComponent<ChangeMarks>(22);
            __builder.AddComponentParameter(23, "Label", Label);
            __builder.AddComponentParameter(24, "ControlId", ControlId);
            __builder.AddComponentParameter(25, "Change", change);
            __builder.CloseComponent();
        }

        // The hint shows in both modes, so a read-only field still offers its guidance.
        if (Hint != null)
        {
            __builder.OpenComponent<FieldTip>(26);
            __builder.AddComponentParameter(27, "Label", Label);
            __builder.AddComponentParameter(28, "Id", FieldIds.HintOf(ControlId));
            __builder.AddAttribute(29, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddContent(30, Hint);
            }
            ));
            __builder.CloseComponent();
        }

        __builder.CloseElement();
        // IsEditing already requires ChildContent, so the second check only repeats that. The
        // content is called with a fresh Control each render.
        if (IsEditing && ChildContent != null)
        {
            __builder.AddContent(31, ChildContent(Control));
        }
        else
        {
            __builder.OpenElement(32, "div");
            // Passing ShownAttributes rather than ValueAttributes keeps the field__shown class and
            // the described-by link.
            __builder.AddMultipleAttributes(33, ShownAttributes);
            // Display wins over DisplayText. A blank or whitespace DisplayText counts as missing
            // and falls through to the dash.
            if (Display != null)
            {
                __builder.AddContent(34, Display);
            }
            else if (!string.IsNullOrWhiteSpace(DisplayText))
            {
                __builder.OpenElement(35, "span");
                __builder.AddAttribute(36, "class", "field__text");
                __builder.AddContent(37, DisplayText);
                __builder.CloseElement();
            }
            else
            {
                __builder.AddContent(38, "–");
            }

            __builder.CloseElement();
        }

        // Drawn below the value and above the note, so the choice sits next to the control it
        // concerns. ChangedBy is read from the same Change instance.
        if (IsEditing && Change?.Conflict is { } conflict)
        {
            __builder.OpenComponent<ConflictChoice>(39);
            __builder.AddComponentParameter(40, "Label", Label);
            __builder.AddComponentParameter(41, "ControlId", ControlId);
            __builder.AddComponentParameter(42, "Conflict", conflict);
            __builder.AddComponentParameter(43, "ChangedBy", Change.ChangedBy);
            __builder.CloseComponent();
        }

        if (Note != null)
        {
            __builder.OpenElement(44, "p");
            __builder.AddAttribute(45, "class", "field__note");
            __builder.AddAttribute(46, "id", FieldIds.NoteOf(ControlId));
            __builder.AddContent(47, Note);
            __builder.CloseElement();
        }

        // Always rendered, even without errors. A null Field is passed as empty.
        __builder.OpenComponent<FieldFailure>(48);
        __builder.AddComponentParameter(49, "Error", Error);
        __builder.AddComponentParameter(50, "Errors", Errors);
        __builder.AddComponentParameter(51, "Field", Field ?? string.Empty);
        __builder.AddComponentParameter(52, "Id", FieldIds.FailureOf(ControlId));
        __builder.CloseComponent();
        __builder.CloseElement();
    }
}
