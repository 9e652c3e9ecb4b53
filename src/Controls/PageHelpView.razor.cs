#nullable enable

using System;
using System.Threading;
using Misadex.Web.Components.Dialogues;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Shortcuts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Controls
{
/// <summary>
/// The body of the page-help dialogue: an application describes its page here, and the
/// dialogue puts that description next to the keyboard shortcuts that apply to the page now.
/// </summary>
public class PageHelpView : ComponentBase, IDisposable
{
  /// <summary>
  /// Shared by every instance in the process, so each dialogue gets its own element id even when
  /// several circuits render at once.
  /// </summary>
  private static long last;

  /// <summary>
  /// Interlocked keeps two instances created on different threads from getting the same number; the
  /// id ties the section's aria-labelledby to its heading.
  /// </summary>
  private readonly string shortcutsId = $"misadex-page-help-shortcuts-{Interlocked.Increment(ref last)}";
  private KeyboardShortcuts? shortcuts;

  /// <summary>The page's heading, named in the dialogue's title. May be omitted entirely.</summary>
  [Parameter] public string? Heading { get; set; }

  /// <summary>The help text itself: anything presentational, possibly paragraphs or a list.</summary>
  [Parameter] public RenderFragment? Help { get; set; }

  /// <summary>Address of the article that fuller help links to.</summary>
  [Parameter] public string? Article { get; set; }

  /// <summary>
  /// When set, the heading of the keyboard shortcuts is marked for focus, so the dialogue
  /// opens at the shortcuts rather than at the top of the help text.
  /// </summary>
  [Parameter] public bool AtShortcuts { get; set; }

  /// <summary>
  /// A blank heading falls back to the generic entry title instead of a title with an empty name in
  /// it.
  /// </summary>
  private string Title => string.IsNullOrWhiteSpace(Heading)
    ? Text["PageHelp.Entry"]
    : Text["PageHelp.Title", Heading];

  protected override void OnInitialized()
  {
    // Optional: without keyboard shortcuts the dialogue still works.
    shortcuts = Services.GetService<KeyboardShortcuts>();
    if (shortcuts is not null) { shortcuts.Changed += ShortcutsChanged; }
  }

  /// <summary>
  /// The event may be raised outside this component's renderer context, so the re-render is
  /// marshalled through InvokeAsync.
  /// </summary>
  private void ShortcutsChanged() => InvokeAsync(StateHasChanged);

  public void Dispose()
  {
    // Unsubscribing matters because the service can outlive the dialogue; a left-over handler
    // would keep the component alive and call StateHasChanged on it.
    if (shortcuts is not null) { shortcuts.Changed -= ShortcutsChanged; }
  }
  [Inject] private IServiceProvider Services { get; set; } = null!;

  [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<DialogueView>(0);
    builder.AddComponentParameter(1, "Title", Title);
    builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
    {
      if (Help is not null)
      {
        content.OpenElement(3, "div");
        content.AddAttribute(4, "class", "page-help__text");
        content.AddContent(5, Help);
        content.CloseElement();
      }
      if (Article is not null)
      {
        content.OpenElement(6, "p");
        content.AddAttribute(7, "class", "page-help__article");
        content.OpenElement(8, "a");
        content.AddAttribute(9, "href", Article);
        content.AddContent(10, Text["PageHelp.Article"].Value);
        content.CloseElement();
        content.CloseElement();
      }
      // The shortcuts section and its heading appear only when at least one shortcut is listed, so
      // an empty heading is never shown.
      if (shortcuts is { Listed: { Count: > 0 } })
      {
        content.OpenElement(11, "section");
        content.AddAttribute(12, "class", "page-help__shortcuts");
        content.AddAttribute(13, "aria-labelledby", shortcutsId);
        content.OpenElement(14, "p");
        content.AddAttribute(15, "class", "page-help__heading" + (AtShortcuts ? " focus" : null));
        content.AddAttribute(16, "id", shortcutsId);
        // tabindex -1 lets the heading take focus from script when AtShortcuts marks it, without
        // adding it to the tab order.
        content.AddAttribute(17, "tabindex", "-1");
        content.AddContent(18, Text["Shortcuts.Entry"].Value);
        content.CloseElement();
        content.AddMarkupContent(19, "\n            ");
        content.OpenComponent<KeyboardShortcutList>(20);
        content.CloseComponent();
        content.CloseElement();
      }
    }));
    builder.CloseComponent();
  }
}
}
