using Microsoft.AspNetCore.Components;

namespace Misadex.Web.Components.Fields;

/// <summary>What a field's label cell and its value cell have in common, which is everything about
/// failing: whether it fails, which field it stands for, and the control it tells its reader
/// about. <see cref="CalculationCell"/> does not know whether what it holds is a label or an
/// amount.</summary>
public abstract class CalculationCell : ComponentBase, IDisposable
{
    /// <summary>
    /// The row is cascaded by the enclosing CalculationRow; without one the cell cannot find its
    /// table, which OnInitialized turns into an exception naming the cause.
    /// </summary>
    [CascadingParameter] internal CalculationRow? Row { get; set; }

    /// <summary>The field the value belongs to, which is what a failure names.</summary>
    [Parameter] public string? Field { get; set; }

    /// <summary>
    /// The cell's position in its row, given by the row on registration; it picks the column whose
    /// heading the cell stands under.
    /// </summary>
    internal int Index { get; private set; }
    internal string ControlId { get; } = FieldIds.Next();

    protected CalculationTable Table => Row!.Table;
    protected CalculationColumn Column => Table.ColumnAt(Index);
    protected bool Failed => Table.Concerns(Field);

    /// <summary>What a cell's <c>class</c> attribute is: its own, the <see cref="CalculationColumn.Total"/>
    /// marking a total column puts on it so that the total stands out, and the failure marking a
    /// field's failures put on what shows that field's figure.</summary>
    protected string CellClass(string kind)
    {
        // The kind is the cell's own modifier, such as label or value, and comes first so the
        // total and failure markings can add to it.
        var classes = $"calculation-table__cell calculation-table__cell--{kind}";
        if (Column.Total) { classes += " calculation-table__cell--total"; }
        if (Failed) { classes += " calculation-table__cell--failed"; }
        return classes;
    }

    /// <summary>The attributes a value cell is rendered with: the ones it was given, and, when its
    /// field fails, an <c>aria-describedby</c> pointing at the failure's text and <c>aria-invalid</c>;
    /// nothing more when nothing is wrong.</summary>
    protected Dictionary<string, object> FailureAttributes(IReadOnlyDictionary<string, object>? added)
    {
        var attributes = new Dictionary<string, object>();
        // Given attributes are copied first so that the failure attributes below overwrite any
        // aria-describedby or aria-invalid passed in.
        foreach (var (name, value) in added ?? new Dictionary<string, object>())
        {
            attributes[name] = value;
        }
        if (Failed)
        {
            attributes["aria-describedby"] = FieldIds.FailureOf(ControlId);
            attributes["aria-invalid"] = "true";
        }
        return attributes;
    }

    /// <summary>Registers with the row, and takes a position on the columns as well, which makes a
    /// cell whose column does not exist fail here with the reason rather than with a table that has
    /// drifted out of shape.</summary>
    protected override void OnInitialized()
    {
        if (Row?.Table is null)
        {
            // The generic arity suffix is cut off the type name, so a CalculationCell`1 is
            // reported as CalculationCell.
            throw new InvalidOperationException($"A {GetType().Name.Split('`')[0]} stands in a {nameof(CalculationRow)}.");
        }
        Index = Row.Add(this);
        // Reading Column calls ColumnAt, which throws at once when this index has no declared
        // column.
        _ = Column;
    }

    public void Dispose()
    {
        Row?.Remove(this);
        GC.SuppressFinalize(this);
    }
}
