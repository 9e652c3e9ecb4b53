namespace Misadex.Web.Components.Tables;

using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;

/// <summary>
/// A column of a <see cref="RowList{TItem}"/>: its heading, its width, and how it is drawn for
/// each row. The base carries what every column has: its width, the key it sorts by, the room
/// it holds when the columns share width, and its words for the shared filter.
/// </summary>
public abstract class RowListColumn<TItem> : ComponentBase, IDisposable
{
    /// <summary>The column's heading, shown in its header cell at any width.</summary>
    [Parameter, EditorRequired]
    public string Heading { get; set; } = string.Empty;

    /// <summary>The column's width; none leaves it to the list.</summary>
    [Parameter]
    public ColumnWidth? Width { get; set; }

    /// <summary>
    /// Whether the column is hidden. Off by default; a hidden column is not drawn, and the list
    /// is told when this changes.
    /// </summary>
    [Parameter]
    public bool Hidden { get; set; }

    /// <summary>Whether the column is hidden at the small size.</summary>
    [Parameter]
    public bool HiddenOnPhone { get; set; }

    /// <summary>Whether the column marks the order the list reads in; it stands first in the header.</summary>
    [Parameter]
    public bool RowOrder { get; set; }

    /// <summary>Whether the column states whose the row is; it stands first in the header.</summary>
    [Parameter]
    public bool Owner { get; set; }

    /// <summary>Stands first in the header: the ordering mark and the ownership column take
    /// left-most.</summary>
    internal bool StandsFirst => RowOrder || Owner;

    /// <summary>Whether the person may sort by this column, giving it a button in the header.</summary>
    [Parameter]
    public bool Sortable { get; set; }

    /// <summary>
    /// The value each row is sorted by. A list whose <see cref="RowList{TItem}.ReadsItsRows"/> is
    /// true sorts by its server instead, and the column gives it its <see cref="SortName"/>.
    /// </summary>
    [Parameter]
    public Func<TItem, object?>? SortKey { get; set; }

    /// <summary>The name this column is sorted by where the list reads its rows itself. Ignored
    /// where the list sorts its own rows.</summary>
    [Parameter]
    public string? SortName { get; set; }

    /// <summary>The column's own sort key when it takes no <see cref="SortKey"/>. Null where the
    /// column offers no sort of its own.</summary>
    internal virtual Func<TItem, object?>? OwnSortKey => null;

    /// <summary>The key this column sorts a list by: its <see cref="SortKey"/>, else its own key
    /// where it is sortable.</summary>
    internal Func<TItem, object?>? SortKeyInForce => SortKey ?? (Sortable ? OwnSortKey : null);

    /// <summary>Whether the list may sort by the column: where the list reads its rows itself,
    /// the column names a <see cref="SortName"/>; where the list sorts its own rows, the column
    /// has a key in force.</summary>
    internal bool IsSortable => (List?.ReadsItsRows ?? false) ? !string.IsNullOrWhiteSpace(SortName) : SortKeyInForce is not null;

    /// <summary>The column's share of the room the columns divide; none by default.</summary>
    internal virtual int RoomShare => 0;

    /// <summary>
    /// Draws the column's cell for one row; the list calls it for each row it shows, and each
    /// column kind builds its own markup here.
    /// </summary>
    internal abstract RenderFragment Cell(TItem item);

    /// <summary>The column's words for the shared filter; none by default.</summary>
    internal virtual IEnumerable<string> FilterTexts(TItem item) => [];

    /// <summary>The cell under a list's total, where the column holds one.</summary>
    internal virtual RenderFragment? TotalCell => null;

    /// <summary>The list the column is declared in, cascaded by the list itself.</summary>
    [CascadingParameter]
    private RowList<TItem>? List { get; set; }

    /// <summary>
    /// Both values are taken before the new parameters are set, because afterwards they would only
    /// show the new state. A change of either one is then seen by comparing the old value with the
    /// new.
    /// </summary>
    public override async Task SetParametersAsync(ParameterView parameters)
    {
        // A change of these parameters changes which columns the list draws and sorts by,
        // so the list is told.
        var wasHidden = Hidden;
        // IsSortable depends on List, which cascades in, so it is read before the base call as
        // well.
        var wasSortable = IsSortable;
        // The base call assigns every parameter, and on the first call it also runs OnInitialized,
        // which adds the column to the list.
        await base.SetParametersAsync(parameters);
        // The check runs on every parameter set, so a column that is made sortable later is
        // refused too, not only at first render.
        RefuseSortWithoutKey();
        if (Hidden != wasHidden || IsSortable != wasSortable)
            List?.ColumnShownOrHidden();
    }

    /// <summary>
    /// A column draws nothing of its own: the list draws its cells. This means a column with no
    /// list around it could never be seen.
    /// </summary>
    protected override void OnInitialized()
    {
        // The name is cut at the backtick so the message reads "LeadColumn" rather than the
        // generic type name "LeadColumn`1".
        if (List is null)
            throw new InvalidOperationException($"A {GetType().Name.Split('`')[0]} is declared inside a RowList, which is what draws it.");
        // The list holds its columns in the order this runs, which is the order they are declared
        // in the markup.
        List.Add(this);
    }

    /// <summary>
    /// Either misuse is an error in the markup. It throws when the parameters are set instead of
    /// being quietly ignored.
    /// </summary>
    private void RefuseSortWithoutKey()
    {
        // An actions column has no OwnSortKey, so any sort setting given to it is refused, even a
        // SortName.
        if (IsActions && (Sortable || SortKey is not null || SortName is not null))
            throw new InvalidOperationException(
                "A RowList's ActionsColumn cannot be sorted by: it holds the row's actions, not a value (Design Manual §6, A sort a person chooses).");
        // Sortable alone is enough only where the column has an OwnSortKey. A template or actions
        // column has none, so it needs a SortKey.
        if (Sortable && SortKeyInForce is null)
            throw new InvalidOperationException(
                $"A {GetType().Name.Split('`')[0]} that says Sortable has no value of its own to sort by: give it a SortKey, the value each row is sorted by (Design Manual §6, A sort a person chooses).");
    }

    /// <summary>
    /// The column is taken out of its list again, so a column removed from the markup stops being
    /// drawn and sorted by.
    /// </summary>
    public void Dispose() => List?.Remove(this);

    // What kind each column is, so the list need not cast to find out.
    internal virtual bool IsLead => false;
    /// <summary>
    /// A figure sets right and may hold a total; a template column says so through AlignAsFigure.
    /// </summary>
    internal virtual bool IsFigure => false;
    internal virtual bool IsText => false;
    internal virtual bool IsActions => false;
    internal virtual bool HoldsMarks => false;
}
