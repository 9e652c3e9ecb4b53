namespace Misadex.Web.Components.Tables;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Misadex.Web.Components.Controls;

/// <summary>
/// A column of right-aligned figures, every figure in the column with the same decimal places.
/// A figure may carry a unit next to it, a note beside a zero, and a supporting line below.
/// </summary>
public class FigureColumn<TItem> : RowListColumn<TItem>
{
    /// <summary>The column's value for a row; none reads as a dash.</summary>
    [Parameter, EditorRequired]
    public Func<TItem, decimal?> Value { get; set; } = default!;

    /// <summary>The column's decimal places, shared by every figure in it.</summary>
    [Parameter]
    public int Decimals { get; set; }

    /// <summary>Whether the figures are set strong.</summary>
    [Parameter]
    public bool Strong { get; set; }

    /// <summary>An optional line shown below a row's value.</summary>
    [Parameter]
    public Func<TItem, string?>? Supporting { get; set; }

    /// <summary>A note shown beside a figure of zero, saying what the zero stands for.
    /// Nothing, or blank, shows the bare zero.</summary>
    [Parameter]
    public string? ZeroMarker { get; set; }

    /// <summary>An optional unit shown after a row's figure on the same line.</summary>
    [Parameter]
    public Func<TItem, string?>? Unit { get; set; }

    /// <summary>The column's total, under its own column, in the same form as a row's value:
    /// where a Total is given, this column holds a total row.</summary>
    [Parameter]
    public decimal? Total { get; set; }

    /// <summary>
    /// The raw decimal is used for sorting, not the rounded text, so 1.04 and 1.01 still order even
    /// where both show as 1.0.
    /// </summary>
    internal override System.Func<TItem, object?>? OwnSortKey => item => Value(item);

    protected override void OnParametersSet()
    {
        FigureFormat.RefuseThreeDecimals(Decimals, "A figure column");
    }

    /// <summary>
    /// The zero marker is a column setting, but it is passed per call so the total cell can leave
    /// it out.
    /// </summary>
    internal override RenderFragment Cell(TItem item) => FigureCell(Value(item), Unit?.Invoke(item), Supporting?.Invoke(item), ZeroMarker);

    /// <summary>
    /// A total draws no unit, supporting line or zero marker.
    /// </summary>
    internal override RenderFragment? TotalCell => Total is null ? null : FigureCell(Total, null, null, null);

    protected override void BuildRenderTree(RenderTreeBuilder __builder) { }

    private RenderFragment FigureCell(decimal? value, string? unit, string? supporting, string? zeroMarker) =>
        __builder =>
        {
            __builder.OpenElement(0, "span");
            // A total cell is also set strong where the column is strong, because it goes through
            // the same code.
            __builder.AddAttribute(1, "class", Strong ? "row-list__figure row-list__figure--strong" : "row-list__figure");
            if (value is null)
            {
                __builder.OpenElement(2, "span");
                __builder.AddAttribute(3, "class", "row-list__none");
                __builder.AddContent(4, FigureFormat.NoValue);
                __builder.CloseElement();
            }
            else
            {
                // A blank unit is treated like no unit, so no trailing non-breaking space is
                // added.
                if (string.IsNullOrWhiteSpace(unit))
                    __builder.AddContent(5, FigureFormat.Figure(value.Value, Decimals));
                else
                    __builder.AddContent(6, FigureFormat.Figure(value.Value, Decimals) + "\u00A0" + unit);
                // The test is on the exact value, not the shown one: 0.004 at two decimals shows
                // as 0.00 but gets no note.
                if (value == 0 && !string.IsNullOrWhiteSpace(zeroMarker))
                {
                    __builder.OpenComponent<Marker>(7);
                    __builder.AddComponentParameter(8, nameof(Marker.Shape), MarkerShape.Note);
                    __builder.AddComponentParameter(9, nameof(Marker.ChildContent), (RenderFragment)(__builder2 =>
                    {
                        __builder2.AddContent(10, zeroMarker);
                    }));
                    __builder.CloseComponent();
                }
            }
            // The supporting line is drawn even where the value is null, below the dash.
            if (!string.IsNullOrWhiteSpace(supporting))
            {
                __builder.OpenElement(11, "span");
                __builder.AddAttribute(12, "class", "row-list__supporting");
                __builder.AddContent(13, supporting);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        };

    internal override bool IsFigure => true;
}
