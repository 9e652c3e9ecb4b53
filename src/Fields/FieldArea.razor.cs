using System.Diagnostics.CodeAnalysis;
using Misadex.Web.Components.Controls;
using Microsoft.AspNetCore.Components;

namespace Misadex.Web.Components.Fields;
/// <summary>
///   Stands a contiguous run of fields in as many columns as its width holds, so that a narrow form
///   reads as one column and a wide one beside another.
/// </summary>
public partial class FieldArea : ComponentBase
{
  internal const string EditModeName = "Misadex.Fields.EditMode";
  internal const string EditedName = "Misadex.Fields.Edited";

  [CascadingParameter(Name = EditModeName)]
  private bool? Inherited { get; set; }

  /// <summary>
  ///   The record being edited, as an enclosing area passes it down.
  /// </summary>
  [CascadingParameter(Name = EditedName)]
  private IEditedRecord? InheritedEdited { get; set; }

  /// <summary>
  ///   This area's record, or none to inherit the enclosing one's (see <see cref="FieldGroup" />).
  /// </summary>
  [Parameter]
  public IEditedRecord? Edited { get; set; }

  /// <summary>
  ///   Whether these fields are editable, or none to inherit the enclosing area's (see
  ///   <see cref="FieldGroup" />).
  /// </summary>
  [Parameter]
  public bool? EditMode { get; set; }

  /// <summary>
  ///   How tightly these fields sit, or none to leave it to the layout around them.
  /// </summary>
  [Parameter]
  public FieldDensity? Density { get; set; }

  /// <summary>
  ///   Where the labels sit against these fields' boxes, or none to leave it to the layout around them.
  /// </summary>
  [Parameter]
  public LabelPlacement? LabelPlacement { get; set; }

  /// <summary>
  /// Content is required; the area only lays out what it is given.
  /// </summary>
  [Parameter, EditorRequired]
  public RenderFragment ChildContent { get; set; } = null!;

  [Parameter(CaptureUnmatchedValues = true)]
  public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

  /// <summary>
  ///   The host element.
  /// </summary>
  public ElementReference Element { get; private set; }

  /// <summary>
  /// The area's own setting wins; when it has none, the enclosing area's applies, and when neither
  /// has one it stays null, which the markup treats as editing.
  /// </summary>
  private bool? Resolved => EditMode ?? Inherited;

  /// <summary>
  ///   This area's record if it has one, else its parent's.
  /// </summary>
  private IEditedRecord? ResolvedEdited => Edited ?? InheritedEdited;

  /// <summary>
  /// The layout classes are joined to whatever attributes the caller passed, so a caller's own
  /// class still reaches the host element.
  /// </summary>
  private IReadOnlyDictionary<string, object>? Attributes => AdditionalAttributes.With(
    FieldLayoutClasses.With("field-area", Density, LabelPlacement));

  /// <remarks>
  ///   The fixed column layouts were removed; an area that is still given one fails rather than ignoring it.
  /// </remarks>
  protected override void OnParametersSet()
  {
    // The attribute names are compared without regard to case, so "columns" fails just as
    // "Columns" does.
    var removed = AdditionalAttributes?.Keys.FirstOrDefault(IsRemovedLayout);

    if (removed is not null)
    {
      throw new InvalidOperationException(
        $"A field area has no {removed} any more: it stands its fields in as many columns as its width holds. " +
        $"Leave {removed} out.");
    }
  }

  private static bool IsRemovedLayout(string attribute) => "OneToARow".Equals(attribute, StringComparison.OrdinalIgnoreCase) ||
    "Columns".Equals(attribute, StringComparison.OrdinalIgnoreCase);
}
