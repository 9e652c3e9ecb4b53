using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Messages;
using Misadex.Web.Components.Shortcuts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Misadex.Web.Components.Controls;

/// <summary>
/// Key facts about something, drawn the way the pages already put them.
/// </summary>
/// <remarks>
/// The figures stand in a list, and the group is cascaded, fixed, to what it holds.
/// </remarks>
public class KeyFigures : ComponentBase
{
    /// <summary>The figures themselves.</summary>
    [Parameter, EditorRequired]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Whether the figures are set down close together.
    /// </summary>
    [Parameter]
    public bool Compact { get; set; }

    /// <summary>Further attributes, put on the list.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// The component's own class is joined with any class given in the extra attributes rather than
    /// replacing it.
    /// </summary>
    private IReadOnlyDictionary<string, object> Attributes =>
        ClassAttributes.With(AdditionalAttributes, Compact ? "key-figures key-figures--compact" : "key-figures");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "ul");
        builder.AddMultipleAttributes(1, Attributes);
        // Fixed, because the value is this component itself and never changes, so children do not
        // subscribe to updates.
        builder.OpenComponent<CascadingValue<KeyFigures>>(2);
        builder.AddComponentParameter(3, "Value", this);
        builder.AddComponentParameter(4, "IsFixed", true);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content => content.AddContent(6, ChildContent)));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
