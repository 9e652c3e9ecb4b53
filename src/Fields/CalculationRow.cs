using Misadex.Application.Results;
using Misadex.Web.Components.Failures;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// One row of a <see cref="CalculationTable"/>: a row <see cref="Heading"/> and the row's
/// cells, written as <see cref="CalculationCell"/> markup inside <see cref="ChildContent"/>.
/// </summary>
/// <remarks>
/// <para>A <c>&lt;tr&gt;</c>, its heading a <c>&lt;th scope="row"&gt;</c>, cascading itself to
/// its cells. Where a cell's <c>Field</c> has a failure the table concerns, a second
/// <c>&lt;tr&gt;</c> of <see cref="FieldFailure"/>s spans the columns beneath the cells, each
/// with the failure id of its cell's control.
/// </para>
/// </remarks>
public class CalculationRow : ComponentBase, IDisposable
{
    // The cells the row holds, registered as each one initialises.
    private readonly List<CalculationCell> cells = [];

    /// <summary>The row's heading — what the cells are worked out over.</summary>
    [Parameter, EditorRequired]
    public string Heading { get; set; } = string.Empty;

    [CascadingParameter]
    internal CalculationTable? Table { get; set; }

    /// <summary>
    /// Whether the row is a total row — <c>calculation-table__row--total</c>.
    /// </summary>
    [Parameter]
    public bool Total { get; set; }

    /// <summary>The row's cells.</summary>
    [Parameter, EditorRequired]
    public RenderFragment? ChildContent { get; set; }

    private string ClassName => Total
        ? "calculation-table__row calculation-table__row--total"
        : "calculation-table__row";

    // Whether any cell's field has a failure the table concerns — the failure row beneath.
    private bool HasFailure => cells.Any(cell => Table!.Concerns(cell.Field));

    /// <summary>
    /// A row outside a table fails here, before any cell can call Add, which relies on Table being
    /// set.
    /// </summary>
    protected override void OnInitialized()
    {
        if (Table is null)
            throw new InvalidOperationException("A CalculationRow stands in a CalculationTable.");
    }

    /// <summary>
    /// The returned index is the cell's position in registration order, zero-based: the third cell
    /// to register gets 2.
    /// </summary>
    internal int Add(CalculationCell cell)
    {
        // Cells register as they initialise, so the failure row lists them in that order.
        cells.Add(cell);

        // A cell that registers with a failure brings in the failure row.
        if (Table!.Concerns(cell.Field)) StateHasChanged();

        return cells.Count - 1;
    }

    /// <summary>
    /// Removing a cell does not re-render the row, so a failure row it brought in stays until the
    /// next render.
    /// </summary>
    internal void Remove(CalculationCell cell)
    {
        cells.Remove(cell);
    }

    public void Dispose()
    {
        // Clearing lets a late Remove from a cell find nothing and do nothing.
        cells.Clear();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, "class", ClassName);
        builder.AddAttribute(2, "role", "row");
        builder.OpenElement(3, "th");
        builder.AddAttribute(4, "class", "calculation-table__row-heading");
        builder.AddAttribute(5, "scope", "row");
        builder.AddAttribute(6, "role", "rowheader");
        builder.AddContent(7, Heading);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n");
        builder.OpenComponent<CascadingValue<CalculationRow>>(9);
        builder.AddComponentParameter(10, "Value", this);
        builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(content => content.AddContent(12, ChildContent)));
        builder.CloseComponent();
        builder.CloseElement();

        // HasFailure reads the cells registered so far; on the first render none have registered
        // yet, which is why Add re-renders when a cell brings a failure.
        if (HasFailure)
        {
            builder.OpenElement(13, "tr");
            builder.AddAttribute(14, "class", "calculation-table__failures");
            builder.AddAttribute(15, "role", "row");
            builder.OpenElement(16, "td");
            builder.AddAttribute(17, "class", "calculation-table__failure");
            builder.AddAttribute(18, "role", "cell");
            // The colspan adds one for the row-heading column: with three declared columns the
            // failure cell spans 4.
            builder.AddAttribute(19, "colspan", Table!.DeclaredColumns.Count + 1);
            // Every cell with a Field gets a FieldFailure, including cells with no current
            // failure, so each keeps its failure id in place.
            foreach (var cell in cells.Where(cell => cell.Field is not null))
            {
                builder.OpenComponent<FieldFailure>(20);
                builder.AddComponentParameter(21, "Error", Table.Error);
                builder.AddComponentParameter(22, "Errors", Table.Errors);
                builder.AddComponentParameter(23, "Field", cell.Field);
                // The failure id derives from the cell's control id, matching the id the entry is
                // given, so the two stay linked.
                builder.AddComponentParameter(24, "Id", FieldIds.FailureOf(cell.ControlId));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
