using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Fields;
/// <summary>
///   A mark, an information glyph (<see cref="Glyph.Information" />), standing beside a label, that opens a
///   wider hint on a click; the mark is left out of the tab order, and escape or a loss of focus shuts the
///   hint again.
/// </summary>
public partial class FieldTip : ComponentBase, IAsyncDisposable
{
  private const string Module = "./_content/Misadex.Web.Components/misadex.js";

  private IJSObjectReference? script;
  private bool open;
  private bool dismissed;

  [Inject]
  private IJSRuntime JavaScript { get; set; } = null!;

  [Inject]
  private IStringLocalizer<ComponentText> Text { get; set; } = null!;

  /// <summary>
  ///   The label the mark stands beside; the mark's spoken name is made from it unless
  ///   <see cref="MarkLabel" /> is given.
  /// </summary>
  [Parameter, EditorRequired]
  public string Label { get; set; } = string.Empty;

  /// <summary>The hint itself.</summary>
  [Parameter, EditorRequired]
  public RenderFragment ChildContent { get; set; } = null!;

  /// <summary>
  ///   The mark's own spoken name, in place of the one made from <see cref="Label" />.
  /// </summary>
  [Parameter]
  public string? MarkLabel { get; set; }

  /// <summary>
  ///   The hint's element id, by which a control refers to it as its description.
  /// </summary>
  [Parameter, EditorRequired]
  public string Id { get; set; } = string.Empty;

  /// <summary>
  /// A dismissed hint shows the dismissed class whatever the open flag holds, so escape overrides a
  /// hint opened by a click.
  /// </summary>
  private string ClassName => !dismissed
    ? open ? "field-tip field-tip--open" : "field-tip"
    : "field-tip field-tip--dismissed";

  /// <summary>
  ///   Opens or shuts the hint.
  /// </summary>
  private void Toggle()
  {
    open = !open;
    // Any click clears a dismissal, so a hint shut with escape opens again on the next click.
    dismissed = false;
  }

  private void Close()
  {
    open = false;
    dismissed = false;
  }

  /// <remarks>
  ///   A hint shut with escape stays shut until the pointer leaves the mark.
  /// </remarks>
  private void Undismiss() => dismissed = false;

  protected override async Task OnAfterRenderAsync(bool firstRender)
  {
    if (!firstRender)
    {
      return;
    }

    // The module is imported only after the first render, because the JS runtime is not available
    // while prerendering; a later render never imports it again.
    script = await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
    await script.InvokeVoidAsync("watchTipEscape");
  }

  /// <remarks>
  ///   The module may already be gone along with the page.
  /// </remarks>
  public async ValueTask DisposeAsync()
  {
    // A tip disposed before its first render never loaded the module, so there is nothing to
    // release.
    if (script is null)
    {
      return;
    }

    try
    {
      await script.DisposeAsync();
    }
    catch (JSDisconnectedException)
    {
      // The page itself is gone, and so are the module and its connection.
    }
  }

  /// <summary>
  ///   Shuts the hint on escape and keeps it shut until the pointer leaves (see <see cref="Undismiss" />).
  /// </summary>
  private void Dismiss(KeyboardEventArgs key)
  {
    // Only escape acts; every other key reaches the hint and its mark untouched.
    if (key.Key != "Escape")
    {
      return;
    }

    open = false;
    dismissed = true;
  }
}
