#nullable enable

using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Controls
{

/// <summary>
/// The notes that hang together as a board, laid out as a list; the notes it holds are
/// <see cref="PinnedNote"/> cards, to which the board cascades itself.
/// </summary>
public class PinnedNotes : ComponentBase
{
  /// <summary>The notes the board is made of.</summary>
  [Parameter, EditorRequired] public RenderFragment ChildContent { get; set; } = null!;

  /// <summary>
  /// Passes attributes through to the list element that holds the notes, together with the
  /// board's own class.
  /// </summary>
  [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

  /// <summary>
  /// Merges the caller's attributes with the board's own class, so a caller's class is added to
  /// pinned-notes rather than replacing it.
  /// </summary>
  private IReadOnlyDictionary<string, object> Attributes
    => ClassAttributes.With(AdditionalAttributes, "pinned-notes");

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "ul");
    builder.AddMultipleAttributes(1, Attributes);
    // The board cascades itself so each PinnedNote can confirm it has a parent.
    builder.OpenComponent<CascadingValue<PinnedNotes>>(2);
    builder.AddComponentParameter(3, "Value", this);
    // IsFixed means the cascade never notifies subscribers of a change, which is sound because the
    // value is always this same instance.
    builder.AddComponentParameter(4, "IsFixed", true);
    builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content => content.AddContent(6, ChildContent)));
    builder.CloseComponent();
    builder.CloseElement();
  }
}
}
