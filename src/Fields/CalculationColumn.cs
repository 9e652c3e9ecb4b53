using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// One column of a <see cref="CalculationTable"/>, registering itself with the
/// table as it initialises and standing in the table's <c>Columns</c>.
/// </summary>
/// <remarks>
/// <para>A <c>&lt;th scope="col"&gt;</c> with the column's <see cref="Heading"/>.</para>
/// </remarks>
public class CalculationColumn : ComponentBase, IDisposable
{
    [CascadingParameter]
    private CalculationTable? Table { get; set; }

    /// <summary>The column's heading — the line it names, "Mon 1 June", "Time in lieu".</summary>
    [Parameter, EditorRequired]
    public string Heading { get; set; } = string.Empty;

    /// <summary>
    /// Whether this is the table's total column — <c>…__heading--total</c>.
    /// </summary>
    [Parameter]
    public bool Total { get; set; }

    // The heading's classes, total or not.
    private string ClassName => Total ? "calculation-table__heading calculation-table__heading--total" : "calculation-table__heading";

    /// <summary>
    /// Registration happens once, at first initialisation; changing Heading later re-renders this
    /// heading but does not register the column again.
    /// </summary>
    protected override void OnInitialized()
    {
        // A column outside a table has nowhere to register, so it fails at once rather than
        // rendering a stray heading.
        if (Table is null)
            throw new InvalidOperationException(
                "A CalculationColumn stands in a CalculationTable's Columns.");

        Table.Add(this);
    }

    /// <summary>
    /// Table may be null here if OnInitialized threw, hence the null-conditional call.
    /// </summary>
    public void Dispose()
    {
        // A re-render that removes a column takes its heading out of the table.
        Table?.Remove(this);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "th");
        builder.AddAttribute(1, "class", ClassName);
        builder.AddAttribute(2, "scope", "col");
        builder.AddAttribute(3, "role", "columnheader");
        builder.AddContent(4, Heading);
        builder.CloseElement();
    }
}
