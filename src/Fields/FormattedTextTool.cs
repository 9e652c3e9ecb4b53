using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Fields;
/// <summary>
///   One of a formatted-text field's bar's tools: a button that does one thing, named by its words.
/// </summary>
/// <remarks>
///   The button carries what it does on its attributes: <c>data-command</c> and <c>data-value</c> for a
///   document command, <c>aria-pressed</c> for a tool that toggles, and <c>popovertarget</c> for a tool that
///   opens a menu; the script of the field acts on them.
/// </remarks>
public class FormattedTextTool : ComponentBase
{
  /// <summary>
  ///   The words the tool names itself by, as its label.
  /// </summary>
  [Parameter, EditorRequired]
  public string Words { get; set; } = string.Empty;

  /// <summary>
  ///   The glyph the tool stands for.
  /// </summary>
  [Parameter, EditorRequired]
  public Glyph Glyph { get; set; }

  /// <summary>
  ///   The document command this tool runs, if it runs one.
  /// </summary>
  [Parameter]
  public string? Command { get; set; }

  /// <summary>
  ///   The argument the command is given, for a command that takes one.
  /// </summary>
  [Parameter]
  public string? Value { get; set; }

  /// <summary>
  ///   The <c>id</c> of the menu this tool opens, for a tool that opens one.
  /// </summary>
  [Parameter]
  public string? Opens { get; set; }

  /// <summary>
  ///   Whether the tool toggles, and so reports whether it is pressed.
  /// </summary>
  [Parameter]
  public bool Toggles { get; set; }

  [Parameter]
  public bool Disabled { get; set; }

  [Parameter]
  public bool Rare { get; set; }

  /// <summary>
  /// A toggling tool always starts with "false"; the field's script updates it in the page, and a
  /// non-toggling tool leaves the attribute out because its value is null.
  /// </summary>
  private string? Pressed => Toggles ? "false" : null;

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    // The sequence numbers are fixed constants, so the renderer can match elements from one render
    // to the next.
    builder.OpenElement(0, "button");
    builder.AddAttribute(1, "type", "button");
    // When Rare is false the concatenation adds nothing, so only the trailing space remains in the
    // class.
    builder.AddAttribute(2, "class", "icon-control formatted-text-field__tool " + (Rare ? "formatted-text-field__tool--rare" : null));
    builder.AddAttribute(3, "data-tool");
    builder.AddAttribute(4, "data-command", Command);
    builder.AddAttribute(5, "data-value", Value);
    builder.AddAttribute(6, "aria-label", Words);
    builder.AddAttribute(7, "aria-pressed", Pressed);
    builder.AddAttribute(8, "popovertarget", Opens);
    // With Disabled false, the attribute is left out rather than written as "false", which would
    // still disable the button.
    builder.AddAttribute(9, "disabled", Disabled);
    // The tool stays out of the tab order; the field's script moves focus along the bar.
    builder.AddAttribute(10, "tabindex", "-1");
    builder.OpenComponent<Icon>(11);
    builder.AddComponentParameter(12, "Glyph", Glyph);
    builder.CloseComponent();
    builder.AddMarkupContent(13, "\n    ");
    builder.OpenElement(14, "span");
    builder.AddAttribute(15, "class", "icon-control__label");
    builder.AddContent(16, Words);
    builder.CloseElement();
    builder.CloseElement();
  }
}
