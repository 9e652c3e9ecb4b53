/*
 * Draws a list of records as a table, one record to a row, either from rows handed in through
 * Items or by reading them a page at a time through the Rows operation. OnParametersSet throws on
 * any combination of parameters the list refuses, then attaches the list to its filter, its group
 * and any row chooser. OnParametersSetAsync starts the first read. Each render takes Ordered,
 * narrows it by the filter into Shown and cuts that to the drawn page with PageOf. Columns
 * register themselves through Add and are checked by Validate each time the table is drawn.
 * DisposeAsync detaches the list from everything it attached to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Misadex.Application;
using Misadex.Application.Lists;
using Misadex.Web.Components.Controls;
using Misadex.Application.Results;
using Misadex.Web.Components.Failures;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Tables;

/// <summary>
/// The list a person reads down and picks a row from: records beside one another, one to a row, in <see cref="Columns"/>.
/// </summary>
[CascadingTypeParameter(nameof(TItem))]
public sealed partial class RowList<TItem> : ComponentBase, IChoosableList, IFilteredList, IGroupedList, IAsyncDisposable
{
    /// <summary>
    /// The script module imported on the first render, whose watchRowLists function is then called
    /// once.
    /// </summary>
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    /// <summary>
    /// Every column registered through Add, hidden ones included. Validate checks positions in this
    /// list, and SortKeyOf uses the index here, so a column's place in it matters.
    /// </summary>
    private readonly List<RowListColumn<TItem>> columns = [];
    /// <summary>
    /// Keys of the rows whose detail is open. They are keyed by KeyOf rather than by position, so
    /// an open row stays open when the list is sorted or filtered.
    /// </summary>
    private readonly HashSet<object> unfolded = [];
    /// <summary>
    /// When there is no RowKey and TItem is a reference type, this gives each item its own key
    /// object. The table holds the item weakly, so the same instance gets the same key on every
    /// render for as long as the item lives.
    /// </summary>
    private readonly ConditionalWeakTable<object, object> identities = new();
    /// <summary>
    /// Rows gathered from every page read so far. readKeys holds their keys, so a row that a later
    /// page brings again is dropped.
    /// </summary>
    private readonly List<TItem> read = [];
    private readonly HashSet<object> readKeys = [];
    /// <summary>
    /// The errors of the last page read that failed. ReadAPageAsync empties this before each read.
    /// </summary>
    private IReadOnlyList<ResultError> readFailure = [];
    private readonly LatestRead pageRead = new();
    /// <summary>
    /// Element references of choosable rows, by key. They are captured while rendering so
    /// OnAfterRenderAsync can move focus to a row.
    /// </summary>
    private readonly Dictionary<object, ElementReference> rowElements = [];
    /// <summary>
    /// The filter used when no SharedFilter is given. AwaitsFilter reads this filter only.
    /// </summary>
    private readonly SharedListFilter ownFilter = new();

    /// <summary>
    /// The count of rows the store has returned, duplicates included, so the next request skips to
    /// where the store left off and not to read.Count.
    /// </summary>
    private int readSkip;
    /// <summary>
    /// The total the last page reported, or null when the store gave none.
    /// </summary>
    private long? readTotal;
    private bool moreToRead;
    /// <summary>
    /// The sort name and direction the rows in read were asked for. ReadAgainIfTheOrderChanged
    /// compares it with the sort now in force.
    /// </summary>
    private (string Name, bool Descending) readOrder;
    /// <summary>
    /// Set when reading starts over. The old rows stay drawn until the first new page arrives and
    /// KeepAPage clears them.
    /// </summary>
    private bool replacing;
    /// <summary>
    /// The Query the rows in read were asked for. It is compared with Equals to decide whether to
    /// read again.
    /// </summary>
    private object queryRead;
    private bool hasRead;
    private bool attached;
    /// <summary>
    /// The key of the row that holds the roving tab stop. rowFocusPending is the key to focus after
    /// the next render, and is then cleared.
    /// </summary>
    private object focusKey;
    private object rowFocusPending;
    private SharedListFilter attachedFilter;
    private ListGroup attachedGroup;
    /// <summary>
    /// How many shown rows are drawn when paging rows given through Items. Zero means the first
    /// page only, because PageOf treats anything below PageSize as one page.
    /// </summary>
    private int pageReach;
    private RowListColumn<TItem> sortColumn;
    private bool sortDescending;
    /// <summary>
    /// Cache of Items in sorted order. It is reset on each parameter set and each sort change, so
    /// Items is sorted at most once per change.
    /// </summary>
    private IReadOnlyList<TItem> ordered;
    /// <summary>
    /// Text announced in the status region after a sort change.
    /// </summary>
    private string sortSaid;
    private IJSObjectReference script;

    [Inject]
    private IJSRuntime JavaScript { get; set; }

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; }

    [Parameter]
    public IReadOnlyList<TItem> Items { get; set; } = [];

    [Parameter]
    public Func<RowRequest, CancellationToken, Task<Result<RowPage<TItem>>>> Rows { get; set; }

    [Parameter]
    public object Query { get; set; }

    internal bool ReadsItsRows => Rows != null;

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Parameter]
    public RenderFragment<TItem> RowTemplate { get; set; }

    [Parameter]
    public Func<TItem, string> RowText { get; set; }

    [Parameter]
    public string Caption { get; set; }

    [Parameter]
    public RenderFragment<TItem> RowDetail { get; set; }

    [Parameter]
    public Func<TItem, bool> HasDetail { get; set; }

    [Parameter]
    public Func<TItem, bool> IsMuted { get; set; }

    [Parameter]
    public Func<TItem, object> RowKey { get; set; }

    [Parameter, EditorRequired]
    public RenderFragment Empty { get; set; }

    [Parameter]
    public bool Worksheet { get; set; }

    [Parameter]
    public bool Filterable { get; set; } = true;

    [Parameter]
    public bool RequireFilter { get; set; }

    [Parameter]
    public RenderFragment<int> FilterPrompt { get; set; }

    [Parameter]
    public SharedListFilter SharedFilter { get; set; }

    [Parameter]
    public WorkStart FilterStart { get; set; }

    [Parameter]
    public bool Busy { get; set; }

    [Parameter]
    public PhoneLayout PhoneLayout { get; set; }

    [Parameter]
    public int? PageSize { get; set; }

    [Parameter]
    public Func<TItem, string> HereKey { get; set; }

    [CascadingParameter]
    private IRowChooser Chooser { get; set; }

    [CascadingParameter]
    private HighFrequencyUse HighFrequency { get; set; }

    [CascadingParameter]
    private IListFilterPlace FilterPlace { get; set; }

    [CascadingParameter]
    private SubordinatePart Subordinate { get; set; }

    [CascadingParameter]
    private ListGroup Group { get; set; }

    /// <summary>
    /// Prefix for the detail, filter prompt and sort choice ids, so two lists on one page do not
    /// share ids.
    /// </summary>
    private string Id { get; } = ElementIds.Next("row-list");

    /// <summary>
    /// Runs its checks in a fixed order and throws InvalidOperationException at the first
    /// combination that does not fit. Only then does it clear the sort cache, because Items may be
    /// a new list, and attach to the filter, the group and the chooser.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (ReadsItsRows)
        {
            RefuseWhatCoversOnlyTheRowsRead();
        }
        // A null PageSize does not match the pattern, so leaving PageSize out passes and means
        // every row is drawn.
        if (PageSize is < 1)
        {
            throw new InvalidOperationException($"A RowList's PageSize is how many rows it draws at a time: at least one, not {PageSize}. Leave it out to draw every row.");
        }
        if (Empty == null)
        {
            throw new InvalidOperationException("A RowList states what it shows when there are no rows (Design Manual §6, Empty states are designed). Without it an empty table is headings alone, and on a phone, where the headings give way to cards, nothing at all.");
        }
        if (RequireFilter && !Filterable)
        {
            throw new InvalidOperationException("A RowList that requires its filter before it shows rows has to offer the filter: with Filterable=\"false\" and RequireFilter=\"true\" its rows could never be shown.");
        }
        if (RowTemplate != null && Filterable && RowText == null && !ReadsItsRows)
        {
            throw new InvalidOperationException("A RowList whose rows are a RowTemplate says what its filter matches in each: give it RowText, the row's words as the person reads them. The template is markup, and the filter reads text.");
        }
        if (SharedFilter != null && !Filterable)
        {
            throw new InvalidOperationException("A RowList given a SharedFilter matches what is typed in it, so it cannot say Filterable=\"false\" as well. A list that goes without a filter takes no shared one, and says why in a comment above Filterable=\"false\" (Design Manual §6, Every list has a filter).");
        }
        // DrawsOwnFilter is false when Filterable is false or a SharedFilter is given. A list that
        // reads its rows was already refused a FilterStart, with its own message.
        if (FilterStart != default && !DrawsOwnFilter)
        {
            throw new InvalidOperationException(SharedFilter == null
                ? "A RowList that says Filterable=\"false\" has no filter to start in, so it cannot say FilterStart as well."
                : "A RowList given a SharedFilter draws no filter of its own: nominate the shared field instead, <ListFilter Filter=\"…\" Start=\"WorkStart.Likely\" />.");
        }
        if (SharedFilter != null && RequireFilter)
        {
            throw new InvalidOperationException("A RowList given a SharedFilter cannot require it (RequireFilter): the prompt stands in the list's place and describes its filter's field, which for a shared filter stands apart, above every list that reads it.");
        }
        ordered = null;
        ReadFilter();
        PlaceFilter();
        // The chooser is attached once, but is told on every parameter set that the list may have
        // changed.
        if (Chooser != null)
        {
            if (!attached)
            {
                Chooser.Attach(this);
                attached = true;
            }
            Chooser.ListChanged();
        }
    }

    /// <summary>
    /// The chained conditional gives the first message that applies, in the order written. With
    /// three Items and a Rows operation, for example, the message about Items and Rows is thrown
    /// whatever PageSize or RowKey say.
    /// </summary>
    private void RefuseWhatCoversOnlyTheRowsRead()
    {
        var refusal = Items.Count > 0
            ? "A RowList is given its rows (Items) or reads them (Rows), not both."
            : !PageSize.HasValue
                ? "A RowList that reads its rows (Rows) says how many a page holds: PageSize."
                : RowKey == null
                    ? "A RowList that reads its rows (Rows) says what tells one row from another (RowKey): reading on, a row placed in the meantime moves the rows one place on, and the next page brings the last one again, which the list drops by its key."
                    : SharedFilter != null || RequireFilter || FilterStart != default
                        ? "A RowList that reads its rows (Rows) has no filter of its own: it could only narrow the rows read. The page's SearchCriteria narrow the list, and are its Query; the cursor starts in them."
                        : Chooser != null
                            ? "A RowList that reads its rows (Rows) cannot stand in a MasterDetail yet: a row chosen by the address may be on a page not read, and the operation cannot yet say where."
                            : Group != null
                                ? "A RowList that reads its rows (Rows) cannot stand in a ListGroup: the group's subtotal would cover only the rows read."
                                : null;
        if (refusal != null)
        {
            throw new InvalidOperationException(refusal + " (Design Manual §6, A list too large to read whole).");
        }
    }

    /// <summary>
    /// The rows before sorting and filtering: those read so far, or Items.
    /// </summary>
    private IReadOnlyList<TItem> RowsGiven => ReadsItsRows ? read : Items;

    /// <summary>
    /// Busy comes from the caller, IsReading from the page read in progress. Either one greys the
    /// table and disables the more-rows buttons.
    /// </summary>
    private bool IsBusy => Busy || pageRead.IsReading;

    /// <summary>
    /// Reads from the start on the first parameter set and whenever Query stops being Equals to the
    /// query last read. A query type with value equality reads again only when its content changes.
    /// A new instance of a type without it reads again every time.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (ReadsItsRows && (!hasRead || !Equals(Query, queryRead)))
        {
            await ReadFromTheStartAsync();
        }
    }

    /// <summary>
    /// Records the query and the order before reading, so the next comparison sees them even if
    /// this read fails.
    /// </summary>
    private Task ReadFromTheStartAsync()
    {
        hasRead = true;
        queryRead = Query;
        replacing = true;
        var sort = SortInForce;
        // The direction counts only while a sort is in force. A hidden sort column, for example,
        // gives (null, false) here.
        readOrder = (sort?.SortName, sort is not null && sortDescending);
        return ReadAPageAsync();
    }

    /// <summary>
    /// Showing or hiding a column can put a sort in force or take it away, so the order the rows
    /// were read in no longer matches. The read is started through InvokeAsync and not awaited, and
    /// renders when it ends.
    /// </summary>
    private void ReadAgainIfTheOrderChanged()
    {
        var sort = SortInForce;
        if (ReadsItsRows && hasRead && readOrder != (sort?.SortName, sort is not null && sortDescending))
        {
            _ = InvokeAsync(async () =>
            {
                await ReadFromTheStartAsync();
                StateHasChanged();
            });
        }
    }

    /// <summary>
    /// Asks from zero when starting over, otherwise from readSkip. Take is PageSize, which
    /// RefuseWhatCoversOnlyTheRowsRead makes certain is set for a list that reads its rows.
    /// </summary>
    private Task ReadAPageAsync()
    {
        var request = new RowRequest(replacing ? 0 : readSkip, PageSize.Value, readOrder.Name, readOrder.Descending);
        readFailure = [];
        return pageRead.RunAsync<Result<RowPage<TItem>>>(
            cancellation => Rows(request, cancellation),
            result => KeepAPage(request, result));
    }

    /// <summary>
    /// When starting over, the old rows are cleared before the result is looked at. A failed first
    /// page therefore leaves read empty, and the table shows the failure in place of the rows.
    /// </summary>
    private void KeepAPage(RowRequest request, Result<RowPage<TItem>> result)
    {
        if (replacing)
        {
            replacing = false;
            read.Clear();
            readKeys.Clear();
            readSkip = 0;
            readTotal = null;
            moreToRead = false;
        }
        if (!result.IsSuccess)
        {
            readFailure = result.Errors;
            return;
        }
        var page = result.Value;
        // readSkip counts every row the store sent, even those dropped below as repeats. If a row
        // was placed in the meantime, the next page brings the last one again; the key set drops
        // it, but the store's position still moves on by the full page.
        readSkip += page.Rows.Count;
        foreach (var row in page.Rows)
        {
            if (readKeys.Add(KeyOf(row)))
            {
                read.Add(row);
            }
        }
        readTotal = page.Total;
        // There is more only after a full page and before any known total is reached. With
        // PageSize 20 and a total of 45: after two pages readSkip is 40, below 45, so there is
        // more; the third page brings 5 rows, fewer than 20, so there is none.
        moreToRead = page.Rows.Count >= request.Take && (page.Total is null || readSkip < page.Total);
    }

    /// <summary>
    /// Choosing needs clicks and keys, so rows are choosable only when rendering is interactive.
    /// </summary>
    private bool Choosable => Chooser != null && RendererInfo.IsInteractive;

    /// <summary>
    /// Picks the row that gets tabindex 0: the focused row if it is drawn, else the chosen row,
    /// else the first. It gives null when no rows are drawn.
    /// </summary>
    private object RovingKey(IReadOnlyList<TItem> shown)
    {
        var keys = shown.Select(KeyOf).ToList();
        return keys.FirstOrDefault(key => Equals(key, focusKey))
            ?? keys.FirstOrDefault(key => Equals(key, Chooser?.ChosenKey))
            ?? keys.FirstOrDefault();
    }

    /// <summary>
    /// The focus key is set before the chooser is awaited, so the clicked row keeps the tab stop
    /// when the list renders again.
    /// </summary>
    private async Task ChooseAsync(TItem item)
    {
        focusKey = KeyOf(item);
        await Chooser.ChooseAsync(item);
    }

    /// <summary>
    /// Presses with Ctrl, Alt or Meta are left to the browser. Enter and Space choose the row. The
    /// arrows, Home and End move within the rows drawn now, clamped at both ends: ArrowUp on the
    /// first row stays on row 0. The event's render then lets OnAfterRenderAsync move focus.
    /// </summary>
    private async Task RowKeyAsync(KeyboardEventArgs press, TItem item)
    {
        if (press.CtrlKey || press.AltKey || press.MetaKey)
        {
            return;
        }
        if (press.Key is "Enter" or " ")
        {
            await ChooseAsync(item);
            return;
        }
        var rows = PageOf(Shown);
        var key = KeyOf(item);
        // at is -1 when the pressed row is not among the rows drawn, and the check below then
        // ignores the key.
        var at = rows.Select(KeyOf).ToList().FindIndex(each => Equals(each, key));
        int? to = press.Key switch
        {
            "ArrowDown" => Math.Min(at + 1, rows.Count - 1),
            "ArrowUp" => Math.Max(at - 1, 0),
            "Home" => 0,
            "End" => rows.Count - 1,
            _ => null,
        };
        if (at < 0 || to is not int next)
        {
            return;
        }
        focusKey = KeyOf(rows[next]);
        rowFocusPending = focusKey;
    }

    /// <summary>
    /// The chooser sees the rows given or read, not the filtered ones, so it can find a chosen row
    /// that the filter hides.
    /// </summary>
    Type IChoosableList.ItemType => typeof(TItem);

    IEnumerable<object> IChoosableList.ItemsGiven => RowsGiven.Cast<object>();

    bool IChoosableList.HasRows => RowsGiven.Count > 0;

    bool IChoosableList.IsBusy => IsBusy;

    object IChoosableList.KeyOf(object item) => KeyOf((TItem)item);

    /// <summary>
    /// Re-renders so that OnAfterRenderAsync can focus the row once its element is captured.
    /// </summary>
    void IChoosableList.FocusRow(object key)
    {
        focusKey = key;
        rowFocusPending = key;
        StateHasChanged();
    }

    private SharedListFilter FilterInForce => SharedFilter ?? ownFilter;

    /// <summary>
    /// A list that reads its rows draws no filter: filtering the rows read would hide rows the
    /// store still holds.
    /// </summary>
    private bool DrawsOwnFilter => Filterable && SharedFilter == null && !ReadsItsRows;

    private string FilterPromptId => Id + "-filter-prompt";

    /// <summary>
    /// True only while the own filter is empty and there are rows to filter. A SharedFilter with
    /// RequireFilter is refused in OnParametersSet.
    /// </summary>
    private bool AwaitsFilter => RequireFilter && Filterable && RowsGiven.Count > 0 && !ownFilter.IsActive;

    /// <summary>
    /// Builds a new list on each read, so callers that need it more than once keep it in a local.
    /// Rows read through Rows pass unfiltered. Otherwise a row stays when RowFilter.Matches accepts
    /// its texts for the words typed.
    /// </summary>
    private IReadOnlyList<TItem> Shown
    {
        get
        {
            var rows = Ordered;
            var words = FilterInForce.Words;
            if (!Filterable || words.Length == 0 || ReadsItsRows)
            {
                return rows;
            }
            return [.. rows.Where(item => RowFilter.Matches(words, FilterTextsOf(item)))];
        }
    }

    /// <summary>
    /// Rows read through Rows are already paged by the store, so they pass whole, as do lists that
    /// fit in one page. If the chosen row lies beyond the reach, the reach grows to the end of its
    /// page and is kept. With size 10 and the chosen row at index 23, for example, the reach
    /// becomes (2 + 1) * 10 = 30.
    /// </summary>
    private IReadOnlyList<TItem> PageOf(IReadOnlyList<TItem> shown)
    {
        if (PageSize is not int size || shown.Count <= size || ReadsItsRows)
        {
            return shown;
        }
        var reach = Math.Max(pageReach, size);
        var chosen = Chooser?.ChosenKey;
        if (chosen != null && reach < shown.Count)
        {
            var at = IndexOf(shown, chosen, reach);
            if (at >= 0)
            {
                reach = pageReach = (at / size + 1) * size;
            }
        }
        if (reach < shown.Count)
        {
            return [.. shown.Take(reach)];
        }
        return shown;
    }

    /// <summary>
    /// The search starts at from, because a chosen row before it is drawn anyway.
    /// </summary>
    private int IndexOf(IReadOnlyList<TItem> rows, object key, int from)
    {
        for (var at = from; at < rows.Count; at++)
        {
            if (Equals(KeyOf(rows[at]), key))
            {
                return at;
            }
        }
        return -1;
    }

    /// <summary>
    /// Draws one page more than is drawn now: with 10 rows drawn and PageSize 10, the reach becomes
    /// 20.
    /// </summary>
    private void ShowMore(int drawn)
    {
        pageReach = drawn + PageSize.Value;
    }

    private void FirstPage()
    {
        pageReach = 0;
    }

    internal IReadOnlyList<TItem> RowsShownNow => Shown;

    int IFilteredList.RowsShown => Shown.Count;

    int IFilteredList.RowsInAll => RowsGiven.Count;

    /// <summary>
    /// A new filter goes back to the first page. The board is placed again because AwaitsFilter,
    /// and with it the prompt id the field points to, may have changed; then the list renders and
    /// tells its group.
    /// </summary>
    void IFilteredList.FilterChanged()
    {
        FirstPage();
        PlaceFilter();
        StateHasChanged();
        Group?.Changed();
    }

    /// <summary>
    /// Only a shared filter that matches nothing hides the group. With the own filter, the list
    /// draws its own no-match message instead.
    /// </summary>
    bool IGroupedList.HidesItsGroup => SharedFilter is { IsActive: true } && Shown.Count == 0;

    string IGroupedList.FilterTyped => Filterable ? FilterInForce.Typed : string.Empty;

    IEnumerable<object> IGroupedList.RowsShownObjects => Shown.Cast<object>();

    /// <summary>
    /// Swapping SharedFilter moves the attachment to the new filter. If the filter is the same, a
    /// shared filter is told the rows may have changed. A new group is attached in place of the old
    /// one; the same group is told the list changed.
    /// </summary>
    private void ReadFilter()
    {
        if (attachedFilter != FilterInForce)
        {
            attachedFilter?.Detach(this);
            attachedFilter = FilterInForce;
            attachedFilter.Attach(this);
        }
        else
        {
            SharedFilter?.RowsChanged();
        }
        if (attachedGroup != Group)
        {
            attachedGroup?.Detach(this);
            attachedGroup = Group;
            attachedGroup?.Attach(this);
            return;
        }
        Group?.Changed();
    }

    /// <summary>
    /// What the filter matches depends on the drawn columns, so a change in them is passed on to
    /// the shared filter and the group.
    /// </summary>
    private void MatchedTextsChanged()
    {
        SharedFilter?.RowsChanged();
        Group?.Changed();
    }

    private string SortChoiceId => Id + "-sort";

    /// <summary>
    /// The chosen column stays stored when it is hidden or removed, or when a RowTemplate is used;
    /// it is just not applied. Showing the column again brings the sort back.
    /// </summary>
    private RowListColumn<TItem> SortInForce
    {
        get
        {
            var column = sortColumn;
            if (column is null || column.Hidden || !column.IsSortable || RowTemplate != null || !columns.Contains(column))
            {
                return null;
            }
            return column;
        }
    }

    /// <summary>
    /// Read rows keep the store's order, because the store sorts them by SortName. Items are
    /// ordered with the current culture, and the result is cached until the next parameter set or
    /// sort change.
    /// </summary>
    private IReadOnlyList<TItem> Ordered
    {
        get
        {
            if (ReadsItsRows)
            {
                return read;
            }
            var sort = SortInForce;
            if (sort is null)
            {
                return Items;
            }
            return ordered ??= RowSort.Order(Items, sort.SortKeyInForce, sortDescending, CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// Only drawn columns are offered, and none under a RowTemplate, which has no headings to sort
    /// by.
    /// </summary>
    private IEnumerable<RowListColumn<TItem>> SortableColumns
    {
        get
        {
            if (RowTemplate != null)
            {
                return [];
            }
            return Drawn.Where(column => column.IsSortable);
        }
    }

    private bool OffersSort(RowListColumn<TItem> column) => column.IsSortable && RendererInfo.IsInteractive;

    private bool OffersSortChoice => RendererInfo.IsInteractive && SortableColumns.Any();

    private bool HasBoardControls => DrawsOwnFilter || OffersSortChoice;

    /// <summary>
    /// Marks a board that offers a sort choice, and one that has a sort choice but no filter field.
    /// </summary>
    private string BoardClass =>
        "list-filter"
        + (OffersSortChoice ? " list-filter--sortable" : string.Empty)
        + (DrawsOwnFilter ? string.Empty : " list-filter--sort-only");

    /// <summary>
    /// Null leaves aria-sort off every column the rows are not sorted by.
    /// </summary>
    private string AriaSort(RowListColumn<TItem> column)
    {
        if (SortInForce == column)
        {
            return sortDescending ? "descending" : "ascending";
        }
        return null;
    }

    private Glyph SortMark(RowListColumn<TItem> column)
    {
        if (SortInForce == column)
        {
            return sortDescending ? Glyph.SortDescending : Glyph.SortAscending;
        }
        return Glyph.Sortable;
    }

    /// <summary>
    /// Clicking a heading cycles through ascending, then descending, then the default order, then
    /// ascending again.
    /// </summary>
    private Task SortBy(RowListColumn<TItem> column)
    {
        if (SortInForce == column)
        {
            return sortDescending ? Sort(null, false) : Sort(column, true);
        }
        return Sort(column, false);
    }

    /// <summary>
    /// The option value has the form SortKeyOf gives. The default option's empty value matches no
    /// column, so the tuple stays default, its Column is null, and the list returns to the default
    /// order.
    /// </summary>
    private Task ChooseSort(ChangeEventArgs chosen)
    {
        var key = chosen.Value as string ?? string.Empty;
        var choice = SortableColumns
            .SelectMany(column => new[] { (Column: column, Descending: false), (Column: column, Descending: true) })
            .FirstOrDefault(each => SortKeyOf(each.Column, each.Descending) == key);
        return Sort(choice.Column, choice.Descending);
    }

    /// <summary>
    /// Clearing the cache makes Ordered sort again. The board is placed again because the select's
    /// value changes. Rows read through Rows are read again from the start in the new order.
    /// </summary>
    private Task Sort(RowListColumn<TItem> column, bool descending)
    {
        sortColumn = column;
        sortDescending = column is not null && descending;
        ordered = null;
        FirstPage();
        sortSaid = column is null
            ? Text["RowList.InDefaultOrder"]
            : Text[descending ? "RowList.SortedDescending" : "RowList.SortedAscending", column.Heading];
        PlaceFilter();
        if (!ReadsItsRows)
        {
            return Task.CompletedTask;
        }
        return ReadFromTheStartAsync();
    }

    /// <summary>
    /// The key is the column's index among all registered columns, hidden ones included, and the
    /// direction. The third registered column sorted descending gives "2-descending".
    /// </summary>
    private string SortKeyOf(RowListColumn<TItem> column, bool descending) =>
        $"{columns.IndexOf(column)}-{(descending ? "descending" : "ascending")}";

    private string SortChoiceKey
    {
        get
        {
            var sort = SortInForce;
            return sort is null ? string.Empty : SortKeyOf(sort, sortDescending);
        }
    }

    /// <summary>
    /// Under a RowTemplate, the filter matches RowText alone, which may give null if RowText is
    /// absent for a list that reads its rows.
    /// </summary>
    private IEnumerable<string> FilterTextsOf(TItem item)
    {
        if (RowTemplate == null)
        {
            return Drawn.SelectMany(column => column.FilterTexts(item));
        }
        return [RowText?.Invoke(item)];
    }

    /// <summary>
    /// Where a FilterPlace cascades, it draws the board and this list only hands it over or
    /// withdraws it. Without one, BuildRenderTree draws the board in place.
    /// </summary>
    private void PlaceFilter()
    {
        if (FilterPlace == null)
        {
            return;
        }
        if (HasBoardControls)
        {
            FilterPlace.Place(this, BoardControls);
            return;
        }
        FilterPlace.Withdraw(this);
    }

    /// <summary>
    /// Focus moves only if the row's element was captured and the row is still drawn; a filter may
    /// have removed it since. The pending key is cleared before awaiting, so a row that is gone is
    /// not tried again.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        var row = rowFocusPending;
        if (row != null)
        {
            rowFocusPending = null;
            if (rowElements.TryGetValue(row, out var element) && PageOf(Shown).Any(item => Equals(KeyOf(item), row)))
            {
                await element.FocusAsync();
            }
        }
        if (!firstRender)
        {
            return;
        }
        // The module is imported only after the first render, when JavaScript interop is
        // available.
        script = await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
        await script.InvokeVoidAsync("watchRowLists");
    }

    /// <summary>
    /// Stops any page read and detaches from the filter place, the chooser, the filter and the
    /// group. The module is disposed last, and only if it was imported.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        pageRead.Dispose();
        FilterPlace?.Withdraw(this);
        Chooser?.Detach(this);
        attachedFilter?.Detach(this);
        attachedGroup?.Detach(this);
        if (script == null)
        {
            return;
        }
        try
        {
            await script.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // The circuit is gone, and the module with it.
        }
    }

    /// <summary>
    /// Validate runs each time the columns are read for drawing, so a column set that breaks the
    /// rules throws when the table is drawn. The result is a copy of the drawn columns.
    /// </summary>
    private IReadOnlyList<RowListColumn<TItem>> Columns
    {
        get
        {
            Validate();
            return [.. Drawn];
        }
    }

    /// <summary>
    /// Every column not hidden, in registration order.
    /// </summary>
    private IEnumerable<RowListColumn<TItem>> Drawn => columns.Where(column => !column.Hidden);

    private bool HasFooter => Drawn.Any(column => column.TotalCell != null);

    private static RenderFragment Deferred(RenderFragment content) => builder =>
    {
        builder.OpenComponent<Defer>(0);
        builder.AddComponentParameter(1, "ChildContent", content);
        builder.CloseComponent();
    };

    /// <summary>
    /// Registering a column changes what an active filter matches, so the filter and the group are
    /// told.
    /// </summary>
    internal void Add(RowListColumn<TItem> column)
    {
        columns.Add(column);
        if (FilterInForce.IsActive)
        {
            MatchedTextsChanged();
        }
    }

    internal void Remove(RowListColumn<TItem> column)
    {
        columns.Remove(column);
    }

    /// <summary>
    /// The order of steps matters. First the matched texts, then a fresh read if the sort in force
    /// changed, then a render. The render comes through PlaceFilter when a FilterPlace exists,
    /// since the sort choices on the board change with the drawn columns.
    /// </summary>
    internal void ColumnShownOrHidden()
    {
        MatchedTextsChanged();
        ReadAgainIfTheOrderChanged();
        if (FilterPlace == null)
        {
            StateHasChanged();
            return;
        }
        PlaceFilter();
    }

    /// <summary>
    /// A template list takes no columns. Otherwise there is at most one column standing first, and
    /// it is at index 0. Exactly one lead follows at index first, and it is not hidden. There is at
    /// most one actions column, and it is last. For example, Owner, Lead, Amount, Actions passes:
    /// first is 1 and the lead is at index 1.
    /// </summary>
    private void Validate()
    {
        RefuseOrdersAndTotalsOfTheOtherKind();
        if (RowTemplate != null)
        {
            if (columns.Count > 0)
            {
                throw new InvalidOperationException("A RowList whose rows are a RowTemplate declares no columns: the template is the whole row. Declare columns, with a LeadColumn first, or a template, not both.");
            }
            return;
        }
        var leads = columns.Count(column => column.IsLead);
        var first = columns.Count(column => column.StandsFirst);
        if (columns.Any(column => column.StandsFirst && (column.IsLead || column.IsActions)))
        {
            throw new InvalidOperationException("A RowList's RowOrder or Owner is a column of values that stands before the lead — a time sheet's start, a project's customer —: the LeadColumn and the ActionsColumn cannot be it (Design Manual §6).");
        }
        if (first > 1 || first == 1 && !columns[0].StandsFirst)
        {
            throw new InvalidOperationException($"A RowList has at most one column before the LeadColumn — the rows' order (RowOrder) or the record's owner (Owner) — and it is the first column: a person reads down it first (Design Manual §6). This one has {first}" + (first == 1 ? ", and it is not first." : "."));
        }
        var lead = first;
        if (leads != 1 || columns.Count <= lead || !columns[lead].IsLead)
        {
            throw new InvalidOperationException($"A RowList has exactly one LeadColumn, and it is the first column — the second, after a column the rows are in the order of (RowOrder): it says what the row is and becomes each card's title (Design Manual §6). This one has {leads}" + (leads == 1 ? ", and it is not where it belongs." : "."));
        }
        if (columns[lead].Hidden)
        {
            throw new InvalidOperationException("A RowList's LeadColumn cannot be hidden: it says what the row is and is each card's title (Design Manual §6). Hide another column, or give the list different rows.");
        }
        var actions = columns.Count(column => column.IsActions);
        if (actions > 1 || actions == 1 && !columns[^1].IsActions)
        {
            throw new InvalidOperationException($"A RowList has at most one ActionsColumn, and it is the last column: a row's actions stand at its end, in the same place on every row (Design Manual §6). This one has {actions}" + (actions == 1 ? ", and it is not last." : "."));
        }
    }

    /// <summary>
    /// A list that reads its rows may only name a store order (SortName) and may hold no totals. A
    /// list given Items may not name a store order.
    /// </summary>
    private void RefuseOrdersAndTotalsOfTheOtherKind()
    {
        if (ReadsItsRows)
        {
            var sorted = columns.FirstOrDefault(column => column.Sortable || column.SortKey != null);
            if (sorted is not null)
            {
                throw new InvalidOperationException("The column " + sorted.Heading + " of a RowList that reads its rows (Rows) says Sortable or SortKey, which sort the rows read: the operation sorts the whole list. Give it SortName, the order the operation sorts its store by (Design Manual §6, A list too large to read whole).");
            }
            var totalled = columns.FirstOrDefault(column => column.TotalCell != null);
            if (totalled is not null)
            {
                throw new InvalidOperationException("The column " + totalled.Heading + " of a RowList that reads its rows (Rows) has a total, which would cover the rows read and not the list (Design Manual §6, A total says which rows it covers).");
            }
        }
        else
        {
            var named = columns.FirstOrDefault(column => column.SortName != null);
            if (named is not null)
            {
                throw new InvalidOperationException("The column " + named.Heading + " of a RowList given its rows (Items) says SortName, which names an order for an operation that reads the rows (Rows). A list given its rows sorts them itself: say Sortable, or give a SortKey.");
            }
        }
    }

    private Task ReadMoreAsync() => ReadAPageAsync();

    /// <summary>
    /// The more-rows bar also appears after a failed page once some rows are read, so the person
    /// can try again. With no rows read, the table shows Empty or the failure state instead.
    /// </summary>
    private bool OffersMoreToRead => ReadsItsRows && read.Count > 0 && (moreToRead || readFailure.Count > 0);

    /// <summary>
    /// RowKey wins when it gives a value. A value type is boxed as its own key, so equal values
    /// share a key. A reference type falls back to the identity object made for that instance.
    /// </summary>
    private object KeyOf(TItem item)
    {
        var key = RowKey?.Invoke(item);
        if (key != null)
        {
            return key;
        }
        if (typeof(TItem).IsValueType)
        {
            return item;
        }
        return identities.GetValue(item, _ => new object());
    }

    /// <summary>
    /// Details are offered only when interactive, since unfolding needs a click. When HasDetail is
    /// absent, every row offers its detail.
    /// </summary>
    private bool OffersDetail(TItem item)
    {
        if (RowDetail != null && RendererInfo.IsInteractive)
        {
            return HasDetail?.Invoke(item) ?? true;
        }
        return false;
    }

    private bool IsUnfolded(TItem item) => OffersDetail(item) && unfolded.Contains(KeyOf(item));

    /// <summary>
    /// Remove returns false when the key is absent, and then the key is added: one call opens a
    /// closed row or closes an open one.
    /// </summary>
    private void Toggle(TItem item)
    {
        var key = KeyOf(item);
        if (!unfolded.Remove(key))
        {
            unfolded.Add(key);
        }
    }

    /// <summary>
    /// Worksheet rows never follow a link, even when the lead column would.
    /// </summary>
    private bool IsFollowable(TItem item) =>
        !Worksheet && columns.OfType<LeadColumn<TItem>>().Any(lead => lead.Follows(item));

    /// <summary>
    /// An empty key becomes null, so the data attribute is left off the row.
    /// </summary>
    private string HereKeyOf(TItem item)
    {
        var key = HereKey?.Invoke(item);
        return string.IsNullOrEmpty(key) ? null : key;
    }

    /// <summary>
    /// Names that do not apply are null and are dropped before joining with spaces.
    /// </summary>
    private string RowClass(TItem item, bool isUnfolded, bool isChosen) =>
        string.Join(' ', new[]
        {
            "row-list__row",
            IsFollowable(item) ? "row-list__row--followable" : null,
            Choosable ? "row-list__row--choosable" : null,
            isChosen ? "row-list__row--chosen" : null,
            (IsMuted?.Invoke(item) ?? false) ? "row-list__row--muted" : null,
            isUnfolded ? "row-list__row--unfolded" : null,
        }.Where(name => name != null));

    private string TableClass
    {
        get
        {
            var kind = RowTemplate != null
                ? "row-list row-list--rows"
                : Drawn.Any(column => column.IsText) ? "row-list row-list--text" : "row-list";
            return kind
                + (RowTemplate == null && Drawn.Any(column => column.RowOrder) ? " row-list--row-order" : string.Empty)
                + (HighFrequency != null ? " row-list--high-frequency" : string.Empty)
                + (PhoneLayout == PhoneLayout.Compact ? " row-list--phone-compact" : string.Empty)
                + (Worksheet ? " row-list--worksheet" : string.Empty)
                + (IsBusy ? " row-list--busy" : string.Empty);
        }
    }

    private string HeadingClass(RowListColumn<TItem> column) => "row-list__heading" + Modifier("row-list__heading", column);

    private string CellClass(RowListColumn<TItem> column) => "row-list__cell" + Modifier("row-list__cell", column);

    private string TotalCellClass(RowListColumn<TItem> column) =>
        CellClass(column) + (column.TotalCell == null ? " row-list__cell--no-total" : string.Empty);

    private string LeadClass(RowListColumn<TItem> column) =>
        "row-list__cell row-list__cell--lead" + WidthModifier("row-list__cell", column);

    /// <summary>
    /// A room share from RoomShares sets a CSS variable. Failing that, an actions column with room
    /// sets its own. Otherwise there is no style attribute.
    /// </summary>
    private string ShareStyle(RowListColumn<TItem> column)
    {
        var share = RoomShares.Of(column, Drawn);
        if (share != null)
        {
            return "--row-list-share: " + share;
        }
        if (column is ActionsColumn<TItem> { Room: > 0 } actions)
        {
            return $"--row-list-actions-room: {actions.Room}";
        }
        return null;
    }

    /// <summary>
    /// A column gets at most one kind modifier, figure before text before actions, and at most one
    /// of row-order or owner. The lead column is never hidden on a phone, since it is each card's
    /// title.
    /// </summary>
    private string Modifier(string element, RowListColumn<TItem> column) =>
        (column.IsFigure ? " " + element + "--figure"
            : column.IsText ? " " + element + "--text"
            : column.IsActions ? " " + element + "--actions"
            : string.Empty)
        + (column.RowOrder ? " " + element + "--row-order"
            : column.Owner ? " " + element + "--owner"
            : string.Empty)
        + (column.HiddenOnPhone && !column.IsLead ? " " + element + "--phone-hidden" : string.Empty)
        + (column.HoldsMarks ? " " + element + "--marks" : string.Empty)
        + WidthModifier(element, column);

    /// <summary>
    /// A set width comes first. Otherwise a column with a room share is marked shared, the lead
    /// gets nothing, and any other column fits its content.
    /// </summary>
    private string WidthModifier(string element, RowListColumn<TItem> column) => column.Width switch
    {
        ColumnWidth.Narrow => $" {element}--sized {element}--narrow",
        ColumnWidth.Medium => $" {element}--sized {element}--medium",
        ColumnWidth.Wide => $" {element}--sized {element}--wide",
        ColumnWidth.Figure => $" {element}--sized {element}--figure-width",
        _ when RoomShares.Of(column, Drawn) != null => " " + element + "--shared",
        _ when column.IsLead => string.Empty,
        _ => " " + element + "--fits",
    };

    /// <summary>
    /// The list cascades itself with IsFixed, so its columns can register with it without being
    /// told of every change. ChildContent comes before the table, and the board comes first only
    /// when no FilterPlace draws it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<RowList<TItem>>>(0);
        builder.AddComponentParameter(1, "Value", this);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            if (HasBoardControls && FilterPlace == null)
            {
                content.AddContent(4, BoardControls);
            }
            content.AddContent(5, ChildContent);
            content.AddMarkupContent(6, "\n    ");
            content.AddContent(7, Deferred(Table));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The first matching state is drawn: busy with no rows, a failure with no rows, Empty, the
    /// filter prompt, a no-match message, and otherwise the table. The busy live region and the
    /// sort status region come after all of them.
    /// </summary>
    private RenderFragment Table => builder =>
    {
        var shown = Shown;
        var rows = PageOf(shown);
        var drawn = Columns;
        var roving = Choosable ? RovingKey(rows) : null;

        if (RowsGiven.Count == 0 && IsBusy)
        {
            builder.AddContent(8, BusyState.Block(true, false));
        }
        else if (RowsGiven.Count == 0 && readFailure.Count > 0)
        {
            builder.OpenComponent<OperationFailure>(9);
            builder.AddComponentParameter(10, "Errors", readFailure);
            builder.CloseComponent();
        }
        else if (RowsGiven.Count == 0)
        {
            builder.AddContent(11, Empty);
        }
        else if (AwaitsFilter)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "empty-state row-list__filter-prompt");
            builder.AddAttribute(14, "id", FilterPromptId);
            if (FilterPrompt == null)
            {
                builder.OpenElement(15, "p");
                builder.AddContent(16, (string)Text["RowList.FilterPrompt", RowsGiven.Count]);
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(17, FilterPrompt(RowsGiven.Count));
            }
            builder.CloseElement();
        }
        else if (shown.Count == 0)
        {
            // A shared filter's no-match message is not drawn here; the group can hide the list
            // through HidesItsGroup.
            if (SharedFilter == null)
            {
                builder.AddContent(18, ListFilterNoMatch.Of(ownFilter));
            }
        }
        else
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", TableClass);
            builder.AddAttribute(21, "aria-busy", IsBusy ? "true" : null);
            builder.AddContent(22, BusyState.Block(IsBusy, true));
            builder.AddMarkupContent(23, "\n                ");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "row-list__scroll");
            builder.OpenElement(26, "table");
            builder.AddAttribute(27, "class", "row-list__table");
            if (!string.IsNullOrWhiteSpace(Caption))
            {
                builder.OpenElement(28, "caption");
                builder.AddAttribute(29, "class", "row-list__caption");
                builder.AddContent(30, Caption);
                builder.CloseElement();
            }
            if (RowTemplate == null)
            {
                builder.OpenElement(31, "thead");
                builder.OpenElement(32, "tr");
                foreach (var column in drawn)
                {
                    builder.OpenElement(33, "th");
                    builder.AddAttribute(34, "scope", "col");
                    builder.AddAttribute(35, "class", HeadingClass(column));
                    builder.AddAttribute(36, "style", ShareStyle(column));
                    builder.AddAttribute(37, "aria-sort", AriaSort(column));
                    if (column.IsActions)
                    {
                        builder.OpenElement(38, "span");
                        builder.AddAttribute(39, "class", "row-list__unseen");
                        builder.AddContent(40, column.Heading);
                        builder.CloseElement();
                    }
                    else if (OffersSort(column))
                    {
                        builder.OpenElement(41, "span");
                        builder.AddAttribute(42, "class", "row-list__heading-words");
                        builder.AddContent(43, column.Heading);
                        builder.CloseElement();
                        builder.AddMarkupContent(44, "\n                                                ");
                        builder.OpenElement(45, "button");
                        builder.AddAttribute(46, "type", "button");
                        builder.AddAttribute(47, "class", "row-list__sort");
                        builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SortBy(column)));
                        builder.OpenElement(49, "span");
                        builder.AddContent(50, column.Heading);
                        builder.CloseElement();
                        builder.AddMarkupContent(51, "\n                                                    ");
                        builder.OpenComponent<Icon>(52);
                        builder.AddComponentParameter(53, "Glyph", SortMark(column));
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddContent(54, column.Heading);
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(55, "tbody");
            // detailId uses the row's index within the drawn page, which is enough to tie each
            // unfold button to its detail row.
            for (var index = 0; index < rows.Count; index++)
            {
                var item = rows[index];
                var key = KeyOf(item);
                var detailId = $"{Id}-detail-{index}";
                var isUnfolded = IsUnfolded(item);
                var isChosen = Chooser?.IsChosen(key) ?? false;
                if (Choosable)
                {
                    builder.OpenElement(56, "tr");
                    builder.AddAttribute(57, "class", RowClass(item, isUnfolded, isChosen));
                    // Only the roving row is reached by Tab; the arrow keys move between the
                    // others.
                    builder.AddAttribute(58, "tabindex", Equals(key, roving) ? 0 : -1);
                    builder.AddAttribute(59, "data-here-key", HereKeyOf(item));
                    builder.AddAttribute(60, "aria-current", isChosen ? "true" : "false");
                    builder.AddAttribute(61, "data-misadex-choice-row", "");
                    builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseAsync(item)));
                    builder.AddAttribute(63, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, press => RowKeyAsync(press, item)));
                    // The key keeps each row's element when the order changes, so the captured
                    // reference and focus follow the record.
                    builder.SetKey(key);
                    builder.AddElementReferenceCapture(64, element => rowElements[key] = element);
                    builder.AddContent(65, Cells(item, drawn, detailId, isUnfolded));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(66, "tr");
                    builder.AddAttribute(67, "class", RowClass(item, isUnfolded, isChosen));
                    builder.AddAttribute(68, "data-here-key", HereKeyOf(item));
                    // aria-current is set only when a chooser is present; without one the
                    // attribute is left off.
                    builder.AddAttribute(69, "aria-current", Chooser == null ? null : isChosen ? "true" : "false");
                    builder.SetKey(key);
                    builder.AddContent(70, Cells(item, drawn, detailId, isUnfolded));
                    builder.CloseElement();
                }
                if (isUnfolded)
                {
                    builder.OpenElement(71, "tr");
                    builder.AddAttribute(72, "id", detailId);
                    builder.AddAttribute(73, "class", "row-list__detail");
                    builder.OpenElement(74, "td");
                    builder.AddAttribute(75, "colspan", drawn.Count);
                    builder.AddContent(76, RowDetail(item));
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            if (HasFooter)
            {
                builder.OpenElement(77, "tfoot");
                builder.OpenElement(78, "tr");
                builder.AddAttribute(79, "class", "row-list__total");
                foreach (var column in drawn)
                {
                    if (column.IsLead)
                    {
                        builder.OpenElement(80, "th");
                        builder.AddAttribute(81, "scope", "row");
                        builder.AddAttribute(82, "class", "row-list__cell row-list__cell--lead");
                        builder.AddContent(83, column.TotalCell);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(84, "td");
                        builder.AddAttribute(85, "class", TotalCellClass(column));
                        builder.AddAttribute(86, "data-label", column.Heading);
                        builder.AddContent(87, column.TotalCell);
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // With a known total, the count reads as rows drawn of the total. The button's label
            // counts what is still unread: with a total of 45 and readSkip 20, for example, it
            // offers 25 more.
            if (OffersMoreToRead)
            {
                builder.OpenElement(88, "div");
                builder.AddAttribute(89, "class", "row-list__more");
                builder.OpenElement(90, "span");
                builder.AddAttribute(91, "class", "row-list__page-count");
                string count = readTotal is long total
                    ? Text["RowList.PageCount", rows.Count, total]
                    : Text["RowList.RowsShown", rows.Count];
                builder.AddContent(92, count);
                builder.CloseElement();
                if (RendererInfo.IsInteractive)
                {
                    builder.OpenComponent<Button>(93);
                    builder.AddComponentParameter(94, "Kind", (ButtonKind?)ButtonKind.Neutral);
                    builder.AddComponentParameter(95, "Glyph", (Glyph?)Glyph.ShowAll);
                    builder.AddComponentParameter(96, "type", "button");
                    builder.AddComponentParameter(97, "Disabled", IsBusy);
                    builder.AddComponentParameter(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReadMoreAsync));
                    builder.AddAttribute(99, "ChildContent", (RenderFragment)(label =>
                    {
                        string words = readTotal is long all && all > readSkip
                            ? Text["RowList.ShowMore", all - readSkip]
                            : Text["RowList.ShowMoreRows"];
                        label.AddContent(100, words);
                    }));
                    builder.CloseComponent();
                }
                builder.CloseElement();
                if (readFailure.Count > 0)
                {
                    builder.OpenComponent<OperationFailure>(101);
                    builder.AddComponentParameter(102, "Errors", readFailure);
                    builder.CloseComponent();
                }
            }
            else if (rows.Count < shown.Count)
            {
                builder.OpenElement(103, "div");
                builder.AddAttribute(104, "class", "row-list__more");
                builder.OpenElement(105, "span");
                builder.AddAttribute(106, "class", "row-list__page-count");
                builder.AddContent(107, (string)Text["RowList.PageCount", rows.Count, shown.Count]);
                builder.CloseElement();
                if (RendererInfo.IsInteractive)
                {
                    builder.OpenComponent<Button>(108);
                    builder.AddComponentParameter(109, "Kind", (ButtonKind?)ButtonKind.Neutral);
                    builder.AddComponentParameter(110, "Glyph", (Glyph?)Glyph.ShowAll);
                    builder.AddComponentParameter(111, "type", "button");
                    builder.AddComponentParameter(112, "Disabled", IsBusy);
                    builder.AddComponentParameter(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowMore(rows.Count)));
                    builder.AddAttribute(114, "ChildContent", (RenderFragment)(label =>
                    {
                        label.AddContent(115, (string)Text["RowList.ShowMore", shown.Count - rows.Count]);
                    }));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
        }
        // Both regions are drawn in every state, so busy and sort announcements reach the person
        // even when the list is empty.
        builder.AddContent(116, BusyState.LiveRegion(IsBusy));
        builder.AddMarkupContent(117, "\n        ");
        builder.OpenElement(118, "span");
        builder.AddAttribute(119, "class", "row-list__unseen");
        builder.AddAttribute(120, "role", "status");
        builder.AddContent(121, sortSaid);
        builder.CloseElement();
        builder.AddMarkupContent(122, "\n    ");
    };

    /// <summary>
    /// A template row is one cell holding the whole template. Otherwise the lead is a row header
    /// that carries the row's link and any unfold button, and every other column is a cell labelled
    /// with its heading for the phone card layout.
    /// </summary>
    private RenderFragment Cells(TItem item, IReadOnlyList<RowListColumn<TItem>> drawn, string detailId, bool unfolded) => builder =>
    {
        if (RowTemplate != null)
        {
            builder.OpenElement(123, "td");
            builder.AddAttribute(124, "class", "row-list__cell row-list__cell--row");
            builder.AddContent(125, RowTemplate(item));
            builder.CloseElement();
            return;
        }
        foreach (var column in drawn)
        {
            if (column.IsLead)
            {
                builder.OpenElement(126, "th");
                builder.AddAttribute(127, "scope", "row");
                builder.AddAttribute(128, "class", LeadClass(column));
                builder.AddAttribute(129, "style", ShareStyle(column));
                // The link is kept out of the tab order and hidden from assistive technology, so
                // the whole row can be clicked without adding a second stop per row.
                if (!Worksheet && column is LeadColumn<TItem> lead && lead.Follows(item))
                {
                    builder.OpenElement(130, "a");
                    builder.AddAttribute(131, "class", "row-list__row-link");
                    builder.AddAttribute(132, "href", lead.Href(item));
                    builder.AddAttribute(133, "tabindex", "-1");
                    builder.AddAttribute(134, "aria-hidden", "true");
                    builder.CloseElement();
                }
                builder.OpenElement(135, "div");
                builder.AddAttribute(136, "class", "row-list__lead-cell");
                if (OffersDetail(item))
                {
                    builder.OpenElement(137, "button");
                    builder.AddAttribute(138, "type", "button");
                    builder.AddAttribute(139, "class", "row-list__unfold");
                    builder.AddAttribute(140, "aria-expanded", unfolded ? "true" : "false");
                    builder.AddAttribute(141, "aria-controls", detailId);
                    builder.AddAttribute(142, "aria-label", (string)(unfolded ? Text["RowList.HideDetails"] : Text["RowList.ShowDetails"]));
                    builder.AddAttribute(143, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(item)));
                    builder.OpenComponent<Icon>(144);
                    builder.AddComponentParameter(145, "Glyph", Glyph.Unfold);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.AddContent(146, column.Cell(item));
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(147, "td");
                builder.AddAttribute(148, "class", CellClass(column));
                builder.AddAttribute(149, "style", ShareStyle(column));
                builder.AddAttribute(150, "data-label", column.Heading);
                builder.AddContent(151, column.Cell(item));
                builder.CloseElement();
            }
        }
    };

    /// <summary>
    /// The board holds the own filter field and the sort choice. The field points to the prompt's
    /// id only while the prompt is shown.
    /// </summary>
    private RenderFragment BoardControls => builder =>
    {
        builder.OpenElement(152, "div");
        builder.AddAttribute(153, "class", BoardClass);
        if (DrawsOwnFilter)
        {
            builder.AddContent(154, ListFilterField.Of(ownFilter, AwaitsFilter ? FilterPromptId : null, FilterStart));
        }
        if (OffersSortChoice)
        {
            builder.AddContent(155, SortChoice);
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Each sortable column gives two options, ascending and descending, after the default option
    /// with an empty value. The select shows SortChoiceKey, which is empty while no sort is in
    /// force.
    /// </summary>
    private RenderFragment SortChoice => builder =>
    {
        builder.OpenElement(156, "div");
        builder.AddAttribute(157, "class", "field list-filter__sort");
        builder.OpenElement(158, "div");
        builder.AddAttribute(159, "class", "field__head");
        builder.OpenElement(160, "label");
        builder.AddAttribute(161, "class", "field__label");
        builder.AddAttribute(162, "for", SortChoiceId);
        builder.OpenComponent<Icon>(163);
        builder.AddComponentParameter(164, "Glyph", Glyph.Sortable);
        builder.CloseComponent();
        builder.AddContent(165, " ");
        builder.AddContent(166, (string)Text["RowList.SortBy"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(167, "\n        ");
        builder.OpenElement(168, "select");
        builder.AddAttribute(169, "id", SortChoiceId);
        builder.AddAttribute(170, "class", "field-control list-filter__sort-choice");
        builder.AddAttribute(171, "value", SortChoiceKey);
        builder.AddAttribute(172, "data-misadex-not-a-start", "");
        builder.AddAttribute(173, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChooseSort));
        builder.OpenElement(174, "option");
        builder.AddAttribute(175, "value");
        builder.AddContent(176, (string)Text["RowList.DefaultOrder"]);
        builder.CloseElement();
        foreach (var column in SortableColumns)
        {
            builder.OpenElement(177, "option");
            builder.AddAttribute(178, "value", SortKeyOf(column, false));
            builder.AddContent(179, (string)Text["RowList.Ascending", column.Heading]);
            builder.CloseElement();
            builder.AddMarkupContent(180, "\n                ");
            builder.OpenElement(181, "option");
            builder.AddAttribute(182, "value", SortKeyOf(column, true));
            builder.AddContent(183, (string)Text["RowList.Descending", column.Heading]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    };
}
