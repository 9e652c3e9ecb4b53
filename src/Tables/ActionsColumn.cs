using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Misadex.Web.Components.Localization;

namespace Misadex.Web.Components.Tables;

/// <summary>
/// The right-hand column of a row, holding only the row's commands. The commands are given a
/// fixed <see cref="RowActionScope"/>, so they know they stand in a row. The column cannot be
/// sorted by.
/// </summary>
public class ActionsColumn<TItem> : RowListColumn<TItem>
{
    /// <summary>The commands — buttons whose text is their accessible name.</summary>
    [Parameter, EditorRequired]
    public RenderFragment<TItem>? ChildContent { get; set; }

    /// <summary>
    /// The room the column's widest cell needs, so the commands say how much room they hold
    /// rather than assuming.
    /// </summary>
    [Parameter]
    public int Room { get; set; }

    /// <summary>
    /// The column itself draws nothing where it is declared; the list draws its cells through Cell.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder) { }

    /// <summary>
    /// This flag is what makes RefuseSortWithoutKey throw for any sort setting given to this
    /// column.
    /// </summary>
    internal override bool IsActions => true;

    /// <summary>Holds the row's commands under the row's action scope.</summary>
    internal override RenderFragment Cell(TItem item) =>
        __builder =>
        {
            __builder.OpenElement(0, "span");
            __builder.AddAttribute(1, "class", "row-list__actions");
            __builder.OpenComponent<CascadingValue<RowActionScope>>(2);
            // IsFixed tells the framework the value never changes, so the commands do not
            // subscribe to change notifications. That saves a subscription in every row.
            __builder.AddComponentParameter(3, nameof(CascadingValue<RowActionScope>.Value), RowActionScope.Instance);
            __builder.AddComponentParameter(4, nameof(CascadingValue<RowActionScope>.IsFixed), true);
            __builder.AddComponentParameter(5, nameof(CascadingValue<RowActionScope>.ChildContent), (RenderFragment)(__builder2 =>
            {
                // ChildContent is EditorRequired; a column declared without it throws here when
                // the cell is drawn.
                __builder2.AddContent(6, ChildContent!(item));
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
        };
}
