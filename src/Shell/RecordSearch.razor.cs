using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Shortcuts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Shell;

/// <summary>
/// A search over the application's records, opened by keys heard from anywhere on the page.
/// </summary>
public sealed class RecordSearch : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The search sheet, named in the page's script too.
    /// </summary>
    private const string SheetId = "record-search";

    /// <summary>
    /// The box, so opening the sheet gives it the keyboard.
    /// </summary>
    internal const string BoxId = "record-search-box";

    /// <summary>
    /// The button that opens it.
    /// </summary>
    private const string OpenerId = "record-search-open";

    /// <summary>
    /// The list under the box, named where the box says which option it is on.
    /// </summary>
    private const string ListId = "record-search-results";

    /// <summary>
    /// What the search said, under the box, named where the box says what is happening to it.
    /// </summary>
    private const string NoteId = "record-search-note";

    /// <summary>
    /// The page's script.
    /// </summary>
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    /// <summary>
    /// Asks the application for what the text finds: the matches come back where they are known, possibly over
    /// the network, possibly long after the last key to ask.
    /// </summary>
    [Parameter, EditorRequired]
    public RecordSearcher Search { get; set; } = null!;

    /// <summary>
    /// The keys that open the search, each written the way the pages and the keyboard help say them. It makes
    /// itself known to the keyboard help with them.
    /// </summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<KeyCombination> Keys { get; set; } = [];

    /// <summary>
    /// The words led with when the text is not them: <c>RecordSearch.Label</c> in the application's localizer
    /// when none are given.
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>
    /// How long the text must be before anything is looked for. Never below 1.
    /// </summary>
    [Parameter]
    public int MinimumLength { get; set; } = 2;

    /// <summary>
    /// How long to wait after the last key before asking the application for what the text finds. Zero asks on
    /// every key.
    /// </summary>
    [Parameter]
    public TimeSpan Debounce { get; set; } = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// What may be done to the chosen result, each by its own keys.
    /// </summary>
    [Parameter]
    public IReadOnlyList<RecordSearchAction> Actions { get; set; } = [];

    /// <summary>
    /// The kinds of result shown in the first of two columns; the rest go in the second. None shows one list.
    /// </summary>
    [Parameter]
    public IReadOnlyCollection<RecordKind> FirstColumn { get; set; } = [];

    [Inject] private NavigationManager Addresses { get; set; } = null!;
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private IJSRuntime JavaScript { get; set; } = null!;
    [Inject] private ILogger<RecordSearch> Logger { get; set; } = null!;
    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    private IReadOnlyList<RecordSearchResult> results = [];

    /// <summary>
    /// The groups the results fall into, index of the first and how many, cut from the list where its kind
    /// changes.
    /// </summary>
    private List<(RecordKind Kind, int Start, int Count)> groups = [];

    /// <summary>
    /// The text the shown results answer: <c>null</c> while nothing has been asked.
    /// </summary>
    private string? asked;

    /// <summary>
    /// What the person has typed.
    /// </summary>
    private string typed = string.Empty;
    private int selected;
    private bool busy;
    private bool failed;
    private bool tooShort;

    /// <summary>
    /// Whether a question was cut short with the answer still to come, so the person who chose it arrives with
    /// it.
    /// </summary>
    private bool openWhenFound;

    /// <summary>
    /// What a screen reader says when what is found changes.
    /// </summary>
    private string? announcement;

    private readonly LatestRead question = new();
    private ElementReference opener;
    private ElementReference sheet;
    private ElementReference box;
    private IJSObjectReference? script;
    private DotNetObjectReference<RecordSearch>? self;
    private bool watched;
    private ShellShortcutListing? listing;

    private string LabelText => string.IsNullOrWhiteSpace(this.Label) ? this.Text["RecordSearch.Label"] : this.Label;

    /// <summary>
    /// Every key that opens it, for the opener and the box, space separated.
    /// </summary>
    private string AriaKeys => string.Join(' ', this.Keys.Select(keys => keys.AriaKeyShortcuts));

    private string? Note => this.busy
        ? this.Text["RecordSearch.Searching"]
        : this.failed
            ? this.Text["RecordSearch.Failed"]
            : this.tooShort
                ? this.TooShortWords
                : this.asked is not null && this.results.Count == 0
                    ? this.Text["RecordSearch.NoMatch"]
                    : null;

    /// <summary>
    /// Says how long the text must be, in words of its own when that is two characters.
    /// </summary>
    private string TooShortWords => this.MinimumLength == 2
        ? this.Text["RecordSearch.TooShortTwo"]
        : this.Text["RecordSearch.TooShort", this.MinimumLength];

    private static string OptionId(int index) => $"{SheetId}-option-{index}";

    protected override void OnParametersSet()
    {
        // Each opening key must be given, and at least one: the opener, the box hint and the
        // script all depend on them.
        if (this.Keys is null || this.Keys.Count == 0 || this.Keys.Any(keys => !keys.IsGiven))
        {
            throw new InvalidOperationException(
                "RecordSearch is opened by keys the application names: give it Keys — "
                + "[new KeyCombination(KeyModifiers.None, \"F4\"), KeyCombination.Alt(\"F\")].");
        }

        if (this.Search is null)
        {
            throw new InvalidOperationException(
                "RecordSearch asks the application for what it finds: give it Search, an async method from the text to the results.");
        }

        // With 0 an empty text would reach the search.
        if (this.MinimumLength < 1)
        {
            throw new InvalidOperationException(
                "RecordSearch.MinimumLength is at least 1: an empty text is never searched.");
        }

        // A null Actions is taken as none, so later code may enumerate it freely.
        this.Actions ??= [];
        foreach (var action in this.Actions)
        {
            this.Refuse(action);
        }

        // Compares the count of distinct keys with the count of actions; any pair sharing keys
        // makes the first smaller.
        if (this.Actions.Select(action => action.Keys).Distinct().Count() < this.Actions.Count)
        {
            throw new InvalidOperationException(
                "RecordSearch.Actions gives one key to two actions: one combination does one thing (Design Manual §7, Keyboard shortcuts).");
        }

        // Made known with the keys and actions it has, each time its parameters are set; a later listing
        // replaces the earlier one. Outside a shell there is no keyboard help to tell.
        this.listing ??= new ShellShortcutListing(this.Services.GetService<KeyboardShortcuts>());
        // The shortcut listing is told every time parameters are set, so changed keys or actions
        // replace the ones the keyboard help showed.
        this.listing.Say([
            new ListedShortcut(
                this.Keys, this.LabelText, ShortcutReach.Everywhere),
            .. this.Actions.Select(action => new ListedShortcut(
                [action.Keys], this.Text["RecordSearch.ActionListed", action.Words], ShortcutReach.Everywhere)),
        ]);
    }

    /// <summary>
    /// Refuses an action whose keys could not do what the search asks of them: keys that would be typed into
    /// the box, and a key the search itself is opened by (Design Manual §7, Keyboard shortcuts).
    /// </summary>
    private void Refuse(RecordSearchAction? action)
    {
        // Actions are checked one by one before the duplicate test, so a null action fails here
        // with its own message instead of in the key comparison.
        if (action is null || action.Act is null || string.IsNullOrWhiteSpace(action.Words) || !action.Keys.IsGiven)
        {
            throw new InvalidOperationException(
                "A RecordSearchAction names its keys, its words and what it does: new RecordSearchAction(KeyCombination.Control(\"Q\"), \"Register time\", RegisterAsync).");
        }

        // Only keys that the box does not take as text may do an action, so typing never triggers
        // one.
        if (!action.Keys.WorksWhileTyping)
        {
            throw new InvalidOperationException(
                $"RecordSearchAction {action.Keys} would be typed into the search's box: an action's keys hold Ctrl, Alt or "
                + "the Windows key, or are a function key.");
        }

        // An action on an opening key would clash with the search's own shortcut.
        if (this.Keys.Contains(action.Keys))
        {
            throw new InvalidOperationException(
                $"RecordSearchAction {action.Keys} is one of the keys that open the search: give it another.");
        }
    }

    /// <summary>
    /// The actions that may be done to the given result.
    /// </summary>
    private IEnumerable<RecordSearchAction> ActionsOn(RecordSearchResult result)
        => this.Actions.Where(action => action.AppliesToResult(result));

    /// <summary>
    /// The keys of the actions that may be done to this result.
    /// </summary>
    private string? AriaKeysOn(RecordSearchResult result)
    {
        var keys = string.Join(' ', this.ActionsOn(result).Select(action => action.Keys.AriaKeyShortcuts));
        // No applicable action gives null, so the option has no empty aria-keyshortcuts attribute.
        return keys.Length == 0 ? null : keys;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Prerendered output never runs this: the keys are watched once, when the page is interactive.
        if (!this.RendererInfo.IsInteractive || this.watched)
        {
            return;
        }

        // Set before the first await, so a render that comes during the import does not start
        // watching a second time.
        this.watched = true;
        try
        {
            // Kept from an earlier attempt that may have failed later on, so the module is
            // imported once.
            this.script ??= await this.JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
            this.self ??= DotNetObjectReference.Create(this);
            await this.script.InvokeVoidAsync(
                "watchRecordSearch", this.sheet, this.opener, this.box,
                this.Keys.Select(keys => keys.AriaKeyShortcuts).ToArray(),
                this.Actions.Select(action => action.Keys.AriaKeyShortcuts).ToArray(), this.self);
        }
        catch (JSDisconnectedException)
        {
            // The page closed.
        }
    }

    /// <summary>
    /// Asks for what the text finds, in the order the person typed: an answer asked for for what is no longer
    /// there is never shown over what the box then holds.
    /// </summary>
    private async Task TypeAsync(ChangeEventArgs args)
    {
        this.typed = args.Value as string ?? string.Empty;
        // A pending Enter belonged to the earlier text; it is dropped so a new keystroke never
        // opens a result the person did not see asked for.
        this.openWhenFound = false;
        this.failed = false;
        // Cancels the question still out for an earlier text before anything else, so its answer
        // can no longer reach the screen after this text.
        this.question.Cancel();

        var query = this.typed.Trim();
        // Empty text is not too short: it shows no note at all, while one character under a
        // MinimumLength of 2 shows the too-short words.
        this.tooShort = query.Length > 0 && query.Length < this.MinimumLength;
        // Below MinimumLength nothing is asked, and the results, the selection and the asked text
        // are cleared, so no old matches stay under the box.
        if (query.Length < this.MinimumLength)
        {
            // Nothing is looked for before there is enough to look for.
            this.busy = false;
            this.asked = null;
            this.Show(Array.Empty<RecordSearchResult>());
            this.announcement = this.tooShort ? this.TooShortWords : null;
            return;
        }

        // Busy is set before the wait, so the note and the turning glyph show through the debounce
        // delay as well as the search.
        this.busy = true;
        await this.question.RunAsync(cancellation => this.AskAsync(query, cancellation));
    }

    /// <summary>
    /// Asks once the person has stopped typing, and tells what came back unless a newer question has been asked.
    /// <c>null</c> from the search is no match; its failing is logged and told of.
    /// </summary>
    private async Task AskAsync(string query, CancellationToken cancellation)
    {
        IReadOnlyList<RecordSearchResult> found;
        try
        {
            if (this.Debounce > TimeSpan.Zero)
            {
                // The delay takes the token, so every key that arrives within the Debounce cancels
                // the earlier wait, and only the last text in a burst is searched.
                await Task.Delay(this.Debounce, cancellation);
            }

            // A null answer from the search is taken as no match, so the rest of the method always
            // has a list.
            found = await this.Search(query, cancellation) ?? Array.Empty<RecordSearchResult>();
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
        {
            return;
        }
        catch (Exception exception) when (!cancellation.IsCancellationRequested)
        {
            // Only the length of the text is logged, not the text itself.
            this.Logger.LogError(exception, "The record search failed for a text of {Length} characters.", query.Length);
            this.busy = false;
            this.failed = true;
            // The asked text is cleared so the note reports the failure rather than a lack of
            // matches.
            this.asked = null;
            this.Show(Array.Empty<RecordSearchResult>());
            this.announcement = this.Text["RecordSearch.Failed"];
            return;
        }

        // A search that ends without throwing may still finish after a newer key has cancelled it;
        // its answer is dropped here so it never replaces the newer one.
        if (cancellation.IsCancellationRequested)
        {
            return;
        }

        this.busy = false;
        // The text is recorded only once its answer is shown, so highlighting and the no-match
        // note always describe the results on screen.
        this.asked = query;
        this.Show(found);
        this.announcement = found.Count switch
        {
            0 => this.Text["RecordSearch.NoMatch"],
            1 => this.Text["RecordSearch.FoundOne"],
            _ => this.Text["RecordSearch.Found", found.Count],
        };

        // Opens the first result for an Enter pressed while this answer was coming; with no
        // matches the request is dropped, and the flag is cleared before the navigation.
        if (this.openWhenFound && this.results.Count > 0)
        {
            this.openWhenFound = false;
            await this.ChooseAsync(this.results[0]);
        }
    }

    /// <summary>
    /// Whether the results are laid out in two columns: the page named the kinds of the first.
    /// </summary>
    private bool InColumns => this.FirstColumn is not null && this.FirstColumn.Count > 0;

    /// <summary>
    /// Whether a result of this kind belongs in the first column.
    /// </summary>
    private bool InFirstColumn(RecordKind kind) => this.FirstColumn.Contains(kind);

    /// <summary>
    /// Whether both columns hold a group, so both are drawn.
    /// </summary>
    private bool BothColumnsHold => this.InColumns
        && this.groups.Any(group => this.InFirstColumn(group.Kind))
        && this.groups.Any(group => !this.InFirstColumn(group.Kind));

    private void Show(IReadOnlyList<RecordSearchResult> found)
    {
        if (this.InColumns)
        {
            // In columns the first-column kinds are moved ahead of the rest, keeping the search's
            // order within each part, so each column's groups form one run and indexes follow the
            // order on screen.
            var shown = new List<RecordSearchResult>();
            shown.AddRange(found.Where(result => this.InFirstColumn(result.Kind)));
            shown.AddRange(found.Where(result => !this.InFirstColumn(result.Kind)));
            found = shown;
        }

        this.results = found;
        // Every new list puts the selection back on its first result, so the selected index is
        // always within the list or the list is empty.
        this.selected = 0;
        this.groups = [];
        // A group is cut wherever the kind changes, so a kind that comes back later in the list
        // starts a second group; kinds A, A, B, A give groups (A, 0, 2), (B, 2, 1), (A, 3, 1).
        for (var index = 0; index < found.Count; index++)
        {
            if (this.groups.Count > 0 && this.groups[^1].Kind == found[index].Kind)
            {
                var group = this.groups[^1];
                this.groups[^1] = (group.Kind, group.Start, group.Count + 1);
            }
            else
            {
                this.groups.Add((found[index].Kind, index, 1));
            }
        }
    }

    /// <summary>
    /// Reads the keys written on the combobox, the way the WAI-ARIA authoring practices write them: the focus
    /// stays in the box.
    /// </summary>
    private async Task PressAsync(KeyboardEventArgs args)
    {
        switch (args.Key)
        {
            case "ArrowDown" when this.results.Count > 0:
                // Wraps round: from the last result ArrowDown goes to the first, so with 5 results
                // index 4 becomes (4 + 1) % 5 = 0.
                this.selected = (this.selected + 1) % this.results.Count;
                break;
            case "ArrowUp" when this.results.Count > 0:
                // Adding the count before the modulo keeps the index from going negative: from 0
                // with 5 results, (0 - 1 + 5) % 5 = 4, the last.
                this.selected = (this.selected - 1 + this.results.Count) % this.results.Count;
                break;
            case "PageDown" when this.groups.Count > 0:
                // Jumps to the first result of the next group, wrapping from the last group to the
                // first; with groups starting at 0, 3 and 7, from index 4 (group 1) PageDown lands
                // on 7.
                this.selected = this.groups[(this.GroupOf(this.selected) + 1) % this.groups.Count].Start;
                break;
            case "PageUp" when this.groups.Count > 0:
                // Jumps to the first result of the group before, wrapping from the first group to
                // the last; the count is added so group 0 minus one becomes the last group rather
                // than -1.
                this.selected = this.groups[(this.GroupOf(this.selected) - 1 + this.groups.Count) % this.groups.Count].Start;
                break;
            // Enter with Ctrl or the command key is left alone here, so the browser or the page's
            // script may treat it as something else.
            case "Enter" when !args.CtrlKey && !args.MetaKey:
                // While an answer is on its way the shown results belong to an older text, so
                // Enter waits for the new answer rather than opening one of them.
                if (this.busy)
                {
                    // The first result of the answer still to come is opened when it arrives.
                    this.openWhenFound = true;
                }
                else if (this.results.Count > 0)
                {
                    await this.ChooseAsync(this.results[this.selected]);
                }

                break;
        }
    }

    private int GroupOf(int index)
    {
        // The groups lie in order and cover every index, so the first group that ends past the
        // index holds it.
        for (var group = 0; group < this.groups.Count; group++)
        {
            if (index < this.groups[group].Start + this.groups[group].Count)
            {
                return group;
            }
        }

        // Reached only when the index lies past every group, as with no results; the first group
        // is taken then.
        return 0;
    }

    private async Task ChooseAsync(RecordSearchResult result)
    {
        // The script is told of the choice before leaving only when it has been loaded; before the
        // page is interactive the navigation happens on its own.
        if (this.script is not null)
        {
            try
            {
                await this.script.InvokeVoidAsync("recordSearchChosen", this.sheet);
            }
            catch (JSDisconnectedException)
            {
                // The page is gone, so there is nowhere left to go.
                return;
            }
        }

        this.Addresses.NavigateTo(result.Href);
    }

    /// <summary>
    /// Called by the page's script when an action's keys are pressed, with those keys: the action is done to
    /// the selected result if it applies to it.
    /// </summary>
    [JSInvokable]
    public async Task Act(string combination)
    {
        // The keys of each action are distinct, as OnParametersSet makes sure, so at most one
        // action matches the combination.
        var action = this.Actions.FirstOrDefault(each => each.Keys.AriaKeyShortcuts == combination);
        // The script names the action by its keys; the key is ignored when nothing is selected, or
        // the action does not apply to the selected result.
        if (action is null || this.selected >= this.results.Count || !action.AppliesToResult(this.results[this.selected]))
        {
            return;
        }

        try
        {
            // Act is not null here: Refuse throws for any action without it when the parameters
            // are set.
            await action.Act!(this.results[this.selected]);
        }
        catch (Exception exception)
        {
            // The failure of an action goes to the renderer's error handling instead of being lost
            // in the script's call.
            await this.DispatchExceptionAsync(exception);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // The pending question is cancelled first, so no answer comes back to a component that is
        // gone.
        this.question.Dispose();
        this.listing?.Dispose();
        this.self?.Dispose();
        // Without a loaded script the keys were never watched, so there is nothing to undo in the
        // page.
        if (this.script is null)
        {
            return;
        }

        try
        {
            await this.script.InvokeVoidAsync("unwatchRecordSearch", this.sheet);
            await this.script.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // The page closed.
        }
    }

    /// <summary>
    /// Shows the words with what was asked of them picked out.
    /// </summary>
    private RenderFragment Pieces(string words) => builder =>
    {
        // Pieces are drawn against the text the results answer, not the text in the box, so what
        // is marked matches what the search was asked.
        foreach (var piece in MenuSearchMatching.Highlight(words, this.asked))
        {
            if (piece.Matched)
            {
                builder.OpenElement(0, "mark");
                builder.AddAttribute(1, "class", "record-search__match");
                builder.AddContent(2, piece.Text);
                builder.CloseElement();

                continue;
            }

            builder.AddContent(3, piece.Text);
        }
    };

    /// <summary>
    /// The opener, and the sheet with the box, what the search said and the results.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "id", OpenerId);
        builder.AddAttribute(2, "class", "icon-control record-search__open");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "aria-haspopup", "dialog");
        builder.AddAttribute(5, "aria-controls", SheetId);
        builder.AddAttribute(6, "aria-keyshortcuts", this.AriaKeys);
        builder.AddElementReferenceCapture(7, element => this.opener = element);
        builder.OpenComponent<Icon>(8);
        builder.AddComponentParameter(9, nameof(Icon.Glyph), Glyph.Search);
        builder.CloseComponent();
        builder.AddMarkupContent(10, " ");
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "icon-control__label");
        builder.AddContent(13, this.LabelText);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "id", SheetId);
        // The two-column class follows the parameter, while the list's class below follows whether
        // both columns actually hold groups.
        builder.AddAttribute(16, "class", "record-search " + (this.InColumns ? "record-search--columns" : null));
        builder.AddAttribute(17, "popover", "manual");
        builder.AddAttribute(18, "role", "dialog");
        builder.AddAttribute(19, "aria-label", this.LabelText);
        builder.AddElementReferenceCapture(20, element => this.sheet = element);

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "record-search__field");
        builder.AddAttribute(23, "role", "search");
        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "record-search__icon");
        builder.OpenComponent<Icon>(26);
        builder.AddComponentParameter(27, nameof(Icon.Glyph), Glyph.Search);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(28, "input");
        builder.AddAttribute(29, "id", BoxId);
        builder.AddAttribute(30, "class", "field-control record-search__box");
        builder.AddAttribute(31, "type", "text");
        builder.AddAttribute(32, "autocomplete", "off");
        builder.AddAttribute(33, "spellcheck", "false");
        builder.AddAttribute(34, "placeholder", this.LabelText);
        builder.AddAttribute(35, "aria-label", this.LabelText);
        builder.AddAttribute(36, "aria-keyshortcuts", this.AriaKeys);
        builder.AddAttribute(37, "role", "combobox");
        builder.AddAttribute(38, "aria-autocomplete", "list");
        builder.AddAttribute(39, "aria-controls", ListId);
        builder.AddAttribute(40, "aria-expanded", this.results.Count > 0 ? "true" : "false");
        // The active option is named only when there is one, so the box never points at an option
        // that is not in the list.
        builder.AddAttribute(41, "aria-activedescendant", this.results.Count > 0 ? OptionId(this.selected) : null);
        builder.AddAttribute(42, "aria-describedby", NoteId);
        builder.AddAttribute(43, "value", this.typed);
        builder.AddAttribute(44, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, this.TypeAsync));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(45, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, this.PressAsync));
        builder.AddElementReferenceCapture(46, element => this.box = element);
        builder.CloseElement();

        if (this.busy)
        {
            builder.OpenElement(47, "span");
            builder.AddAttribute(48, "class", "record-search__end");
            builder.AddAttribute(49, "aria-hidden", "true");
            builder.OpenElement(50, "i");
            builder.AddAttribute(51, "class", Glyph.Busy.ClassName + " record-search__turning");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (string.IsNullOrEmpty(this.typed) && this.Keys.Count > 0)
        {
            builder.OpenElement(52, "span");
            builder.AddAttribute(53, "class", "record-search__end record-search__hint");
            builder.AddAttribute(54, "aria-hidden", "true");
            builder.OpenComponent<ShortcutKeys>(55);
            builder.AddComponentParameter(56, nameof(ShortcutKeys.Keys), this.Keys[0]);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(57, "button");
        builder.AddAttribute(58, "class", "icon-control record-search__close");
        builder.AddAttribute(59, "type", "button");
        builder.OpenComponent<Icon>(60);
        builder.AddComponentParameter(61, nameof(Icon.Glyph), Glyph.Close);
        builder.CloseComponent();
        builder.AddMarkupContent(62, " ");
        builder.OpenElement(63, "span");
        builder.AddAttribute(64, "class", "icon-control__label");
        builder.AddContent(65, this.Text["RecordSearch.Close"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(66, "div");
        builder.AddAttribute(67, "class", "record-search__results " + (this.busy && this.results.Count > 0 ? "record-search__results--busy" : null));
        // Stopping the default on mousedown keeps the focus in the box when a result is clicked.
        builder.AddEventPreventDefaultAttribute(68, "onmousedown", true);

        builder.OpenElement(69, "p");
        builder.AddAttribute(70, "id", NoteId);
        // The note element always exists, even empty, because the box names it in
        // aria-describedby.
        builder.AddAttribute(71, "class", "record-search__note " + (this.Note is null ? "record-search__note--none" : null));
        if (this.busy)
        {
            builder.OpenElement(72, "i");
            builder.AddAttribute(73, "class", Glyph.Busy.ClassName + " record-search__turning");
            builder.AddAttribute(74, "aria-hidden", "true");
            builder.CloseElement();
        }

        builder.AddContent(75, this.Note);
        builder.CloseElement();

        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "id", ListId);
        builder.AddAttribute(78, "class", "record-search__list " + (this.BothColumnsHold ? "record-search__list--columns" : null));
        builder.AddAttribute(79, "role", "listbox");
        builder.AddAttribute(80, "aria-label", this.Text["RecordSearch.Results"].Value);
        // One list is drawn when either column would be empty, so no empty column takes up space.
        if (this.BothColumnsHold)
        {
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "record-search__column");
            builder.AddAttribute(83, "role", "none");
            builder.AddContent(84, this.Groups(this.InFirstColumn));
            builder.CloseElement();

            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "record-search__column");
            builder.AddAttribute(87, "role", "none");
            builder.AddContent(88, this.Groups(kind => !this.InFirstColumn(kind)));
            builder.CloseElement();
        }
        else
        {
            builder.AddContent(89, this.Groups(_ => true));
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(90, "span");
        builder.AddAttribute(91, "class", "field-announcement");
        builder.AddAttribute(92, "role", "status");
        builder.AddContent(93, this.announcement);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The groups whose kind is picked, each under its kind's words, each result with its actions.
    /// </summary>
    private RenderFragment Groups(Func<RecordKind, bool> which) => builder =>
    {
        for (var index = 0; index < this.groups.Count; index++)
        {
            var (kind, start, count) = this.groups[index];
            if (!which(kind))
            {
                continue;
            }

            // The group's index goes into its id, as a kind may appear in more than one group.
            var kindId = $"{SheetId}-kind-{index}";
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "record-search__group");
            builder.AddAttribute(2, "role", "group");
            builder.AddAttribute(3, "aria-labelledby", kindId);
            // The key pairs the kind with its start index, which is unique because no two groups
            // start at the same index.
            builder.SetKey((kind, start));
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "id", kindId);
            builder.AddAttribute(6, "class", "record-search__kind");
            builder.AddAttribute(7, "role", "presentation");
            builder.AddContent(8, kind.Words);
            builder.CloseElement();

            for (var option = start; option < start + count; option++)
            {
                var result = this.results[option];
                var actions = this.ActionsOn(result).ToList();
                builder.OpenElement(9, "div");
                // Option ids follow the index within the whole list, which stays in screen order
                // because Show put the first column's kinds first.
                builder.AddAttribute(10, "id", OptionId(option));
                builder.AddAttribute(11, "role", "option");
                builder.AddAttribute(12, "class", "record-search__option " + (option == this.selected ? "record-search__option--selected" : null));
                builder.AddAttribute(13, "aria-selected", option == this.selected ? "true" : "false");
                builder.AddAttribute(14, "aria-keyshortcuts", this.AriaKeysOn(result));

                builder.OpenElement(15, "a");
                builder.AddAttribute(16, "class", "record-search__link");
                builder.AddAttribute(17, "href", result.Href);
                // The link is kept out of the tab order; the box keeps focus, and the arrows and
                // Enter choose.
                builder.AddAttribute(18, "tabindex", "-1");
                builder.OpenComponent<Icon>(19);
                builder.AddComponentParameter(20, nameof(Icon.Glyph), result.Kind.Glyph);
                builder.CloseComponent();
                builder.AddMarkupContent(21, " ");
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "record-search__text");
                builder.OpenElement(24, "span");
                builder.AddAttribute(25, "class", "record-search__words");
                builder.AddContent(26, this.Pieces(result.Text));
                builder.CloseElement();
                if (!string.IsNullOrWhiteSpace(result.Detail))
                {
                    builder.OpenElement(27, "span");
                    builder.AddAttribute(28, "class", "record-search__detail");
                    builder.AddContent(29, this.Pieces(result.Detail));
                    builder.CloseElement();
                }

                builder.CloseElement();

                if (actions.Count > 0)
                {
                    builder.OpenElement(30, "span");
                    builder.AddAttribute(31, "class", "record-search__actions");
                    foreach (var action in actions)
                    {
                        builder.OpenElement(32, "span");
                        builder.AddAttribute(33, "class", "record-search__action");
                        builder.AddAttribute(34, "title", action.Words);
                        builder.AddAttribute(35, "data-modifiers", action.Keys.ModifierNames);
                        builder.OpenElement(36, "span");
                        builder.AddAttribute(37, "class", "record-search__action-words");
                        builder.AddContent(38, action.Words);
                        builder.CloseElement();
                        builder.AddMarkupContent(39, " ");
                        builder.OpenComponent<ShortcutKeys>(40);
                        builder.AddComponentParameter(41, nameof(ShortcutKeys.Keys), action.Keys);
                        builder.CloseComponent();
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    };
}
