using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// The marks a field shows when its value no longer says what the record holds. There are two. The first is the Changed mark
/// (see <see cref="ChangedMark"/>), shown while the change can be undone. The second is a footnote saying that another person
/// changed the value.
/// </summary>
public class ChangeMarks : ComponentBase
{
    /// <summary>
    /// A record of the field's change; Undo and ChangedByOther decide which of the two marks
    /// render, and neither may show.
    /// </summary>
    [Parameter, EditorRequired]
    public FieldChange Change { get; set; } = default!;

    /// <summary>
    /// The footnote's words. They name who made the change when that is known, and otherwise say only that another person
    /// changed it.
    /// </summary>
    private string Words => Change.ChangedBy is not null
        ? Text["Fields.ChangedByOtherNamed", Change.ChangedBy].Value : Text["Fields.ChangedByOther"].Value;

    [Inject]
    private IStringLocalizer<Components.Localization.ComponentText> Text { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The Changed mark, while the change can be undone.
        if (Change.Undo is not null)
        {
            // ChangedMark only renders when Undo is non-null, so its own null check on Undo covers
            // an Undo cleared between render and click.
            __builder.OpenComponent<ChangedMark>(0);
            __builder.AddComponentParameter(1, nameof(ChangedMark.Label), Label);
            __builder.AddComponentParameter(2, nameof(ChangedMark.ControlId), ControlId);
            __builder.AddComponentParameter(3, nameof(ChangedMark.Change), Change);
            __builder.CloseComponent();
        }

        // The footnote, while another person's change stands.
        if (Change.ChangedByOther)
        {
            // Sequence numbers 4 to 14 stay fixed whether or not the Changed mark above rendered,
            // which keeps the diff stable when either mark comes or goes.
            __builder.OpenElement(4, "span");
            __builder.AddAttribute(5, "class", "field-other-slot");
            __builder.OpenElement(6, "span");
            __builder.AddAttribute(7, "class", "field-other");
            __builder.OpenComponent<Icon>(8);
            __builder.AddComponentParameter(9, nameof(Icon.Glyph), Glyph.People);
            __builder.CloseComponent();
            __builder.AddMarkupContent(10, "\n            ");
            __builder.OpenElement(11, "span");
            __builder.AddAttribute(12, "class", "field-other__words");
            // Id derived from ControlId, like the Changed word's, so the control can reference
            // this footnote by id.
            __builder.AddAttribute(13, "id", FieldIds.ChangedByOtherOf(ControlId));
            __builder.AddContent(14, Words);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    [Parameter, EditorRequired]
    public string Label { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string ControlId { get; set; } = string.Empty;
}
