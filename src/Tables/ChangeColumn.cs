namespace Misadex.Web.Components.Tables;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Misadex.Web.Components.Icons;

/// <summary>
/// A column of changes, right-aligned: a direction icon for a rise or a fall, then the change
/// itself in the column's decimal places. A change is a figure: it sets right and may hold a
/// total under its own column.
/// </summary>
public class ChangeColumn<TItem> : RowListColumn<TItem>
{
    /// <summary>The column's value for a row; none reads as a dash. A rise carries the increase
    /// icon and a fall the decrease icon; a change that reads as none at the column's decimal
    /// places carries no icon.</summary>
    [Parameter, EditorRequired]
    public Func<TItem, decimal?> Value { get; set; } = default!;

    /// <summary>The column's total, under its own column, in the same form as a row's value:
    /// where a Total is given, this column holds a total row. Null — no total.</summary>
    [Parameter]
    public decimal? Total { get; set; }

    /// <summary>
    /// A null change is kept as null, so it counts as empty and sorts last in either direction.
    /// </summary>
    internal override System.Func<TItem, object?>? OwnSortKey => item => Value(item);

    protected override void OnParametersSet()
    {
        // This is checked on every parameter set, so Decimals changed to three later is refused as
        // well.
        FigureFormat.RefuseThreeDecimals(Decimals, "A change column");
    }

    internal override RenderFragment Cell(TItem item) => ChangeCell(Value(item));

    internal override RenderFragment? TotalCell => Total is null ? null : ChangeCell(Total);

    protected override void BuildRenderTree(RenderTreeBuilder __builder) { }

    private RenderFragment ChangeCell(decimal? change) =>
        __builder =>
        {
            __builder.OpenElement(0, "span");
            __builder.AddAttribute(1, "class", "row-list__figure row-list__change");
            if (change is null)
            {
                __builder.OpenElement(2, "span");
                __builder.AddAttribute(3, "class", "row-list__none");
                __builder.AddContent(4, FigureFormat.NoValue);
                __builder.CloseElement();
            }
            else
            {
                // The direction is judged at the column's decimal places. With one decimal, 0.04
                // shows as 0.0 and gets no icon, even though it is above zero.
                switch (FigureFormat.Direction(change.Value, Decimals))
                {
                    case > 0:
                        __builder.OpenComponent<Icon>(5);
                        __builder.AddComponentParameter(6, nameof(Icon.Glyph), Glyph.Increase);
                        __builder.CloseComponent();
                        break;
                    case < 0:
                        __builder.OpenComponent<Icon>(7);
                        __builder.AddComponentParameter(8, nameof(Icon.Glyph), Glyph.Decrease);
                        __builder.CloseComponent();
                        break;
                }
                // The number comes after the icon, inside the same figure span.
                __builder.AddContent(9, FigureFormat.Change(change.Value, Decimals));
            }
            __builder.CloseElement();
        };

    internal override bool IsFigure => true;

    /// <summary>Decimal places to show; one by default. Three decimals are refused.</summary>
    [Parameter]
    public int Decimals { get; set; } = 1;
}
