using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Controls;

/// <summary>
/// One criterion among a search's summary: its label, which names it to a
/// screen reader, and its value, the text of the criterion as it stands.
/// Nothing is shown while the criterion has no value.
/// </summary>
public class SummaryValue : ComponentBase
{
    /// <summary>The criterion, as a screen reader names it — a field's own label.</summary>
    [Parameter, EditorRequired] public string Label { get; set; } = string.Empty;

    /// <summary>The criterion's current value, as text; markup between the tags is shown instead when given.</summary>
    [Parameter] public string? Value { get; set; }

    /// <summary>The value: markup between the tags, for a figure that is not plain text.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Markup counts as a value even when it renders nothing; a Value of only whitespace counts as
    /// none, so the criterion is hidden.
    /// </summary>
    private bool HasValue => ChildContent is not null || !string.IsNullOrWhiteSpace(Value);

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // The label is checked on every parameter pass, not only the first, so a label cleared
        // later also throws.
        if (string.IsNullOrWhiteSpace(Label))
            throw new InvalidOperationException(
                "A summary's value says what it is to a screen reader: a SummaryValue needs a Label.");
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (HasValue)
        {
            __builder.OpenElement(0, "span");
            __builder.AddAttribute(1, "class", "summary-value");

            __builder.OpenElement(2, "span");
            __builder.AddAttribute(3, "class", "summary-value__label");
            __builder.AddContent(4, Label);
            // The separator sits inside the label span, so styling or hiding the label takes the
            // colon with it.
            __builder.AddContent(5, ": ");
            __builder.CloseElement();

            // Markup takes precedence: when both are given, Value is not shown.
            if (ChildContent != null)
                __builder.AddContent(6, ChildContent);
            else
                __builder.AddContent(7, Value);

            __builder.CloseElement();
        }
    }
}
