/*
 * Renders a place finder in the menu bar: the user types into a combobox, each keystroke rebuilds
 * the match list from the entries offered to this user, and arrow keys, Enter and Escape move
 * through, follow or clear that list. The offered entries are worked out afresh on each parameter
 * set, and the current matches and selection are brought into line with them. After an interactive
 * render, a JavaScript module is imported once and told to watch the box for the shortcut.
 * Choosing a place clears the box, raises the navigate callback and tells the script.
 */
using Misadex.Web.Components.Authorization;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Shortcuts;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Shell;

/// <summary>
/// The search box in the menu's top bar, which finds places rather than record text: page names,
/// group names and keywords. Matching is every word of what was typed, in any order and against any
/// of those. The places it offers are the ones this user may visit.
/// </summary>
public sealed class MenuSearch : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Serves as both the wrapper's class and the input's id.
    /// </summary>
    internal const string BoxId = "menu-search";
    private const string ListId = "menu-search-results";
    /// <summary>
    /// Imported lazily on the first interactive render that has a box to watch, and kept for later
    /// calls and disposal.
    /// </summary>
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    /// <summary>
    /// Recomputed whenever the typed text or the offered entries change, so it always matches the
    /// current question.
    /// </summary>
    private IReadOnlyList<MenuSearchMatch> matches = Array.Empty<MenuSearchMatch>();
    private string typed = string.Empty;

    [Parameter, EditorRequired]
    public IReadOnlyList<NavigationEntry> Entries { get; set; } = Array.Empty<NavigationEntry>();

    /// <summary>The entries this user may visit; null until they have been worked out.</summary>
    private IReadOnlyList<NavigationEntry>? offered;

    /// <summary>
    /// Index into the matches of the option shown as chosen; kept at 0 when there are none.
    /// </summary>
    private int selected;
    /// <summary>
    /// Follows focus, so leaving the box hides the list without losing what was typed, and coming
    /// back shows it again.
    /// </summary>
    private bool open;
    /// <summary>
    /// Text for the status region, so screen readers hear how many places were found; null when the
    /// box is blank.
    /// </summary>
    private string? announcement;
    private ElementReference box;
    private IJSObjectReference? script;
    /// <summary>
    /// The id of the element the script was last asked to watch, so the watch call is made once per
    /// rendered input and again only if a new input element replaces it.
    /// </summary>
    private string? watchedBoxId;

    /// <summary>
    /// Lists <see cref="KeyboardShortcuts.SearchTheMenu"/> among the shortcuts for as long as the box
    /// has something to be searched.
    /// </summary>
    private ShellShortcutListing? listing;

    private static KeyCombination Keys => KeyboardShortcuts.SearchTheMenu;

    [Parameter]
    public EventCallback OnNavigate { get; set; }

    [CascadingParameter]
    private Task<AuthenticationState>? AuthenticationState { get; set; }

    [Inject]
    private IServiceProvider Services { get; set; } = null!;

    [Inject]
    private NavigationManager Addresses { get; set; } = null!;

    [Inject]
    private IJSRuntime JavaScript { get; set; } = null!;

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <summary>
    /// Nothing to search until there is something to offer.
    /// </summary>
    private bool HasPlaces => offered is not null &&
                              offered.Any(entry => entry.Href is not null || entry.Entries.Any(place => place.Href is not null));

    /// <summary>True while the match list is on offer: open, and with something typed.</summary>
    private bool IsOpen => open && !string.IsNullOrWhiteSpace(typed);

    private static string OptionId(int index) => $"menu-search-option-{index}";

    protected override async Task OnParametersSetAsync()
    {
        // Worked out on every parameter set, so a change of entries or of the signed-in user
        // changes what can be found.
        offered = await PageAdmission.OfferedForComponentAsync(Entries, Services, AuthenticationState, "MenuSearch");

        matches = MenuSearchMatching.Find(offered, typed);
        // Clamps the selection into the new list: with selected 4 and three matches it becomes 2,
        // and with no matches it becomes 0 rather than -1.
        selected = Math.Min(selected, Math.Max(matches.Count - 1, 0));

        listing ??= new ShellShortcutListing(Services.GetService(typeof(KeyboardShortcuts)) as KeyboardShortcuts);
        // The shortcut is listed only while the box is rendered, and the listing is emptied when
        // there is nothing left to search.
        listing.Say(HasPlaces ? [new ListedShortcut([Keys], Text["MenuSearch.Label"].Value, ShortcutReach.Everywhere)] : []);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Skips prerendering, where script calls cannot run, and renders without a box.
        if (!RendererInfo.IsInteractive || !HasPlaces || box.Id == watchedBoxId)
        {
            return;
        }

        // Set before the awaits, so a render that arrives while the import is pending does not
        // repeat the watch call.
        watchedBoxId = box.Id;

        try
        {
            script ??= await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
            await script.InvokeVoidAsync("watchMenuSearch", box, Keys.AriaKeyShortcuts);
        }
        catch (JSDisconnectedException)
        {
            // The circuit is gone.
        }
    }

    /// <summary>
    /// Handles every input event: the list is rebuilt, the selection goes back to the first match,
    /// and the list is shown.
    /// </summary>
    private void Type(ChangeEventArgs args)
    {
        typed = args.Value as string ?? string.Empty;
        matches = offered is null ? Array.Empty<MenuSearchMatch>() : MenuSearchMatching.Find(offered, typed);
        selected = 0;
        open = true;

        // For example, typing a word that matches three places announces the Found text with a
        // count of 3.
        announcement = string.IsNullOrWhiteSpace(typed) ? null : matches.Count switch
        {
            0 => Text["MenuSearch.NoMatch"].Value,
            1 => Text["MenuSearch.FoundOne"].Value,
            var count => Text["MenuSearch.Found", count].Value
        };
    }

    /// <summary>
    /// Asynchronous because Enter on a selected match leaves the page, and the host must be told
    /// before the address is given.
    /// </summary>
    private async Task PressAsync(KeyboardEventArgs args)
    {
        switch (args.Key)
        {
            // Wraps past the end: with three matches, moving down from 2 gives (2 + 1) % 3 = 0.
            case "ArrowDown" when matches.Count > 0:
                open = true;
                selected = (selected + 1) % matches.Count;
                break;

            case "ArrowUp" when matches.Count > 0:
                open = true;
                // Adding the count keeps the value positive: with three matches, moving up from 0
                // gives (0 - 1 + 3) % 3 = 2.
                selected = (selected - 1 + matches.Count) % matches.Count;
                break;

            // Only while the list is shown, so Enter in a closed or empty box does nothing here.
            case "Enter" when IsOpen && matches.Count > 0:
                // Taken first: choosing empties the matches.
                string address = matches[selected].Place.Href!;
                // Completes before navigating, so the host hears of the choice before the address
                // changes.
                await ChosenAsync();
                Addresses.NavigateTo(address);
                break;

            case "Escape":
                // Empties the box too.
                Clear();
                break;
        }
    }

    /// <summary>A click on an option; the link's own address does the navigating.</summary>
    private Task ChosenByPressAsync() => ChosenAsync();

    /// <summary>
    /// Goes with leaving for a chosen place. Empties the box as well, so that the search does not
    /// come back with it.
    /// </summary>
    private async Task ChosenAsync()
    {
        Clear();
        await OnNavigate.InvokeAsync();

        if (script is not null)
        {
            try
            {
                await script.InvokeVoidAsync("menuSearchChosen", box);
            }
            catch (JSDisconnectedException)
            {
                // Leaving is done either way.
            }
        }
    }

    /// <summary>
    /// Focus returning reopens the list for whatever is still typed.
    /// </summary>
    private void Returned() => open = true;

    private void Left() => open = false;

    /// <summary>
    /// Resets every piece of search state together, so a choice or an Escape leaves nothing behind
    /// to reappear.
    /// </summary>
    private void Clear()
    {
        typed = string.Empty;
        matches = Array.Empty<MenuSearchMatch>();
        selected = 0;
        open = false;
        announcement = null;
    }

    public async ValueTask DisposeAsync()
    {
        // The listing goes first, since it needs no script and must be removed even when no script
        // was ever loaded.
        listing?.Dispose();

        if (script is null)
        {
            return;
        }

        try
        {
            await script.InvokeVoidAsync("unwatchMenuSearch", box);
            await script.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // The circuit is gone.
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered, not even the wrapper, while the user has no place to visit.
        if (!HasPlaces)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", BoxId);
        builder.AddAttribute(2, "role", "search");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "menu-search__field");

        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "menu-search__icon");
        builder.OpenComponent<Icon>(7);
        builder.AddComponentParameter(8, "Glyph", Glyph.Search);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(9, "input");
        builder.AddAttribute(10, "id", BoxId);
        builder.AddAttribute(11, "class", "field-control menu-search__box");
        builder.AddAttribute(12, "type", "text");
        builder.AddAttribute(13, "autocomplete", "off");
        builder.AddAttribute(14, "spellcheck", "false");
        builder.AddAttribute(15, "placeholder", Text["MenuSearch.Label"].Value);
        builder.AddAttribute(16, "aria-label", Text["MenuSearch.Label"].Value);
        builder.AddAttribute(17, "aria-keyshortcuts", Keys.AriaKeyShortcuts);
        builder.AddAttribute(18, "role", "combobox");
        builder.AddAttribute(19, "aria-autocomplete", "list");
        builder.AddAttribute(20, "aria-controls", ListId);
        builder.AddAttribute(21, "aria-expanded", IsOpen ? "true" : "false");
        // A null value leaves the attribute off, so assistive technology is pointed at an option
        // only while one is visible.
        builder.AddAttribute(22, "aria-activedescendant", IsOpen && matches.Count > 0 ? OptionId(selected) : null);
        builder.AddAttribute(23, "value", typed);
        builder.AddAttribute(24, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Type));
        // Marks value as the attribute the input event updates, so the renderer keeps its copy in
        // step with what the browser shows.
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(25, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, PressAsync));
        builder.AddAttribute(26, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, Returned));
        builder.AddAttribute(27, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, Left));
        builder.AddElementReferenceCapture(28, reference => box = reference);
        builder.CloseElement();

        // The shortcut hint is shown only while the box is empty, so it never overlaps typed text.
        if (string.IsNullOrEmpty(typed))
        {
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "menu-search__hint");
            builder.AddAttribute(31, "aria-hidden", "true");
            builder.OpenComponent<ShortcutKeys>(32);
            builder.AddComponentParameter(33, "Keys", Keys);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "menu-search__results " + (IsOpen ? null : "menu-search__results--closed"));
        // Stops a press in the list from taking focus away from the box; otherwise focusout would
        // close the list before the click reached the link.
        builder.AddEventPreventDefaultAttribute(36, "onmousedown", true);

        builder.OpenElement(37, "ul");
        builder.AddAttribute(38, "id", ListId);
        builder.AddAttribute(39, "class", "menu-search__list");
        builder.AddAttribute(40, "role", "listbox");
        builder.AddAttribute(41, "aria-label", Text["MenuSearch.Pages"].Value);

        // Options exist only while the list is shown; the container stays, closed by class, so
        // aria-controls always names an element.
        if (IsOpen)
        {
            for (int index = 0; index < matches.Count; index++)
            {
                MenuSearchMatch match = matches[index];

                builder.OpenElement(42, "li");
                // Keyed by the place, so the diff keeps each option's element as the matches
                // reorder.
                builder.SetKey(match.Place);
                builder.AddAttribute(43, "id", OptionId(index));
                builder.AddAttribute(44, "role", "option");
                builder.AddAttribute(45, "class", "menu-search__option " + (index == selected ? "menu-search__option--selected" : null));
                builder.AddAttribute(46, "aria-selected", index == selected ? "true" : "false");

                builder.OpenElement(47, "a");
                builder.AddAttribute(48, "class", "menu-search__link");
                builder.AddAttribute(49, "href", match.Place.Href);
                // Left out of the tab order, so moving through the list is by arrow keys in the
                // box.
                builder.AddAttribute(50, "tabindex", "-1");
                // The click only does the clean-up and notification; the browser follows the href
                // itself.
                builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChosenByPressAsync));

                builder.OpenComponent<Icon>(52);
                builder.AddComponentParameter(53, "Glyph", match.Place.Glyph);
                builder.CloseComponent();

                builder.OpenElement(54, "span");
                builder.AddAttribute(55, "class", "menu-search__text");

                builder.OpenElement(56, "span");
                builder.AddAttribute(57, "class", "menu-search__label");
                builder.AddContent(58, Pieces(match.Place.Label));
                builder.CloseElement();

                // Places at the top level have no group and show only their own label.
                if (match.Group is not null)
                {
                    builder.OpenElement(59, "span");
                    builder.AddAttribute(60, "class", "menu-search__group");
                    builder.AddContent(61, match.Group.Label);
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();

        // Shown only when something was typed and nothing matched.
        if (IsOpen && matches.Count == 0)
        {
            builder.OpenElement(62, "p");
            builder.AddAttribute(63, "class", "menu-search__none");
            builder.AddContent(64, Text["MenuSearch.NoMatch"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();

        // Always rendered, so the live region already exists when its text changes and the change
        // is read out.
        builder.OpenElement(65, "span");
        builder.AddAttribute(66, "class", "field-announcement");
        builder.AddAttribute(67, "role", "status");
        builder.AddContent(68, announcement);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The label, with the letters that match what was typed marked.
    /// </summary>
    private RenderFragment Pieces(string label) => builder =>
    {
        // Highlighting uses the same typed words as matching, so a marked run is a word that made
        // the place match, or another occurrence of it in the label.
        foreach (MenuSearchPiece piece in MenuSearchMatching.Highlight(label, typed))
        {
            if (piece.Matched)
            {
                builder.OpenElement(0, "mark");
                builder.AddAttribute(1, "class", "menu-search__match");
                builder.AddContent(2, piece.Text);
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(3, piece.Text);
            }
        }
    };
}
