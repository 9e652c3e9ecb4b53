using Misadex.Web.Components.Fields;
using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Controls;

/// <summary>
/// The panel that shows a record, with the edit switch and the edit commands in its footer.
/// </summary>
/// <remarks>
/// <para>
/// It composes the parts that already existed. You shape what it shows the way you shape <see
/// cref="Panel"/>, by filling its regions, and you lay it out the way you lay out <see
/// cref="FieldArea"/>, which is what its content is.
/// </para>
/// <para>
/// <b>Editing is given, and it is remembered.</b> You give <see cref="Editing"/>, and when you
/// leave it out the panel sits at reading and keeps where it sets itself to.
/// </para>
/// <para>
/// <b>Folding is given the same way.</b> <see cref="Folded"/> is taken once, and again on every
/// pass while somebody listens to <see cref="FoldedChanged"/>; otherwise the panel keeps its own
/// fold. While the record is being edited the panel is not folded.
/// </para>
/// </remarks>
public class EditablePanel : ComponentBase
{
    /// <summary>The heading over the record.</summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>A mark on the heading.</summary>
    [Parameter]
    public Glyph? Glyph { get; set; }

    /// <summary>How deep the panel stands in the page.</summary>
    [Parameter]
    public int Level { get; set; }

    /// <summary>Something the reader might want to know.</summary>
    [Parameter]
    public string? Note { get; set; }

    /// <summary>What is in the panel: the <see cref="FieldArea"/>, or the rows, whatever is being shown.</summary>
    [Parameter, EditorRequired]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>Whether it is switched for editing. Leave it out, and the panel sits at reading.</summary>
    [Parameter]
    public bool Editing { get; set; }

    /// <summary>Hears of the switch, whether it was yours or the panel's.</summary>
    [Parameter]
    public EventCallback<bool> EditingChanged { get; set; }

    /// <summary>
    /// When there is a reason the record may not be edited, such as a permission, that may be
    /// read, and the switch stays where it was.
    /// </summary>
    [Parameter]
    public string? EditDisabledReason { get; set; }

    /// <summary>
    /// Whether the record has changed since it came to be what it is, which is what turns the
    /// confirmation of leaving on.
    /// </summary>
    /// <remarks>
    /// It is taken together with what <see cref="Edited"/> says.
    /// </remarks>
    [Parameter]
    public bool? Changed { get; set; }

    /// <summary>
    /// The record being edited, given to the <see cref="FieldArea"/> and to the commands, which
    /// put it back and ask it for the stored copy.
    /// </summary>
    [Parameter]
    public IEditedRecord? Edited { get; set; }

    /// <summary>How tall the rows are, which every field at the panel's depth shares.</summary>
    [Parameter]
    public FieldDensity? Density { get; set; }

    /// <summary>Where each label goes, which every field at the panel's depth shares.</summary>
    [Parameter]
    public LabelPlacement? LabelPlacement { get; set; }

    /// <summary>While a question goes to the service.</summary>
    [Parameter]
    public bool Busy { get; set; }

    /// <summary>Save.</summary>
    [Parameter]
    public EventCallback OnSave { get; set; }

    /// <summary>Put it back.</summary>
    [Parameter]
    public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Invoked when switching to editing finds that the stored record has changed: this is where
    /// it is read again.
    /// </summary>
    [Parameter]
    public EventCallback OnReadAgain { get; set; }

    /// <summary>
    /// Whether the switch may be offered at all.
    /// </summary>
    /// <remarks>
    /// The switch then is not drawn, rather than being drawn and refused.
    /// </remarks>
    [Parameter]
    public bool CanEdit { get; set; } = true;

    /// <summary>
    /// Whether it may be asked of somebody who has switched and changed something, whether they
    /// mean to leave without a decision.
    /// </summary>
    /// <remarks>
    /// It is handed to the edit commands, which ask through <see cref="UnsavedChanges"/>.
    /// </remarks>
    [Parameter]
    public bool WarnOnLeave { get; set; } = true;

    /// <summary>
    /// The footer is drawn while the switch may be offered, and also while editing is on even when
    /// it may no longer be offered, so that a draft can still be saved or put back.
    /// </summary>
    private RenderFragment? Actions => CanEdit || Editing ? OpenedActions() : null;

    /// <summary>
    /// The edit commands get the panel's own handlers, so a switch made there also moves this
    /// panel's Editing and reaches whoever listens to EditingChanged.
    /// </summary>
    private RenderFragment OpenedActions() => builder =>
    {
        builder.OpenComponent<EditActions>(20);
        builder.AddComponentParameter(21, "Editing", Editing);
        builder.AddComponentParameter(22, "EditingChanged", EventCallback.Factory.Create<bool>(this, SwitchAsync));
        builder.AddComponentParameter(23, "CanEdit", CanEdit);
        builder.AddComponentParameter(24, "Busy", Busy);
        builder.AddComponentParameter(25, "EditDisabledReason", EditDisabledReason);
        builder.AddComponentParameter(26, "Changed", Changed);
        builder.AddComponentParameter(27, "Edited", Edited);
        builder.AddComponentParameter(28, "WarnOnLeave", WarnOnLeave);
        builder.AddComponentParameter(29, "OnSave", EventCallback.Factory.Create(this, OnSave));
        builder.AddComponentParameter(30, "OnCancel", EventCallback.Factory.Create(this, OnCancel));
        builder.AddComponentParameter(31, "OnReadAgain", EventCallback.Factory.Create(this, OnReadAgain));
        // Handed as a function rather than a value, because the field area is only captured after
        // it is drawn; the commands ask for it when editing begins.
        builder.AddComponentParameter(32, "FocusOnEdit", new Func<FieldArea?>(() => area));
        builder.CloseComponent();
        builder.AddMarkupContent(33, "\n");
    };

    /// <summary>Whether the panel may be folded for reading at all.</summary>
    [Parameter]
    public bool Foldable { get; set; }

    /// <summary>
    /// Whether it is folded.
    /// </summary>
    [Parameter]
    public bool Folded { get; set; }

    /// <summary>Hears of the folder.</summary>
    [Parameter]
    public EventCallback<bool> FoldedChanged { get; set; }

    /// <summary>How the fold looks, which <see cref="Panel"/> draws.</summary>
    [Parameter]
    public RenderFragment? Summary { get; set; }

    /// <summary>More behind the fold.</summary>
    [Parameter]
    public RenderFragment? Info { get; set; }

    /// <summary>
    /// Whether <see cref="Folded"/> has been taken once; after that, with nobody listening, the
    /// panel keeps its own fold.
    /// </summary>
    private bool foldedGiven;
    /// <summary>
    /// Set by the reference capture on each draw; null until the content has been drawn once.
    /// </summary>
    private FieldArea? area;
    private bool folded;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Panel>(0);
        builder.AddComponentParameter(1, "Title", Title);
        builder.AddComponentParameter(2, "Glyph", Glyph);
        builder.AddComponentParameter(3, "Level", Level);
        builder.AddComponentParameter(4, "Note", Note);
        builder.AddComponentParameter(5, "Footer", Actions);
        builder.AddComponentParameter(6, "Foldable", Foldable);
        // While editing the fold is overridden, but the panel's own fold is kept, so the panel
        // folds again when editing ends if it was folded before.
        builder.AddComponentParameter(7, "Folded", folded && !Editing);
        builder.AddComponentParameter(8, "FoldedChanged", EventCallback.Factory.Create<bool>(this, FoldAsync));
        builder.AddComponentParameter(9, "Summary", Summary);
        builder.AddComponentParameter(10, "Info", Info);
        builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<FieldArea>(12);
            // The cast makes the field area's edit mode given, so it follows the panel rather than
            // deciding for itself.
            content.AddComponentParameter(13, "EditMode", (bool?)Editing);
            content.AddComponentParameter(14, "Edited", Edited);
            content.AddComponentParameter(15, "Density", Density);
            content.AddComponentParameter(16, "LabelPlacement", LabelPlacement);
            content.AddComponentParameter(17, "ChildContent", (RenderFragment)(fields => fields.AddContent(18, ChildContent)));
            // Captured so that the first field can take the focus when editing begins.
            content.AddComponentReferenceCapture(19, value => area = (FieldArea)value);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        // Folded is taken on the first pass, and on every later pass only while someone listens;
        // without a listener a parent passing the same Folded again would undo a fold the user
        // made.
        if (!foldedGiven || FoldedChanged.HasDelegate)
        {
            folded = Folded;
            foldedGiven = true;
        }
    }

    private async Task FoldAsync(bool now)
    {
        // The fold is kept here first, so that it holds even when nobody listens and Folded is not
        // given back.
        folded = now;
        await FoldedChanged.InvokeAsync(now);
    }

    private async Task SwitchAsync(bool editing)
    {
        // Editing is set here as well as reported, so that the panel shows editing even when the
        // parent does not bind Editing.
        Editing = editing;
        await EditingChanged.InvokeAsync(editing);
    }
}
