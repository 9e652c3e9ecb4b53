using System.Globalization;
using System.Runtime.CompilerServices;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Fields;

// A group the person can add to, remove from and reorder. Nothing here holds the rows: the
// page keeps them, and the group tells it about a change with Changed.
//
// Each row is a group (role=group); adding moves focus to the new row's first field;
// removing moves focus to the remove control of the row that takes its place, which falls
// back to the add control.
public sealed class RepeatedRows<TItem> : ComponentBase, IAsyncDisposable where TItem : class
{
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";
    private const string FocusFirstField = "focusFirstField";
    private const string WatchRepeatedTables = "watchRepeatedTables";

    // Set between a row's name and its summary.
    private const string SummarySeparator = " · ";

    // Each row's id, from FieldIds, so that it does not collide with any other field
    // rendered alongside.
    private readonly ConditionalWeakTable<TItem, string> ids = new();
    // A row's id and its content, remove, up and down controls, so focus can follow a row.
    private readonly Dictionary<string, RowControls> controls = [];
    private RepeatedRowsScope scope = new(RepeatedRowsLayout.Rows, null);
    // The restore control of each removed line, by the line's id, so that focus can move to it.
    private readonly Dictionary<Guid, RestoreControl> restores = [];

    private Button? addControl;
    // Focus to move once the next render is done.
    private Func<Task>? pendingFocus;
    private IJSObjectReference? script;
    private bool tableWatched;

    [Inject]
    private IJSRuntime JavaScript { get; set; } = null!;

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    [CascadingParameter(Name = "Misadex.Fields.EditMode")]
    private bool? Inherited { get; set; }

    // The rows, in place. Editable: the page keeps the list and is told about a change with
    // Changed. Required: there is nothing here to show without it.
    [Parameter, EditorRequired]
    public IList<TItem> Items { get; set; } = null!;

    // A fresh row, for the add control to hand to the page.
    [Parameter, EditorRequired]
    public Func<TItem> NewItem { get; set; } = null!;

    // Each row's fields. A group nested in a row is written here too.
    [Parameter, EditorRequired]
    public RenderFragment<RepeatedRow<TItem>>? RowContent { get; set; }

    // What went wrong in a row, shown under it.
    [Parameter]
    public RenderFragment<RepeatedRow<TItem>>? RowFailure { get; set; }

    // What a row is, for the add and remove controls and the rows' names: "Add country".
    [Parameter]
    public string? ItemName { get; set; }

    // A short line of the row's values, shown after its name in a group of sheets; only a
    // group of sheets may be given one.
    [Parameter]
    public Func<TItem, string?>? RowSummary { get; set; }

    // What the add control says, when it is not "Add {ItemName}".
    [Parameter]
    public string? AddLabel { get; set; }

    // Rows (the default), Sheets, where each row has a head of its own, or Table.
    [Parameter]
    public RepeatedRowsLayout Layout { get; set; }

    // Shows up and down controls on each row.
    [Parameter]
    public bool Reorderable { get; set; }

    // Turns the group's controls off without turning off editing.
    [Parameter]
    public bool Disabled { get; set; }

    // Draws the group for a person to answer with (true) or to read (false); omitted, that is
    // inherited from the field form around it, and on for a form with no mode around it.
    [Parameter]
    public bool? EditMode { get; set; }

    // Raised when a row is added, removed, moved, reverted, kept or restored, so that the
    // page is drawn again.
    [Parameter]
    public EventCallback Changed { get; set; }

    // The path under which the page's edited record tracks these rows; with it, rows show
    // what changed in them and removed rows can be restored.
    [Parameter]
    public string? Lines { get; set; }

    // The page's record of how its answers differ from what was stored.
    [CascadingParameter(Name = "Misadex.Fields.Edited")]
    private IEditedRecord? Edited { get; set; }

    // The edited record, where it tracks these rows while editing.
    private IEditedRecord? Tracked => Editing && Lines is { } lines && Edited is { } edited && edited.HasLines(lines)
        ? edited
        : null;

    // The group this one is nested in; null at the top level.
    [CascadingParameter]
    private RepeatedRowsScope? Around { get; set; }

    /// <summary>
    /// The group's own EditMode comes first, then the form's around it, and editing when neither is
    /// given.
    /// </summary>
    private bool Editing => EditMode ?? Inherited ?? true;

    // Names the group's items: the rows say "Spouse 2 of 3" and the controls "Remove
    // spouse". Without it the rows say which place they hold.
    private bool Named => !string.IsNullOrWhiteSpace(ItemName);

    // A group nested in another's row also gets the nested class.
    private string ClassName
    {
        get
        {
            var own = Layout switch
            {
                RepeatedRowsLayout.Sheets => "repeated-rows repeated-rows--sheets",
                RepeatedRowsLayout.Table => "repeated-rows repeated-rows--table",
                _ => "repeated-rows repeated-rows--rows",
            };
            return Around is null ? own : own + " repeated-rows--nested";
        }
    }

    private string RestoreText(RemovedLine removed) => Named
        ? Text["RepeatedRows.RestoreItem", ItemName!, removed.ReadIndex + 1]
        : Text["RepeatedRows.Restore", removed.ReadIndex + 1];

    private string RemovedName(RemovedLine removed) => Named
        ? Text["RepeatedRows.RemovedItemRow", Capitalised(ItemName!), removed.ReadIndex + 1]
        : Text["RepeatedRows.RemovedRow", removed.ReadIndex + 1];

    // The restore control of a removed line, kept so that focus can move to it.
    private RestoreControl RestoreOf(Guid line) =>
        restores.TryGetValue(line, out var control) ? control : restores[line] = new();

    /// <summary>
    /// Only a table that tracks lines sets how many controls wide the column is. That is 3 for up,
    /// down and remove, or 1 for remove alone, so that live and removed rows line up.
    /// </summary>
    private string? ControlsWidth =>
        Layout != RepeatedRowsLayout.Table || Tracked is null
            ? null
            : $"--repeated-row-controls: {(Reorderable ? 3 : 1)}";

    // Who removed a row meanwhile, where that is one person.
    private string RemovedMeanwhileText => Tracked?.ChangedMeanwhileBy is [var who]
        ? Text["RepeatedRows.LineRemovedBy", who]
        : Text["RepeatedRows.LineRemovedBySomebody"];

    private LineChange StateOf(int index) =>
        Tracked?.LineState(Lines!, index) ?? LineChange.Unchanged;

    // The removed lines the record tracks, or none.
    private IReadOnlyList<RemovedLine> RemovedNow() =>
        Tracked?.RemovedLines(Lines!) ?? [];

    private string RemoveText => Named
        ? Text["RepeatedRows.RemoveItem", ItemName!]
        : Text["RepeatedRows.Remove"];

    private string AddText => !string.IsNullOrWhiteSpace(AddLabel)
        ? AddLabel!
        : Text["RepeatedRows.AddItem", ItemName!];

    protected override void OnParametersSet()
    {
        // Without a name or a label the add control would have nothing to say, and a
        // summary has a place only in a group of sheets.
        if (!Named && string.IsNullOrWhiteSpace(AddLabel))
        {
            throw new InvalidOperationException(
                "A repeated group says what its add control adds: give it an ItemName, or an AddLabel.");
        }
        if (RowSummary is not null && Layout != RepeatedRowsLayout.Sheets)
        {
            throw new InvalidOperationException(
                "A row's summary stands in a sheet's band, after its place: give it to a group of sheets (Layout=\"RepeatedRowsLayout.Sheets\"), whose rows have a band to show it in (Design Manual §6).");
        }
        if (Around is not null)
        {
            // A nested group needs Sheets around it and must not be Sheets itself, which keeps
            // nesting to two levels.
            if (Around.Layout != RepeatedRowsLayout.Sheets)
            {
                throw new InvalidOperationException(
                    "A repeated group inside a row stands in a group of sheets (Layout=\"RepeatedRowsLayout.Sheets\"), so that the outer row's controls stand in its head, apart from the inner rows' (Design Manual §6).");
            }
            if (Layout == RepeatedRowsLayout.Sheets)
            {
                throw new InvalidOperationException(
                    "Repeated groups nest two levels and never deeper: a group inside a row is not itself a group of sheets, which could hold a third (Design Manual §6).");
            }
            // Both levels must have an ItemName, so that the inner and outer controls can be told
            // apart when announced.
            if (!Named || string.IsNullOrWhiteSpace(Around.ItemName))
            {
                throw new InvalidOperationException(
                    "A repeated group inside a row, and the group around it, each name their rows (ItemName), or both levels would be announced as Row 1 of 2 and Remove (Design Manual §6).");
            }
        }
        // A plain path must be one the record tracks.
        if (Editing && Lines is not null && !Lines.Contains('[')
            && Edited is { } edited and not Unedited
            && !edited.HasLines(Lines))
        {
            throw new InvalidOperationException("The rows are given Lines=\"" + Lines
                + "\", and the area's record compares no lines there. List them with EditedRecord.Lines, or give the path the record lists them by.");
        }
        // Tracked rows need the page to be drawn again after each change.
        if (Editing && Lines is not null && Edited is not null
            && !Changed.HasDelegate)
        {
            throw new InvalidOperationException("The rows are given Lines=\""
                + Lines + "\" and no Changed: give Changed a method of the page's, so that the page is drawn again when a line is added, removed, moved, put back or restored, and Save says what has changed.");
        }
        // The cascade only changes when the parameters do.
        if (scope.Layout != Layout || scope.ItemName != ItemName)
        {
            scope = new(Layout, ItemName);
        }
    }

    private string RowName(RepeatedRow<TItem> row) => Named
        ? Text["RepeatedRows.ItemRow", Capitalised(ItemName!), row.Index + 1, row.Count]
        : Text["RepeatedRows.Row", row.Index + 1, row.Count];

    /// <summary>
    /// A summary that is null, empty or only whitespace gives no summary, and no separator is
    /// drawn.
    /// </summary>
    private string? SummaryOf(RepeatedRow<TItem> row) =>
        RowSummary?.Invoke(row.Item)?.Trim() is { Length: > 0 } summary ? summary : null;

    // The item name with a capital initial, in the page's culture, for the start of a row's name.
    private static string Capitalised(string name) =>
        name[..1].ToUpper(CultureInfo.CurrentCulture) + name[1..];

    // The id of a sheet's name, which labels the sheet.
    private static string NameIdOf(string rowId) => rowId + "-name";

    public async ValueTask DisposeAsync()
    {
        if (script is null) return;
        // When the circuit has already gone, the module cannot be released in the browser, and
        // there is nothing left to do.
        try { await script.DisposeAsync(); }
        catch (JSDisconnectedException) { }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Drop the controls of rows that are no longer in Items, so that the dictionary only holds
        // drawn rows.
        ForgetRowsThatLeft();
        if (Layout == RepeatedRowsLayout.Table && !tableWatched)
        {
            // Set before the await, so that a render that comes in while the module loads does not
            // start the watch a second time.
            tableWatched = true;
            // The module is imported once and shared with FocusFirstFieldAsync.
            script ??= await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
            await script.InvokeVoidAsync(WatchRepeatedTables);
        }
        if (pendingFocus is null)
        {
            return;
        }
        // Clear the pending focus before awaiting it, so that focus set while this one runs is
        // kept for the next render and this one never runs twice.
        var focus = pendingFocus;
        pendingFocus = null;
        await focus();
    }

    /// <summary>
    /// Ids are keyed on the item's reference. Two rows that are equal by value still get different
    /// ids, and an id lives as long as its item does.
    /// </summary>
    private string IdOf(TItem item) => ids.GetValue(item, _ => FieldIds.Next());

    private void ForgetRowsThatLeft()
    {
        // Skip the pass over Items when no controls are held, such as before the first render.
        if (controls.Count == 0)
        {
            return;
        }
        var drawn = Items.Select(IdOf).ToHashSet();
        foreach (var left in controls.Keys.Where(id => !drawn.Contains(id)).ToList())
        {
            controls.Remove(left);
        }
    }

    private RowControls ControlsOf(string id) =>
        controls.TryGetValue(id, out var rowControls) ? rowControls : controls[id] = new();

    private int PositionOf(TItem item)
    {
        for (var position = 0; position < Items.Count; position++)
        {
            // Compared by reference, to match the ids. An equal but distinct item is not taken for
            // this one.
            if (ReferenceEquals(Items[position], item))
            {
                return position;
            }
        }
        // -1 means the item is no longer in Items, for example after a second press that came in
        // before the render. The callers do nothing then.
        return -1;
    }

    private Task AddAsync()
    {
        // The page's new row goes at the end. Its id is taken now, so that focus goes to this row
        // after the render, and not to whatever row is last by then.
        var item = NewItem();
        Items.Add(item);
        var id = IdOf(item);
        pendingFocus = () => FocusFirstFieldAsync(id);
        return Changed.InvokeAsync();
    }

    private Task RemoveAsync(TItem item)
    {
        var from = PositionOf(item);
        if (from < 0)
        {
            return Task.CompletedTask;
        }
        // A tracked line that was not added here stays on as a removed line with a restore control.
        var tracked = Tracked;
        // LineState is asked by index, so it has to be read before RemoveAt shifts the rows after
        // it. A line the page added here has nothing stored to restore, so it simply goes.
        var staysAsRemoved = tracked is not null && tracked.LineState(Lines!, from) != LineChange.Added;
        Items.RemoveAt(from);
        if (staysAsRemoved)
        {
            pendingFocus = () =>
            {
                // This runs only after the next render, once Changed has let the page draw again
                // and the record lists the line as removed at its former place. If no such line is
                // found, focus falls back to the add control.
                var removed = Tracked?.RemovedLines(Lines!).LastOrDefault(each => each.Place == from);
                return FocusAsync(removed is not null ? RestoreOf(removed.Id).Control : addControl);
            };
            return Changed.InvokeAsync();
        }
        // This runs after RemoveAt, so Items[from] is the row that moved into the removed one's
        // place. At the end of the list the row before it is used instead, and with no rows left
        // it is null, which sends focus to the add control. For example, removing place 2 of 3
        // leaves 2 rows, so from (2) is not below the count (2) and Items[1] is taken.
        var neighbour = from < Items.Count ? IdOf(Items[from]) : from > 0 ? IdOf(Items[from - 1]) : null;
        // Only the id is captured, not the Button. The controls are looked up after the render
        // that has drawn them again.
        pendingFocus = () => FocusAsync(neighbour is null ? addControl : ControlsOf(neighbour).Remove);
        return Changed.InvokeAsync();
    }

    private Task MoveAsync(TItem item, int offset)
    {
        var from = PositionOf(item);
        // offset is -1 for up and 1 for down. A move past either end does nothing.
        var to = from + offset;
        if (from < 0 || to < 0 || to >= Items.Count)
        {
            return Task.CompletedTask;
        }
        Items.RemoveAt(from);
        Items.Insert(to, item);
        var rowControls = ControlsOf(IdOf(item));
        // At the first or last place the pressed control is turned off, so focus goes to the other.
        var reachedTheEnd = offset < 0 ? to == 0 : to == Items.Count - 1;
        var pressed = offset < 0 ? rowControls.MoveUp : rowControls.MoveDown;
        var other = offset < 0 ? rowControls.MoveDown : rowControls.MoveUp;
        pendingFocus = () => FocusAsync(reachedTheEnd ? other : pressed);
        return Changed.InvokeAsync();
    }

    private Task RevertLineAsync(TItem item)
    {
        var position = PositionOf(item);
        if (position < 0 || Tracked is not { } tracked)
        {
            return Task.CompletedTask;
        }
        // Undoing a line that was added here is the same as removing it, so there is no reverted
        // line left to focus.
        if (tracked.LineState(Lines!, position) == LineChange.Added)
        {
            return RemoveAsync(item);
        }
        // The line keeps its place, so the same position still finds it after the revert.
        tracked.RevertLine(Lines!, position);
        var id = IdOf(Items[position]);
        pendingFocus = () => FocusFirstFieldAsync(id);
        return Changed.InvokeAsync();
    }

    private Task KeepLineAsync(TItem item)
    {
        var position = PositionOf(item);
        if (position < 0 || Tracked is not { } tracked)
        {
            return Task.CompletedTask;
        }
        // Keeping a line that somebody else removed leaves it where it is, and focus returns to
        // its fields.
        tracked.KeepLine(Lines!, position);
        var id = IdOf(item);
        pendingFocus = () => FocusFirstFieldAsync(id);
        return Changed.InvokeAsync();
    }

    private Task RestoreAsync(Guid line)
    {
        if (Tracked is not { } tracked)
        {
            return Task.CompletedTask;
        }
        // The place is read before RestoreLine, while the record still lists the line as removed.
        var place = tracked.RemovedLines(Lines!).FirstOrDefault(each => each.Id == line)?.Place;
        tracked.RestoreLine(Lines!, line);
        // A restored line is no longer drawn as removed, so its restore control is let go.
        restores.Remove(line);
        // When the line was not found, there is no place to focus and only Changed is raised.
        if (place is { } position)
        {
            var id = IdOf(Items[position]);
            pendingFocus = () => FocusFirstFieldAsync(id);
        }
        return Changed.InvokeAsync();
    }

    private static async Task FocusAsync(Button? control)
    {
        if (control is not null)
        {
            await control.FocusAsync();
        }
    }

    private async Task FocusFirstFieldAsync(string id)
    {
        // The row may have left before the render. Then there is nothing to focus.
        if (!controls.TryGetValue(id, out var row))
        {
            return;
        }
        // The module is imported on first need, here or by the table watch, and then kept.
        script ??= await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
        await script.InvokeVoidAsync(FocusFirstField, row.Content);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<RepeatedRowsScope>>(0);
        builder.AddComponentParameter(1, "Value", scope);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(rows =>
        {
            rows.OpenElement(0, "div");
            rows.AddAttribute(1, "class", ClassName);
            var removedNow = RemovedNow();
            // Removed lines are drawn before the live row now at their former place, so they show
            // where they stood.
            for (var position = 0; position < Items.Count; position++)
            {
                // Computed once per render, so the record is asked once and not once per place.
                rows.AddContent(2, RemovedAt(removedNow, position));

                var item = Items[position];
                var row = new RepeatedRow<TItem>(item, position, Items.Count, IdOf(item));
                var rowControls = ControlsOf(row.Id);

                if (Layout == RepeatedRowsLayout.Sheets)
                {
                    // The rows are sheets: a head with the row's name, its summary and its
                    // controls, then the fields. The whole sheet is a group named by its head.
                    rows.OpenElement(3, "div");
                    rows.AddAttribute(4, "class", "repeated-row");
                    rows.AddAttribute(5, "role", "group");
                    rows.AddAttribute(6, "aria-labelledby", NameIdOf(row.Id));
                    // Keyed by the row's id, so that a moved row keeps its elements and its
                    // captured controls move with it.
                    rows.SetKey(row.Id);
                    rows.OpenElement(7, "div");
                    rows.AddAttribute(8, "class", "repeated-row__head");
                    rows.OpenElement(9, "span");
                    rows.AddAttribute(10, "class", "repeated-row__name");
                    rows.AddAttribute(11, "id", NameIdOf(row.Id));
                    rows.AddContent(12, RowName(row));
                    rows.AddContent(13, Summary(row));
                    rows.CloseElement();
                    if (Editing)
                    {
                        rows.AddContent(14, Controls(row, rowControls));
                    }
                    rows.CloseElement();
                    // Not p: a row's content may itself hold p elements.
                    rows.OpenElement(15, "div");
                    rows.AddAttribute(16, "class", "repeated-row__content");
                    // Captured so that FocusFirstFieldAsync can reach the row's first field.
                    rows.AddElementReferenceCapture(17, value => rowControls.Content = value);
                    rows.AddContent(18, RowContent!(row));
                    rows.CloseElement();
                    rows.AddContent(19, Failure(row));
                    rows.CloseElement();
                }
                else
                {
                    // div, not li: a row may hold its own lists of controls.
                    rows.OpenElement(20, "div");
                    rows.AddAttribute(21, "class", "repeated-row");
                    rows.AddAttribute(22, "role", "group");
                    // Outside Sheets there is no visible head, so the group is named by aria-label
                    // instead of aria-labelledby.
                    rows.AddAttribute(23, "aria-label", RowName(row));
                    rows.SetKey(row.Id);
                    rows.OpenElement(24, "div");
                    rows.AddAttribute(25, "class", "repeated-row__content");
                    rows.AddElementReferenceCapture(26, value => rowControls.Content = value);
                    rows.AddContent(27, RowContent!(row));
                    rows.CloseElement();
                    if (Editing)
                    {
                        rows.AddContent(28, Controls(row, rowControls));
                    }
                    rows.AddContent(29, Failure(row));
                    rows.CloseElement();
                }
            }
            // Lines removed from after the last row have a place equal to the count, so they are
            // drawn at the end.
            rows.AddContent(30, RemovedAt(removedNow, Items.Count));
            if (Editing)
            {
                rows.OpenElement(31, "div");
                rows.AddAttribute(32, "class", Layout == RepeatedRowsLayout.Sheets ? "repeated-rows__add repeated-rows__add--band" : "repeated-rows__add");
                rows.OpenComponent<Button>(33);
                rows.AddComponentParameter(34, "Kind", ButtonKind.Secondary);
                rows.AddComponentParameter(35, "Glyph", Glyph.Add);
                rows.AddComponentParameter(36, "type", "button");
                rows.AddComponentParameter(37, "Disabled", Disabled);
                rows.AddComponentParameter(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddAsync));
                rows.AddComponentParameter(39, "ChildContent", (RenderFragment)(content => content.AddContent(0, AddText)));
                // Kept as the place focus falls back to when no row or restore control can take
                // it.
                rows.AddComponentReferenceCapture(40, value => addControl = (Button)value);
                rows.CloseComponent();
                rows.CloseElement();
            }
            rows.CloseElement();
        }));
        builder.CloseComponent();
    }

    // A row's controls: a mark for what changed in it, with an undo, then up and down where
    // the rows can be reordered, then remove. In a table they cascade the row-action scope.
    private RenderFragment Controls(RepeatedRow<TItem> row, RowControls rowControls)
    {
        if (Layout != RepeatedRowsLayout.Table)
        {
            return ControlsOf(row, rowControls);
        }
        return builder =>
        {
            builder.OpenComponent<CascadingValue<RowActionScope>>(0);
            builder.AddComponentParameter(1, "Value", RowActionScope.Instance);
            builder.AddComponentParameter(2, "IsFixed", true);
            builder.AddComponentParameter(3, "ChildContent", ControlsOf(row, rowControls));
            builder.CloseComponent();
        };
    }

    private RenderFragment ControlsOf(RepeatedRow<TItem> row, RowControls rowControls) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "repeated-row__controls");
        builder.AddAttribute(2, "style", ControlsWidth);
        var state = Tracked;
        // A line somebody else removed shows the conflict mark in place of the change mark and its
        // undo. The choice is drawn by Failure.
        if (state is not null && state.LineRemovedByOther(Lines!, row.Index))
        {
            // Removed meanwhile by somebody else: the mark says so, and the choice is
            // offered under the row.
            builder.OpenComponent<LineMark>(3);
            builder.AddComponentParameter(4, "Conflict", true);
            builder.CloseComponent();
        }
        else
        {
            var changed = StateOf(row.Index);
            if (changed != LineChange.Unchanged)
            {
                builder.OpenComponent<LineMark>(5);
                builder.AddComponentParameter(6, "Kind", changed);
                builder.AddComponentParameter(7, "RowName", RowName(row));
                builder.AddComponentParameter(8, "Disabled", Disabled);
                builder.AddComponentParameter(9, "OnUndo", EventCallback.Factory.Create(this, () => RevertLineAsync(row.Item)));
                builder.CloseComponent();
            }
        }
        if (Reorderable)
        {
            builder.OpenComponent<Button>(10);
            builder.AddComponentParameter(11, "Kind", ButtonKind.Secondary);
            builder.AddComponentParameter(12, "Glyph", Glyph.MoveUp);
            builder.AddComponentParameter(13, "type", "button");
            // The first row cannot move up, and MoveAsync relies on this when it sends focus to
            // the other control.
            builder.AddComponentParameter(14, "Disabled", Disabled || row.IsFirst);
            builder.AddComponentParameter(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveAsync(row.Item, -1)));
            builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(content => content.AddContent(0, Text["RepeatedRows.MoveUp"].Value)));
            builder.AddComponentReferenceCapture(17, value => rowControls.MoveUp = (Button)value);
            builder.CloseComponent();

            builder.OpenComponent<Button>(18);
            builder.AddComponentParameter(19, "Kind", ButtonKind.Secondary);
            builder.AddComponentParameter(20, "Glyph", Glyph.MoveDown);
            builder.AddComponentParameter(21, "type", "button");
            builder.AddComponentParameter(22, "Disabled", Disabled || row.IsLast);
            builder.AddComponentParameter(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveAsync(row.Item, 1)));
            builder.AddComponentParameter(24, "ChildContent", (RenderFragment)(content => content.AddContent(0, Text["RepeatedRows.MoveDown"].Value)));
            builder.AddComponentReferenceCapture(25, value => rowControls.MoveDown = (Button)value);
            builder.CloseComponent();
        }
        builder.OpenComponent<Button>(26);
        builder.AddComponentParameter(27, "Kind", ButtonKind.Destructive);
        builder.AddComponentParameter(28, "Glyph", Glyph.Remove);
        builder.AddComponentParameter(29, "type", "button");
        builder.AddComponentParameter(30, "Disabled", Disabled);
        builder.AddComponentParameter(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAsync(row.Item)));
        builder.AddComponentParameter(32, "ChildContent", (RenderFragment)(content => content.AddContent(0, RemoveText)));
        builder.AddComponentReferenceCapture(33, value => rowControls.Remove = (Button)value);
        builder.CloseComponent();
        builder.CloseElement();
    };

    // The lines the page removed that the record still tracks, at their former place, each
    // drawn for reading with a restore control.
    private RenderFragment RemovedAt(IReadOnlyList<RemovedLine> removedLines, int place) => builder =>
    {
        foreach (var removed in removedLines.Where(each => each.Place == place))
        {
            // A removed line has no place among the live rows, hence index -1. Its key comes from
            // the line's Guid, so it stays stable across renders.
            var line = new RepeatedRow<TItem>((TItem)removed.Line, -1, Items.Count, "removed-" + removed.Id.ToString("N"));
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "repeated-row repeated-row--removed");
            builder.AddAttribute(2, "role", "group");
            builder.AddAttribute(3, "aria-label", RemovedName(removed));
            builder.SetKey(line.Id);
            if (Layout == RepeatedRowsLayout.Sheets)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "repeated-row__head");
                builder.OpenElement(6, "span");
                builder.AddAttribute(7, "class", "repeated-row__name");
                builder.AddContent(8, RemovedName(removed));
                builder.AddContent(9, Summary(line));
                builder.CloseElement();
                builder.AddContent(10, RemovedControls(removed));
                builder.CloseElement();
                // In a sheet the fields follow the head. Otherwise they come first and the
                // controls follow, as for live rows.
                builder.AddContent(11, Shown(line));
            }
            else
            {
                builder.AddContent(12, Shown(line));
                builder.AddContent(13, RemovedControls(removed));
            }
            builder.CloseElement();
        }
    };

    // A removed row's fields, pinned to display and with no record of changes around them.
    private RenderFragment Shown(RepeatedRow<TItem> line) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "repeated-row__content");
        builder.OpenComponent<CascadingValue<bool?>>(2);
        // Fixed to read-only, so the removed row's fields cannot be answered.
        builder.AddComponentParameter(3, "Value", false);
        builder.AddComponentParameter(4, "Name", "Misadex.Fields.EditMode");
        builder.AddComponentParameter(5, "IsFixed", true);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(readOnly =>
        {
            readOnly.OpenComponent<CascadingValue<IEditedRecord>>(0);
            // Unedited stands for "nothing tracked", so fields inside a removed row show no change
            // marks of their own.
            readOnly.AddComponentParameter(1, "Value", Unedited.Instance);
            readOnly.AddComponentParameter(2, "Name", "Misadex.Fields.Edited");
            readOnly.AddComponentParameter(3, "IsFixed", true);
            readOnly.AddComponentParameter(4, "ChildContent", RowContent!(line));
            readOnly.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    };

    private RenderFragment RemovedControls(RemovedLine removed)
    {
        if (Layout != RepeatedRowsLayout.Table)
        {
            return RemovedControlsOf(removed);
        }
        return builder =>
        {
            builder.OpenComponent<CascadingValue<RowActionScope>>(0);
            builder.AddComponentParameter(1, "Value", RowActionScope.Instance);
            builder.AddComponentParameter(2, "IsFixed", true);
            builder.AddComponentParameter(3, "ChildContent", RemovedControlsOf(removed));
            builder.CloseComponent();
        };
    }

    // The removed mark and the restore control.
    private RenderFragment RemovedControlsOf(RemovedLine removed) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "repeated-row__controls");
        builder.AddAttribute(2, "style", ControlsWidth);
        builder.OpenComponent<LineMark>(3);
        builder.AddComponentParameter(4, "Removed", true);
        builder.CloseComponent();
        builder.OpenComponent<Button>(5);
        builder.AddComponentParameter(6, "Kind", ButtonKind.Secondary);
        builder.AddComponentParameter(7, "Glyph", Glyph.Undo);
        builder.AddComponentParameter(8, "type", "button");
        builder.AddComponentParameter(9, "Disabled", Disabled);
        builder.AddComponentParameter(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RestoreAsync(removed.Id)));
        builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(content => content.AddContent(0, RestoreText(removed))));
        builder.AddComponentReferenceCapture(12, value => RestoreOf(removed.Id).Control = (Button)value);
        builder.CloseComponent();
        builder.CloseElement();
    };

    // A row's summary, after its name, set apart in muted text.
    private RenderFragment Summary(RepeatedRow<TItem> row) => builder =>
    {
        if (SummaryOf(row) is { } summary)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "repeated-row__summary");
            builder.AddContent(2, SummarySeparator);
            builder.AddContent(3, summary);
            builder.CloseElement();
        }
    };

    // Under a row: the choice to keep or drop a row somebody else removed meanwhile, then
    // the page's own failure for the row.
    private RenderFragment Failure(RepeatedRow<TItem> row) => builder =>
    {
        var state = Tracked;
        if (state is not null && state.LineRemovedByOther(Lines!, row.Index))
        {
            // The id is built from the row's id, so each conflict group is named by its own text.
            var textId = row.Id + "-removed-meanwhile";
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "repeated-row__conflict");
            builder.AddAttribute(2, "role", "group");
            builder.AddAttribute(3, "aria-labelledby", textId);
            builder.OpenElement(4, "p");
            builder.AddAttribute(5, "class", "repeated-row__conflict-text");
            builder.AddAttribute(6, "id", textId);
            builder.AddContent(7, RemovedMeanwhileText);
            builder.CloseElement();
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "repeated-row__conflict-choice");
            builder.OpenComponent<Button>(10);
            builder.AddComponentParameter(11, "Kind", ButtonKind.Neutral);
            builder.AddComponentParameter(12, "type", "button");
            builder.AddComponentParameter(13, "Disabled", Disabled);
            builder.AddComponentParameter(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => KeepLineAsync(row.Item)));
            builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(content => content.AddContent(0, Text["RepeatedRows.KeepLine"].Value)));
            builder.CloseComponent();
            builder.OpenComponent<Button>(16);
            builder.AddComponentParameter(17, "Kind", ButtonKind.Neutral);
            builder.AddComponentParameter(18, "type", "button");
            builder.AddComponentParameter(19, "Disabled", Disabled);
            // Dropping takes the same path as the remove control, which also chooses where focus
            // goes next.
            builder.AddComponentParameter(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAsync(row.Item)));
            builder.AddComponentParameter(21, "ChildContent", (RenderFragment)(content => content.AddContent(0, Text["RepeatedRows.DropLine"].Value)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        if (RowFailure is not null)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "repeated-row__failure");
            builder.AddContent(24, RowFailure(row));
            builder.CloseElement();
        }
    };

    /// <summary>
    /// A holder that is kept per line, so the reference the render captures is found by
    /// RestoreAsync and RemoveAsync through the line's id.
    /// </summary>
    private sealed class RestoreControl
    {
        public Button? Control { get; set; }
    }

    /// <summary>
    /// Held per row id and filled by reference captures during render. Until a render has run, the
    /// Buttons are null and Content is default.
    /// </summary>
    private sealed class RowControls
    {
        public ElementReference Content { get; set; }

        public Button? MoveUp { get; set; }

        public Button? MoveDown { get; set; }

        public Button? Remove { get; set; }
    }
}
