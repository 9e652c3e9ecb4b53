#nullable enable

using System;
using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Controls
{
/// <summary>
/// One note among those that <see cref="PinnedNotes"/> hangs together as a board.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="Heading"/> is a fragment rather than a string, so it can carry text, links or
/// any other markup the caller writes.
/// </para>
/// </remarks>
public class PinnedNote : ComponentBase
{
  /// <summary>
  /// What the note is for, shown as its title.
  /// </summary>
  [Parameter, EditorRequired] public RenderFragment Heading { get; set; } = null!;

  /// <summary>A glyph marking what the note is about. Optional.</summary>
  [Parameter] public Glyph? Glyph { get; set; }

  /// <summary>The facts the note carries. Optional, for a note that only names and links.</summary>
  [Parameter] public RenderFragment? ChildContent { get; set; }

  /// <summary>Supporting text shown after the note's body. Optional.</summary>
  [Parameter] public RenderFragment? Supporting { get; set; }

  /// <summary>Buttons the note carries. Optional, for a note with no actions.</summary>
  [Parameter] public RenderFragment? Actions { get; set; }

  /// <summary>
  /// Cascaded by PinnedNotes; it is used only to check that the note sits inside a board.
  /// </summary>
  [CascadingParameter] private PinnedNotes? Board { get; set; }

  protected override void OnParametersSet()
  {
    // Checked on every parameter set, so a note rendered outside a board fails at once instead of
    // producing a stray li outside any list.
    if (Board is null)
    {
      throw new InvalidOperationException(
        "A pinned note hangs among the others: declare it inside PinnedNotes, which lays the notes out.");
    }
  }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    // The note renders its own li, which is why it must sit inside the ul that PinnedNotes draws.
    builder.OpenElement(0, "li");
    builder.AddAttribute(1, "class", "pinned-notes__item");
    builder.OpenElement(2, "article");
    builder.AddAttribute(3, "class", "pinned-note");
    builder.OpenElement(4, "div");
    builder.AddAttribute(5, "class", "pinned-note__heading");
    // With no glyph, the title is the only thing in the heading row; no empty glyph span is left
    // behind.
    if (Glyph is { } glyph)
    {
      builder.OpenElement(6, "span");
      builder.AddAttribute(7, "class", "pinned-note__glyph");
      builder.OpenComponent<Icon>(8);
      builder.AddComponentParameter(9, "Glyph", glyph);
      builder.CloseComponent();
      builder.CloseElement();
    }
    builder.OpenElement(10, "div");
    builder.AddAttribute(11, "class", "pinned-note__title");
    builder.AddContent(12, Heading);
    builder.CloseElement();
    builder.CloseElement();
    if (ChildContent is not null)
    {
      builder.OpenElement(13, "div");
      builder.AddAttribute(14, "class", "pinned-note__body");
      builder.AddContent(15, ChildContent);
      builder.CloseElement();
    }
    if (Supporting is not null)
    {
      builder.OpenElement(16, "div");
      builder.AddAttribute(17, "class", "pinned-note__supporting");
      builder.AddContent(18, Supporting);
      builder.CloseElement();
    }
    if (Actions is not null)
    {
      builder.OpenElement(19, "div");
      builder.AddAttribute(20, "class", "pinned-note__actions");
      builder.AddContent(21, Actions);
      builder.CloseElement();
    }
    builder.CloseElement();
    builder.CloseElement();
  }
}
}
