using Misadex.Web.Components.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Fields;
/// <summary>
///   A page's stretch of a form: a heading naming what it gathers, optionally a note under it, and the
///   fields under that.
/// </summary>
/// <remarks>
///   The page's own heading is <c>h1</c>, so a section's heading is <c>h2</c> to <c>h6</c>.
/// </remarks>
public partial class FormSection : ComponentBase
{
  private const int HighestLevel = 2; // h2, under the page's own h1
  private const int LowestLevel = 6;

  /// <summary>
  ///   The heading's own level: <c>2</c> to <c>6</c>, the page's heading being <c>h1</c> and the deepest
  ///   level there is <c>h6</c>, so that it never stands above the page's own.
  /// </summary>
  [Parameter, EditorRequired]
  public int Level { get; set; }

  /// <summary>
  ///   The heading's text, which names what the section gathers.
  /// </summary>
  [Parameter, EditorRequired]
  public string Title { get; set; } = string.Empty;

  /// <summary>
  ///   A note shown under the heading.
  /// </summary>
  [Parameter]
  public string? Note { get; set; }

  /// <summary>
  ///   Whether these fields are editable, or none to inherit, as with <see cref="FieldArea.EditMode" />.
  /// </summary>
  [Parameter]
  public bool? EditMode { get; set; }

  /// <summary>
  ///   The record these fields are of, as with <see cref="FieldArea.Edited" />, flowing to every field
  ///   here.
  /// </summary>
  [Parameter]
  public IEditedRecord? Edited { get; set; }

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

  [Parameter, EditorRequired]
  public RenderFragment ChildContent { get; set; } = null!;

  private void Heading(RenderTreeBuilder builder)
  {
    // The level was checked in OnParametersSet, so the tag is always one of h2 to h6.
    builder.OpenElement(0, $"h{Level}");
    builder.AddAttribute(1, "class", "form-section__title");
    builder.AddContent(2, Title);
    builder.CloseElement();
  }

  protected override void OnParametersSet()
  {
    // Whitespace counts as no title; a section with nothing to name it fails rather than showing
    // an empty heading.
    if (string.IsNullOrWhiteSpace(Title))
    {
      throw new InvalidOperationException(
        "A form section is named by its title. A form's fields with nothing to name them stand in a FieldArea.");
    }

    // Both ends are included: 2 and 6 pass, and 1 or 7 fail.
    if (Level is < HighestLevel or > LowestLevel)
    {
      throw new InvalidOperationException(
        $"A form section's heading sits between {HighestLevel} and {LowestLevel}: it is inside a page, below the " +
        $"page's own heading, and it was given {Level}.");
    }
  }
}
