/*
 * Reads an asynchronous stream of log entries in the background into a bounded queue and renders
 * the kept entries as a Blazor panel with day headings, level codes and collapsible exception
 * traces. OnParametersSet checks the parameters, copies the hidden levels and order only when the
 * parent passes new values, trims to Capacity and restarts reading if Entries is replaced after
 * the first render. The first interactive render imports a script module, applies the order
 * remembered in the browser, starts reading and hands the panel to the script, which calls
 * ScrolledAway and ReachedEnd to switch following off and on. Filtering by level and words happens
 * at render time through IsShown, so kept entries are never lost to a filter. The controls are one
 * fragment that every state change re-hands to a cascading filter place; without one, the
 * component renders them itself above the log.
 */
using System.Collections.Concurrent;
using System.Globalization;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Logging;

/// <summary>
/// Shows a stream of log entries as they arrive, in a fixed-height panel that scrolls on its own.
/// The log keeps only the newest <see cref="Capacity"/> entries and says how many it dropped; it can be
/// filtered by text and by level without losing entries, follows the newest entry until the reader scrolls
/// away, lists the newest first on request (remembered in the browser) and can be cleared.
/// </summary>
public sealed class LiveLog : ComponentBase, IAsyncDisposable
{
    /// <summary>Entries kept, plenty for a fixed-height panel that scrolls.</summary>
    public const int DefaultCapacity = 1000;

    /// <summary>
    /// Module imported once, on the first interactive render; the three functions this component
    /// calls on it are liveLogNewestFirstRemembered, rememberLiveLogNewestFirst and watchLiveLog.
    /// </summary>
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    /// <summary>
    /// Raw markup added after each switch input as its visual track; it carries aria-hidden, so a
    /// screen reader hears only the input and its label.
    /// </summary>
    private const string ToggleTrack = "<span class=\"field-toggle__track\" aria-hidden=\"true\"><span class=\"field-toggle__thumb\"></span></span>";

    private static long lastId;
    /// <summary>
    /// Arrival order, oldest at the head; Add and OnParametersSet both dequeue from the head, so
    /// after either runs the count is at most Capacity.
    /// </summary>
    private readonly Queue<NumberedEntry> kept = new();
    /// <summary>
    /// Assigned in the first OnParametersSet, which runs before any render reads it; ShowLevel then
    /// changes it in place.
    /// </summary>
    private HashSet<LogLevel> hidden = null!;
    /// <summary>
    /// The Hidden instance last copied into hidden, so a parent re-render passing the same
    /// collection leaves the reader's switches alone, while a different instance resets them.
    /// </summary>
    private IReadOnlyCollection<LogLevel>? hiddenAsGiven;
    private bool hiddenGiven;

    /// <summary>Whether each arriving entry scrolls the panel to its end.</summary>
    private bool following = true;

    /// <summary>
    /// newestFirst is the live order, changed by the reader or by the remembered choice;
    /// newestFirstAsGiven is the last parameter value applied, null before the first, so the parent
    /// overrides the live order only when it passes a changed value.
    /// </summary>
    private bool newestFirst;
    private bool? newestFirstAsGiven;
    /// <summary>
    /// The raw text stays for the input's value and the none-match message; the words split from it
    /// by RowFilter.WordsOf are what IsShown matches against.
    /// </summary>
    private string filterTyped = string.Empty;
    private string[] filterWords = [];
    /// <summary>
    /// Picks the empty panel's words, cleared or simply empty; StartReading resets it.
    /// </summary>
    private bool cleared;

    /// <summary>Entries that arrived while <see cref="following"/> was off — the <i>go to newest</i> count.</summary>
    private int arrivedWhilePaused;

    /// <summary>How many entries have been forgotten to keep the log within <see cref="Capacity"/>.</summary>
    private long dropped;

    /// <summary>The <see cref="NumberedEntry.Number"/> of the newest entry that arrived.</summary>
    private long lastNumber;

    /// <summary>Whether everything that has arrived so far is showing; until then the log is <i>busy</i>.</summary>
    private bool caughtUp;

    /// <summary>Whether the stream stopped by finishing rather than being cancelled or failing.</summary>
    private bool ended;

    /// <summary>Whether reading the stream failed.</summary>
    private bool stopped;
    /// <summary>
    /// The stream now being read, compared by reference in OnParametersSet to notice that the
    /// parent passed a new one.
    /// </summary>
    private IAsyncEnumerable<LogEntry>? reading;
    /// <summary>
    /// Cancels the running ReadAsync; it is replaced on each StartReading and cancelled and
    /// disposed on disposal.
    /// </summary>
    private CancellationTokenSource? stopReading;
    /// <summary>
    /// Set only after the first interactive render, so a prerender or static render never starts
    /// reading the stream.
    /// </summary>
    private bool rendered;
    /// <summary>
    /// Checked after the awaited script calls in OnAfterRenderAsync, since disposal may run while
    /// they are pending.
    /// </summary>
    private bool disposed;
    /// <summary>
    /// The panel element, captured during rendering and passed to watchLiveLog together with self.
    /// </summary>
    private ElementReference box;
    private IJSObjectReference? script;
    /// <summary>
    /// The reference through which the script calls the [JSInvokable] methods; disposed last in
    /// DisposeAsync.
    /// </summary>
    private DotNetObjectReference<LiveLog>? self;

    /// <summary>The entries to show; reading them begins the stream.</summary>
    [Parameter, EditorRequired]
    public IAsyncEnumerable<LogEntry> Entries { get; set; } = default!;

    /// <summary>What the log is; it names the log for a screen reader.</summary>
    [Parameter, EditorRequired]
    public string Label { get; set; } = string.Empty;

    /// <summary>How many entries the log keeps; older ones are dropped, and the status says so (default <see cref="DefaultCapacity"/>).</summary>
    [Parameter]
    public int Capacity { get; set; } = DefaultCapacity;

    /// <summary>Levels filtered out where the log begins; <see cref="LogLevels.HiddenAtFirst"/> when not given.</summary>
    [Parameter]
    public IReadOnlyCollection<LogLevel>? Hidden { get; set; }

    /// <summary>Whether the newest entries are listed first.</summary>
    [Parameter]
    public bool NewestFirst { get; set; }

    /// <summary>
    /// When present, the controls are handed to it with Place and taken back with Withdraw on
    /// disposal; when absent, BuildRenderTree renders them itself.
    /// </summary>
    [CascadingParameter] private IListFilterPlace? FilterPlace { get; set; }
    [Inject] private IJSRuntime JavaScript { get; set; } = default!;
    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = default!;
    [Inject] private ILogger<LiveLog> Logger { get; set; } = default!;

    /// <summary>
    /// Every element id below is this one plus a suffix, so the for, aria-controls, aria-labelledby
    /// and aria-describedby links of one instance pair up with each other.
    /// </summary>
    private string Id { get; } = ElementIds.Next("livelog");
    private string BoxId => Id + "-box";
    private string LevelsLabelId => Id + "-levels";
    private string FollowId => Id + "-follow";
    private string NewestFirstId => Id + "-newest-first";
    private string FilterId => Id + "-filter";
    private string StatusId => Id + "-status";
    /// <summary>
    /// Times on entries use the current culture, while DayOf formats day headings with the current
    /// UI culture.
    /// </summary>
    private static CultureInfo Culture => CultureInfo.CurrentCulture;

    /// <summary>
    /// "D" is the long date pattern, used once for each day heading.
    /// </summary>
    private static string DayOf(DateTimeOffset time) => time.ToString("D", CultureInfo.CurrentUICulture);

    /// <summary>Until what has arrived is showing — a wait worth a screen reader's announcement and a busy state.</summary>
    private bool Busy => !caughtUp;

    /// <summary>
    /// The modifier class lets styles tell the two orders apart.
    /// </summary>
    private string FrameClass => newestFirst
        ? "live-log__frame live-log__frame--newest-first"
        : "live-log__frame";

    /// <summary>The entries the panel lists, oldest or newest first.</summary>
    private IReadOnlyList<NumberedEntry> Shown
    {
        get
        {
            // Deferred filter over kept; the queue itself is never altered here, so loosening a
            // level or filter brings hidden entries back.
            IEnumerable<NumberedEntry> shown = kept.Where(line => IsShown(line.Entry));

            if (!newestFirst)
            {
                // Materialised because BuildRenderTree checks Count before iterating.
                List<NumberedEntry> oldestFirst = [];
                oldestFirst.AddRange(shown);
                return oldestFirst;
            }

            // Reversed so the newest entry comes first in the list.
            List<NumberedEntry> newest = [];
            newest.AddRange(shown.Reverse());
            return newest;
        }
    }

    /// <summary>The <i>go to newest</i> control's words, saying what it returns to.</summary>
    private string NewestWords => arrivedWhilePaused > 0
        ? Text["LiveLog.NewestWithCount", arrivedWhilePaused]
        : Text["LiveLog.Newest"];

    /// <summary>What an empty panel says while the filter hides every line.</summary>
    private string NoneShownWords => filterWords.Length > 0
        ? Text["LiveLog.NoneMatch", filterTyped.Trim(), kept.Count]
        : Text["LiveLog.NoneShown", kept.Count];

    /// <summary>What the status below the panel says: what is shown out of what is kept, what was dropped, and whether the stream ended or stopped.</summary>
    private string StatusWords
    {
        get
        {
            // Uses the same IsShown predicate as Shown, so the status and the panel agree.
            int shown = kept.Count(line => IsShown(line.Entry));
            // With 1000 kept and 40 passing the filter, the first part uses LiveLog.Shown with 40
            // and 1000; when all 1000 pass, LiveLog.All. The second part names Capacity, plus the
            // dropped count once anything was dropped.
            List<string> report =
            [
                shown == kept.Count ? Text["LiveLog.All", kept.Count] : Text["LiveLog.Shown", shown, kept.Count],
                dropped == 0
                    ? Text["LiveLog.Kept", Capacity]
                    : Text["LiveLog.Dropped", Capacity, dropped]
            ];

            // One read sets at most one of these, since ended is set only when the loop finishes
            // without throwing; stopped is checked first.
            if (stopped)
            {
                report.Add(Text["LiveLog.Stopped"]);
            }
            else if (ended)
            {
                report.Add(Text["LiveLog.Ended"]);
            }

            return string.Join(' ', report);
        }
    }

    /// <summary>
    /// Level first, then RowFilter.Matches over the message and source; Source is passed as it
    /// stands, even when null.
    /// </summary>
    private bool IsShown(LogEntry entry) =>
        !hidden.Contains(entry.Level) && RowFilter.Matches(filterWords, [entry.Message, entry.Source]);

    /// <summary>
    /// The localized level word is read aloud, while the short code, rendered aria-hidden, is for
    /// the eye only.
    /// </summary>
    private string WordOf(LogLevel level) => Text[LogLevels.ResourceNameOf(level)];

    private string CodeOf(LogLevel level) => Text[LogLevels.CodeResourceNameOf(level)];

    private static string EntryClass(LogEntry entry) => "live-log__entry live-log__entry--" + LogLevels.KeyOf(entry.Level);

    /// <summary>
    /// Keyed by the number of the first shown entry of that day; numbers are never reused, so two
    /// headings never share a key.
    /// </summary>
    private static string DayKeyOf(NumberedEntry line) => $"day-{line.Number}";

    /// <summary>Splits an exception's text into its first line and the rest, the rest being <see langword="null"/> when blank.</summary>
    internal static (string Headline, string? Trace) SplitException(string exception)
    {
        // For "Boom\r\n   at A.B()" the headline is "Boom", with the trailing \r trimmed, and the
        // trace is "   at A.B()"; for "Boom\n  " the trace is blank and comes back null; text
        // without \n is all headline.
        int lineEnd = exception.IndexOf('\n', StringComparison.Ordinal);
        if (lineEnd < 0)
        {
            return (exception, null);
        }

        string trace = exception.Substring(lineEnd + 1);
        string headline = exception.Substring(0, lineEnd).TrimEnd('\r');
        return string.IsNullOrWhiteSpace(trace) ? (headline, null) : (headline, trace);
    }

    protected override void OnParametersSet()
    {
        // Every parameter set re-checks all three rules, so a parent that later passes a null
        // stream, a blank label or a capacity below one fails at once.
        ArgumentNullException.ThrowIfNull(Entries, nameof(Entries));

        if (string.IsNullOrWhiteSpace(Label))
        {
            throw new InvalidOperationException("A live log says what it is: give it a Label. It names the log for a screen reader, which hears the entries as they arrive.");
        }

        if (Capacity < 1)
        {
            throw new InvalidOperationException($"A live log keeps at least one entry; it was given a Capacity of {Capacity}.");
        }

        // Copied into a set of its own so ShowLevel never changes the caller's collection; when
        // Hidden stays null, hiddenAsGiven is null too and later passes keep the reader's choices.
        if (!hiddenGiven || !ReferenceEquals(Hidden, hiddenAsGiven))
        {
            HashSet<LogLevel> levels = [];
            foreach (LogLevel level in Hidden ?? LogLevels.HiddenAtFirst)
            {
                levels.Add(level);
            }

            hidden = levels;
            hiddenAsGiven = Hidden;
            hiddenGiven = true;
        }

        // True on the first pass, since the remembered field starts null, and afterwards only when
        // the parent's value changes.
        if (newestFirstAsGiven != NewestFirst)
        {
            newestFirst = NewestFirst;
            newestFirstAsGiven = NewestFirst;
        }

        // Lowering Capacity trims at once and counts what went: 1000 kept with a new Capacity of
        // 600 dequeues 400 and adds 400 to dropped.
        while (kept.Count > Capacity)
        {
            kept.Dequeue();
            dropped++;
        }

        // Before the first interactive render OnAfterRenderAsync starts reading; afterwards a
        // stream that is a different instance restarts from empty.
        if (rendered && !ReferenceEquals(Entries, reading))
        {
            StartReading();
        }

        // Re-handed on each parameter set so the placed controls show current state.
        PlaceControls();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // A later render, or a non-interactive one, returns here and leaves the log busy and
        // unread.
        if (!firstRender || !RendererInfo.IsInteractive)
        {
            return;
        }

        script = await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);

        // Null when the browser has no remembered order.
        bool? remembered = await script.InvokeAsync<bool?>("liveLogNewestFirstRemembered");
        // Disposal may have happened during the awaits; the module is released and reading never
        // starts.
        if (disposed)
        {
            await DisposeScriptAsync();
            return;
        }

        // The order the reader chose last time wins over the parameter.
        if (remembered is { } first && first != newestFirst)
        {
            newestFirst = first;
            PlaceControls();
            StateHasChanged();
        }

        // Set before reading starts so that later parameter sets can recognise a replaced stream.
        rendered = true;
        StartReading();
        self = DotNetObjectReference.Create(this);
        // The script gets the panel and the reference through which it calls ScrolledAway and
        // ReachedEnd.
        await script.InvokeVoidAsync("watchLiveLog", box, self);
    }

    /// <summary>Called when the reader scrolls away from the end of the log; the log stops following.</summary>
    [JSInvokable]
    public void ScrolledAway()
    {
        // Repeated scroll reports while already paused are ignored, so the count of new entries is
        // not reset mid-pause.
        if (!following)
        {
            return;
        }

        following = false;
        arrivedWhilePaused = 0;
        // Controls are re-placed because the follow switch must turn off; ReachedEnd passes false
        // because Follow has already placed them.
        Refresh(controls: true);
    }

    /// <summary>Called when a scroll reaches the end again; the log resumes following.</summary>
    [JSInvokable]
    public void ReachedEnd()
    {
        if (following)
        {
            return;
        }

        // Follow resets the count and re-places the controls.
        Follow(true);
        Refresh(controls: false);
    }

    /// <summary>
    /// Shared by the follow switch, the go-to-newest button and ReachedEnd; on the next render the
    /// data-following attribute and the button reflect the new state.
    /// </summary>
    private void Follow(bool follow)
    {
        following = follow;
        arrivedWhilePaused = 0;
        PlaceControls();
    }

    /// <summary>Resumes following, which brings the newest entry into view.</summary>
    private void GoToNewest()
    {
        Follow(true);
    }

    /// <summary>Lists the newest entries first or last, and remembers the choice in the browser.</summary>
    private async Task ShowNewestFirstAsync(bool first)
    {
        // The order changes locally before the browser is asked to remember it, so a lost
        // connection still leaves the view switched.
        newestFirst = first;
        PlaceControls();

        if (script is not null)
        {
            try
            {
                // A disconnected circuit has no browser to remember the choice, so the failure is
                // ignored.
                await script.InvokeVoidAsync("rememberLiveLogNewestFirst", first);
            }
            catch (JSDisconnectedException)
            {
            }
        }
    }

    /// <summary>
    /// Only hidden changes; Shown and StatusWords read it on the next render, and
    /// arrivedWhilePaused is not recounted.
    /// </summary>
    private void ShowLevel(LogLevel level, bool show)
    {
        if (show)
        {
            hidden.Remove(level);
        }
        else
        {
            hidden.Add(level);
        }

        PlaceControls();
    }

    private void TypeFilter(ChangeEventArgs typed)
    {
        // A value that is missing or not a string counts as an empty filter.
        filterTyped = typed.Value as string ?? string.Empty;
        filterWords = RowFilter.WordsOf(filterTyped);
        PlaceControls();
    }

    private void FilterKey(KeyboardEventArgs key)
    {
        // Escape clears the filter only when there is text; otherwise the key is left alone.
        if (key.Key == "Escape" && filterTyped.Length > 0)
        {
            filterTyped = string.Empty;
            filterWords = [];
            PlaceControls();
        }
    }

    /// <summary>
    /// Clears the view but keeps reading; lastNumber carries on, so later entries still get fresh
    /// numbers, and caughtUp is left as it was.
    /// </summary>
    private void Clear()
    {
        kept.Clear();
        dropped = 0;
        arrivedWhilePaused = 0;
        cleared = true;
        following = true;
        PlaceControls();
    }

    /// <summary>
    /// Does nothing without a filter place, because BuildRenderTree then renders ControlsField
    /// itself.
    /// </summary>
    private void PlaceControls() => FilterPlace?.Place(this, ControlsField);

    private void Refresh(bool controls)
    {
        if (controls)
        {
            PlaceControls();
        }

        StateHasChanged();
    }

    private void StartReading()
    {
        // The previous read is cancelled first; its ReadAsync then returns without adding entries
        // or setting ended, stopped or caughtUp.
        stopReading?.Cancel();
        stopReading?.Dispose();
        kept.Clear();
        dropped = 0;
        arrivedWhilePaused = 0;
        cleared = false;
        caughtUp = false;
        ended = false;
        stopped = false;

        reading = Entries;
        stopReading = new CancellationTokenSource();
        // Not awaited; ReadAsync handles its own failures and cancellation.
        _ = ReadAsync(Entries, stopReading.Token);
    }

    /// <summary>Reads the stream in the background until it ends, is cancelled or fails.</summary>
    private async Task ReadAsync(IAsyncEnumerable<LogEntry> entries, CancellationToken token)
    {
        try
        {
            // The token goes to the enumerator, and await using disposes it on every way out.
            await using IAsyncEnumerator<LogEntry> reader = entries.GetAsyncEnumerator(token);
            for (;;)
            {
                // With 50 entries already buffered, MoveNextAsync completes at once 50 times and
                // each is added without rendering; the 51st call pends, so one render shows all
                // 50. caughtUp stays true until StartReading.
                ValueTask<bool> next = reader.MoveNextAsync();
                if (!next.IsCompleted)
                {
                    // Caught up: what has arrived is showing while the next entry is awaited.
                    caughtUp = true;
                    StateHasChanged();
                }

                if (!await next)
                {
                    break;
                }

                // A cancellation that lands between arrival and here drops the entry rather than
                // adding it to a log being replaced.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                Add(reader.Current);
            }

            ended = true;
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            // Cancellation of this read is quiet; an OperationCanceledException without it falls
            // to the failure branch instead.
            return;
        }
        catch (Exception failure)
        {
            Logger.LogError(failure, "The live log {Label} stopped: its entries could not be read further.", Label);
            stopped = true;
        }

        // After the stream ends or fails, the final state is rendered unless this read was
        // superseded or disposed.
        if (token.IsCancellationRequested)
        {
            return;
        }

        caughtUp = true;
        StateHasChanged();
    }

    private void Add(LogEntry entry)
    {
        // With Capacity 3, entries 1 to 4 leave 2, 3 and 4 kept and dropped at 1; numbers come
        // from lastNumber and are never reset, so they serve as render keys.
        kept.Enqueue(new NumberedEntry(++lastNumber, entry));
        if (kept.Count > Capacity)
        {
            kept.Dequeue();
            dropped++;
        }

        // Only entries the reader could see count toward the go-to-newest number.
        if (!following && IsShown(entry))
        {
            arrivedWhilePaused++;
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Set first so a pending OnAfterRenderAsync sees it; the controls are then withdrawn, the
        // read cancelled, the module released and self disposed.
        disposed = true;
        FilterPlace?.Withdraw(this);
        stopReading?.Cancel();
        stopReading?.Dispose();
        stopReading = null;
        await DisposeScriptAsync();
        self?.Dispose();
    }

    private async ValueTask DisposeScriptAsync()
    {
        // The field is cleared before the await, so a second call finds nothing to dispose.
        IJSObjectReference? owned = script;
        script = null;
        if (owned is null)
        {
            return;
        }

        try
        {
            await owned.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no filter place, the controls sit above the log inside this component.
        if (FilterPlace is null)
        {
            builder.AddContent(0, ControlsField);
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "live-log");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", FrameClass);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "live-log__box");
        builder.AddAttribute(7, "id", BoxId);
        builder.AddAttribute(8, "role", "log");
        builder.AddAttribute(9, "aria-live", "polite");
        builder.AddAttribute(10, "aria-label", Label);
        builder.AddAttribute(11, "tabindex", "0");
        // A null value makes Blazor omit the attribute, so aria-busy appears only while busy.
        builder.AddAttribute(12, "aria-busy", Busy ? "true" : null);
        // An empty string renders a bare attribute, present only while following or listing the
        // newest first.
        builder.AddAttribute(13, "data-following", following ? string.Empty : null);
        builder.AddAttribute(14, "data-newest-first", newestFirst ? string.Empty : null);
        // Captured here for the watchLiveLog call after the first render.
        builder.AddElementReferenceCapture(15, reference => box = reference);

        // Three empty cases: nothing yet while busy shows the busy block, nothing kept once caught
        // up shows the cleared or empty words, and entries that all fail the filter show the
        // none-shown words.
        if (kept.Count == 0 && Busy)
        {
            builder.AddContent(16, BusyState.Block(true, false));
        }
        else if (kept.Count == 0)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "empty-state live-log__empty");
            builder.OpenElement(19, "p");
            builder.AddContent(20, cleared ? Text["LiveLog.Cleared"].Value : Text["LiveLog.Empty"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            IReadOnlyList<NumberedEntry> shown = Shown;
            if (shown.Count == 0)
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "empty-state live-log__none-shown");
                builder.OpenElement(23, "p");
                builder.AddContent(24, NoneShownWords);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "live-log__entries");

                // A heading is inserted whenever consecutive shown entries fall on different days,
                // in either order; the day is taken from the offset's own clock time, so 23:59 and
                // 00:01 produce two headings.
                DateOnly? lastDay = null;
                foreach (NumberedEntry line in shown)
                {
                    LogEntry entry = line.Entry;
                    DateOnly day = DateOnly.FromDateTime(entry.Time.DateTime);
                    if (day != lastDay)
                    {
                        lastDay = day;
                        builder.OpenElement(27, "div");
                        builder.AddAttribute(28, "class", "live-log__day");
                        builder.SetKey(DayKeyOf(line));
                        builder.AddContent(29, DayOf(entry.Time));
                        builder.CloseElement();
                    }

                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", EntryClass(entry));
                    // Keying by arrival number lets the diff keep rows in place when old entries
                    // are dequeued or the order flips.
                    builder.SetKey(line.Number);

                    builder.OpenElement(32, "time");
                    builder.AddAttribute(33, "class", "live-log__time");
                    // The round-trip "o" form is for the datetime attribute, and the long time "T"
                    // is what the reader sees.
                    builder.AddAttribute(34, "datetime", entry.Time.ToString("o", Culture));
                    builder.AddContent(35, entry.Time.ToString("T", Culture));
                    builder.CloseElement();
                    builder.AddMarkupContent(36, " ");

                    builder.OpenElement(37, "span");
                    builder.AddAttribute(38, "class", "live-log__level");
                    builder.OpenElement(39, "span");
                    builder.AddAttribute(40, "class", "live-log__code");
                    builder.AddAttribute(41, "aria-hidden", "true");
                    builder.AddContent(42, CodeOf(entry.Level));
                    builder.CloseElement();
                    builder.AddContent(43, " ");
                    builder.OpenElement(44, "span");
                    builder.AddAttribute(45, "class", "live-log__word");
                    builder.AddContent(46, WordOf(entry.Level));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(47, " ");

                    builder.OpenElement(48, "div");
                    builder.AddAttribute(49, "class", "live-log__text");
                    if (entry.Source is not null)
                    {
                        builder.OpenElement(50, "span");
                        builder.AddAttribute(51, "class", "live-log__source");
                        builder.AddContent(52, entry.Source);
                        builder.CloseElement();
                        builder.AddContent(53, " ");
                    }

                    builder.OpenElement(54, "span");
                    builder.AddAttribute(55, "class", "live-log__message");
                    builder.AddContent(56, entry.Message);
                    builder.CloseElement();

                    // A single-line exception shows in a pre element, while one with a trace puts
                    // the headline in a summary and the trace in a collapsed details element.
                    if (entry.Exception is not null)
                    {
                        (string headline, string? trace) = SplitException(entry.Exception);
                        if (trace is null)
                        {
                            builder.OpenElement(57, "pre");
                            builder.AddAttribute(58, "class", "live-log__exception");
                            builder.AddContent(59, headline);
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(60, "details");
                            builder.AddAttribute(61, "class", "live-log__exception");
                            builder.OpenElement(62, "summary");
                            builder.AddAttribute(63, "class", "live-log__exception-headline");
                            builder.AddContent(64, headline);
                            builder.CloseElement();
                            builder.AddMarkupContent(65, " ");
                            builder.OpenElement(66, "pre");
                            builder.AddAttribute(67, "class", "live-log__exception-trace");
                            builder.AddContent(68, trace);
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                    }

                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
        }

        builder.CloseElement();

        // The go-to-newest button appears only while paused with something kept, and its glyph
        // points toward where the newest entries are.
        if (!following && kept.Count > 0)
        {
            builder.OpenElement(69, "span");
            builder.AddAttribute(70, "class", "live-log__newest");
            builder.OpenComponent<Button>(71);
            builder.AddComponentParameter(72, "Kind", ButtonKind.Neutral);
            builder.AddComponentParameter(73, "Glyph", newestFirst ? Glyph.NewestAbove : Glyph.Newest);
            builder.AddComponentParameter(74, "type", "button");
            builder.AddComponentParameter(75, "aria-controls", BoxId);
            builder.AddComponentParameter(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToNewest));
            // The words include the count of shown entries that arrived while paused.
            builder.AddComponentParameter(77, "ChildContent", (RenderFragment)(content => content.AddContent(78, NewestWords)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();

        // The filter input names this paragraph in aria-describedby, so a screen reader hears the
        // counts with the filter.
        builder.OpenElement(80, "p");
        builder.AddAttribute(81, "class", "live-log__status");
        builder.AddAttribute(82, "id", StatusId);
        builder.AddContent(83, StatusWords);
        builder.CloseElement();

        builder.AddContent(85, BusyState.LiveRegion(Busy));
        builder.CloseElement();
    }

    /// <summary>The filter box, the level switches and the view controls, placed where the host lists filters or above the log.</summary>
    private RenderFragment ControlsField => builder =>
    {
        // The fragment is built again on each access and reads the fields when it renders, so a
        // re-placed copy shows the current filter, switches and order.
        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "live-log-controls");

        builder.OpenElement(88, "div");
        builder.AddAttribute(89, "class", "field live-log-controls__filter");
        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "class", "field__head");
        builder.OpenElement(92, "label");
        builder.AddAttribute(93, "class", "field__label");
        builder.AddAttribute(94, "for", FilterId);
        builder.OpenComponent<Icon>(95);
        builder.AddComponentParameter(96, "Glyph", Glyph.Filter);
        builder.CloseComponent();
        builder.AddContent(97, " ");
        builder.AddContent(98, Text["LiveLog.Filter"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(99, " ");
        builder.OpenElement(100, "input");
        builder.AddAttribute(101, "type", "text");
        builder.AddAttribute(102, "id", FilterId);
        builder.AddAttribute(103, "class", "field-control");
        builder.AddAttribute(104, "value", filterTyped);
        builder.AddAttribute(105, "autocomplete", "off");
        builder.AddAttribute(106, "spellcheck", "false");
        builder.AddAttribute(107, "aria-controls", BoxId);
        builder.AddAttribute(108, "aria-describedby", StatusId);
        builder.AddAttribute(109, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, TypeFilter));
        // Tells Blazor that oninput updates value, so the rendered value follows filterTyped,
        // including after Escape clears it.
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(110, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, FilterKey));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(112, "div");
        builder.AddAttribute(113, "class", "live-log-controls__levels");
        builder.AddAttribute(114, "role", "group");
        builder.AddAttribute(115, "aria-labelledby", LevelsLabelId);
        builder.OpenElement(116, "span");
        builder.AddAttribute(117, "class", "live-log-controls__label");
        builder.AddAttribute(118, "id", LevelsLabelId);
        builder.AddContent(119, Text["LiveLog.Levels"].Value);
        builder.CloseElement();

        // One switch per level in LogLevels.All, checked while that level is not hidden.
        foreach (LogLevel level in LogLevels.All)
        {
            string switchId = Id + "-level-" + LogLevels.KeyOf(level);
            builder.OpenElement(120, "span");
            builder.AddAttribute(121, "class", "field-toggle live-log-controls__switch");
            builder.OpenElement(122, "input");
            builder.AddAttribute(123, "type", "checkbox");
            builder.AddAttribute(124, "role", "switch");
            builder.AddAttribute(125, "class", "field-toggle__input");
            builder.AddAttribute(126, "id", switchId);
            builder.AddAttribute(127, "aria-controls", BoxId);
            builder.AddAttribute(128, "checked", !hidden.Contains(level));
            // A checkbox change carries a bool, and anything other than true counts as hiding the
            // level.
            builder.AddAttribute(129, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, shownOrNot => ShowLevel(level, shownOrNot.Value is true)));
            builder.CloseElement();
            builder.AddMarkupContent(131, ToggleTrack);
            builder.OpenElement(132, "label");
            builder.AddAttribute(133, "class", "live-log-controls__word live-log-controls__word--" + LogLevels.KeyOf(level));
            builder.AddAttribute(134, "for", switchId);
            builder.OpenComponent<Icon>(135);
            builder.AddComponentParameter(136, "Glyph", LogLevels.GlyphOf(level));
            builder.CloseComponent();
            builder.AddContent(137, " ");
            builder.AddContent(138, WordOf(level));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(140, "div");
        builder.AddAttribute(141, "class", "live-log-controls__view");

        builder.OpenElement(142, "span");
        builder.AddAttribute(143, "class", "field-toggle live-log-controls__switch live-log-controls__follow");
        builder.OpenElement(144, "input");
        builder.AddAttribute(145, "type", "checkbox");
        builder.AddAttribute(146, "role", "switch");
        builder.AddAttribute(147, "class", "field-toggle__input");
        builder.AddAttribute(148, "id", FollowId);
        builder.AddAttribute(149, "aria-controls", BoxId);
        builder.AddAttribute(150, "checked", following);
        // Turning this switch off pauses following just as scrolling away does; turning it on
        // resumes it.
        builder.AddAttribute(151, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, followOrNot => Follow(followOrNot.Value is true)));
        builder.CloseElement();
        builder.AddMarkupContent(153, ToggleTrack);
        builder.OpenElement(154, "label");
        builder.AddAttribute(155, "class", "live-log-controls__word");
        builder.AddAttribute(156, "for", FollowId);
        builder.AddContent(157, Text["LiveLog.Follow"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(159, "span");
        builder.AddAttribute(160, "class", "field-toggle live-log-controls__switch live-log-controls__order");
        builder.OpenElement(161, "input");
        builder.AddAttribute(162, "type", "checkbox");
        builder.AddAttribute(163, "role", "switch");
        builder.AddAttribute(164, "class", "field-toggle__input");
        builder.AddAttribute(165, "id", NewestFirstId);
        builder.AddAttribute(166, "aria-controls", BoxId);
        builder.AddAttribute(167, "checked", newestFirst);
        // The async handler changes the order and then asks the browser to remember it.
        builder.AddAttribute(168, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, firstOrNot => ShowNewestFirstAsync(firstOrNot.Value is true)));
        builder.CloseElement();
        builder.AddMarkupContent(170, ToggleTrack);
        builder.OpenElement(171, "label");
        builder.AddAttribute(172, "class", "live-log-controls__word");
        builder.AddAttribute(173, "for", NewestFirstId);
        builder.AddContent(174, Text["LiveLog.NewestFirst"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(176, "span");
        builder.AddAttribute(177, "class", "live-log-controls__clear");
        builder.OpenComponent<Button>(178);
        builder.AddComponentParameter(179, "Kind", ButtonKind.Neutral);
        builder.AddComponentParameter(180, "Glyph", Glyph.ClearView);
        builder.AddComponentParameter(181, "type", "button");
        builder.AddComponentParameter(182, "aria-controls", BoxId);
        // Clear empties the view, and reading goes on.
        builder.AddComponentParameter(183, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
        builder.AddComponentParameter(184, "ChildContent", (RenderFragment)(content => content.AddContent(185, Text["LiveLog.Clear"].Value)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Pairs an entry with its arrival number, which keys its row and its day heading.
    /// </summary>
    private sealed record NumberedEntry(long Number, LogEntry Entry);
}
