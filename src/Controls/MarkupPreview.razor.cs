#nullable enable

using System.Collections.Generic;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Controls
{
/// <summary>
/// Shows a single piece of trusted markup: a document the application wrote, stored
/// against a record, or a rendered body of HTML.
/// </summary>
/// <remarks>
/// <para>
/// The markup goes into an <c>iframe</c> through <c>srcdoc</c>, with an empty <c>sandbox</c>
/// and no referrer, so it runs no scripts and stays apart from the document around it.
/// </para>
/// <para>
/// When there is no markup, a paragraph says so instead, in the words of <see cref="Empty"/>
/// or the library's own localized text.
/// </para>
/// </remarks>
public class MarkupPreview : ComponentBase
{
  /// <summary>Markup to show. It is given no wrapper here: a plain document or fragment goes in unchanged.</summary>
  [Parameter, EditorRequired] public string Html { get; set; } = null!;

  /// <summary>Title given to the frame.</summary>
  [Parameter, EditorRequired] public string? Title { get; set; } = string.Empty;

  /// <summary>What to show when there is no markup. When left out the paragraph says so in the library's localized words.</summary>
  [Parameter] public string? Empty { get; set; }

  /// <summary>
  /// Passes attributes through to the <c>iframe</c>; the attributes that come ready-made here
  /// win over one of the same name given by the caller. The empty paragraph does not take them.
  /// </summary>
  [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

  [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    // Blank or whitespace-only markup counts as none, so a frame is never rendered empty.
    if (string.IsNullOrWhiteSpace(Html))
    {
      builder.OpenElement(0, "p");
      builder.AddAttribute(1, "class", "markup-preview markup-preview--empty");
      // A caller's Empty wins, even an empty string; only null falls back to the localized text.
      builder.AddContent(2, Empty ?? Text["MarkupPreview.Empty"].Value);
      builder.CloseElement();
      return;
    }
    builder.OpenElement(3, "iframe");
    // Caller attributes go in first so the fixed ones after them overwrite any of the same name;
    // moving this line below would let a caller replace the sandbox or the srcdoc.
    builder.AddMultipleAttributes(4, AdditionalAttributes);
    builder.AddAttribute(5, "class", "markup-preview");
    builder.AddAttribute(6, "title", Title);
    // An empty sandbox value applies every restriction at once: no scripts, no forms, no
    // same-origin access. Any token added here lifts one of them.
    builder.AddAttribute(7, "sandbox", "");
    builder.AddAttribute(8, "referrerpolicy", "no-referrer");
    // srcdoc carries the markup as an attribute value, so it needs no escaping here; the renderer
    // encodes it.
    builder.AddAttribute(9, "srcdoc", Html);
    builder.CloseElement();
  }
}
}
