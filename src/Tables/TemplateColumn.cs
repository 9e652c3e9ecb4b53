using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Tables;

/// <summary>
/// A column drawn by the page's own cell content: a radio, a status cell, a progress bar.
/// Where it can be sorted by, it sorts by its <see cref="RowListColumn{TItem}.SortKey"/>
/// (<see cref="RowListColumn{TItem}.Sortable"/>).
/// </summary>
public class TemplateColumn<TItem> : RowListColumn<TItem>
{
    /// <summary>The cell's content for a row.</summary>
    [Parameter, EditorRequired]
    public RenderFragment<TItem>? ChildContent { get; set; }

    /// <summary>Whether the template draws a marker.</summary>
    [Parameter]
    public bool Marks { get; set; }

    /// <summary>Whether the template draws a figure — a count, a rate, a score — and so is
    /// aligned like the figure columns.</summary>
    [Parameter]
    public bool AlignAsFigure { get; set; }

    /// <summary>
    /// The column's total, drawn in the total row under its own column. Absent, the cell under
    /// the column is blank.
    /// </summary>
    [Parameter]
    public RenderFragment? Total { get; set; }

    /// <summary>
    /// The text the shared filter reads in this column. Without it the column says nothing in
    /// the filter — right for a radio or a status cell; give it where the cell holds words the
    /// filter must reach.
    /// </summary>
    [Parameter]
    public Func<TItem, string?>? FilterText { get; set; }

    /// <summary>
    /// Where this is true, the column is aligned as a figure even though it has no Value or
    /// Decimals of its own.
    /// </summary>
    internal override bool IsFigure => AlignAsFigure;

    internal override bool HoldsMarks => Marks;

    /// <summary>
    /// A null FilterText result still gives one entry, the same as Supporting or Above in a lead
    /// column.
    /// </summary>
    internal override IEnumerable<string> FilterTexts(TItem item) =>
        FilterText is not null ? [FilterText(item)] : [];

    /// <summary>
    /// A null Total leaves the cell blank, but the column still takes its place in the total row.
    /// </summary>
    internal override RenderFragment? TotalCell => Total;

    protected override void BuildRenderTree(RenderTreeBuilder __builder) { }

    /// <summary>The cell: the template's content for the row, in the column's own span.</summary>
    internal override RenderFragment Cell(TItem item) =>
        __builder =>
        {
            __builder.OpenElement(0, "span");
            __builder.AddAttribute(1, "class", "row-list__template");
            __builder.AddContent(2, ChildContent!(item));
            __builder.CloseElement();
        };
}
