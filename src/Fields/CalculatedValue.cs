using Misadex.Application.Dates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// A calculated, read-only value that stands in a <see cref="CalculationRow"/>, showing
/// either <see cref="Text"/> or a <see cref="Duration"/>, whichever the cell holds — a leave
/// balance, a total.
/// </summary>
/// <remarks>
/// <para>The figure lives in a <c>&lt;td&gt;</c>. A <see cref="Duration"/> goes through
/// <see cref="SmartDuration.Write"/>, and its cell is marked
/// <c>calculation-table__cell--duration</c>.</para>
/// </remarks>
public class CalculatedValue : CalculationCell
{
    /// <summary>
    /// The value's own words, shown as the figure when <see cref="Duration"/> is not given.
    /// <c>null</c> or blank shows a dash.
    /// </summary>
    [Parameter]
    public string? Text { get; set; }

    /// <summary>
    /// The value when it is a span of time, written with <see cref="SmartDuration"/>;
    /// when not given, the figure comes from <see cref="Text"/>. Give one or neither — given
    /// both, the component throws in <see cref="OnParametersSet"/>.
    /// </summary>
    [Parameter]
    public TimeSpan? Duration { get; set; }

    // The duration's wording, else Text's own words, else a dash.
    private string Shown => Duration is { } length ? SmartDuration.Write(length) : string.IsNullOrWhiteSpace(Text)
        ? "–"
        : Text;

    /// <summary>
    /// The check runs on every parameter set, so a parent that switches from Text to Duration must
    /// clear Text in the same render or this throws.
    /// </summary>
    protected override void OnParametersSet()
    {
        // An empty Text still counts as given here; only null lets a Duration through.
        if (Duration is not null && Text is not null)
            throw new InvalidOperationException(
                "A CalculatedValue shows its Text or its Duration, not both: give the one the cell holds.");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "td");
        // The duration mark is added on top of the ordinary value class, never in place of it.
        builder.AddAttribute(1, "class", Duration is null
            ? CellClass("value")
            : CellClass("value") + " calculation-table__cell--duration");
        builder.AddAttribute(2, "role", "cell");
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "calculation-table__value");
        // Shown never yields null or blank, so the span always has some visible figure.
        builder.AddContent(5, Shown);
        builder.CloseElement();
        builder.CloseElement();
    }
}
