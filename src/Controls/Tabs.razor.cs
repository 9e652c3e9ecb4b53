using Misadex.Application.FormattedText;
using Misadex.Web.Components.Dialogues;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Controls;

/// <summary>A set of <see cref="Tab" />s, one chosen, and a choice list that names each one.</summary>
/// <remarks>
/// The chosen tab is kept in the query named by <see cref="QueryName" />, unless <see cref="InAddress" /> is off or the set is inside a dialogue.
/// Arrow keys, Home and End move the choice between tabs, and the focus follows the new choice.
/// </remarks>
public sealed partial class Tabs : ComponentBase, IAsyncDisposable
{
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";
    private static int lastId;

    /// <summary>The tabs of the set; with no <see cref="Chosen" /> the first one is chosen.</summary>
    [Parameter, EditorRequired] public RenderFragment ChildContent { get; set; } = null!;

    /// <summary>What the parts are together: names the tab list for a screen reader and labels the choice list.</summary>
    [Parameter, EditorRequired] public string Label { get; set; } = string.Empty;

    [CascadingParameter] private OpenDialogue? Dialogue { get; set; }
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IJSRuntime JavaScript { get; set; } = null!;
    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <summary>The query parameter naming the chosen tab's key.</summary>
    [Parameter] public string QueryName { get; set; } = "tab";

    /// <summary>Whether the chosen tab is kept in the address.</summary>
    [Parameter] public bool InAddress { get; set; } = true;

    /// <summary>The chosen tab's key as given by the parent: a change chooses the matching tab; left unset, the address or the first tab decides.</summary>
    [Parameter] public string? Chosen { get; set; }

    [Parameter] public EventCallback<string> ChosenChanged { get; set; }

    internal string Id { get; } = $"tabs-{Interlocked.Increment(ref lastId)}";

    private readonly List<Tab> tabs = [];
    private readonly Dictionary<string, ElementReference> buttons = [];

    /// <summary>Whether the address is this component's to write: not inside a dialogue, and only with a query name.</summary>
    private bool UsesAddress => InAddress && Dialogue is null && !string.IsNullOrWhiteSpace(QueryName);
    private IReadOnlyList<string> Keys => [.. tabs.Select(tab => tab.Key)];

    /// <summary>What is chosen now: the chosen key while a tab has that key, else the first tab.</summary>
    private string? ChosenKey => tabs.FirstOrDefault(tab => tab.Key == chosenKey)?.Key ?? tabs.FirstOrDefault()?.Key;
    /// <summary>The key last chosen by the user, the parent or the address; it may name no tab.</summary>
    private string? chosenKey;
    /// <summary>What the parent last gave, so only a change overrides the user's own choice.</summary>
    private string? chosenAsGiven;
    private string? focusPending;
    private bool failuresArrived;
    private IJSObjectReference? script;

    internal bool IsChosen(Tab tab) => tab.Key == ChosenKey;

    /// <summary>Registers a tab from the child content; a key names one tab only.</summary>
    internal void Add(Tab tab)
    {
        if (tabs.Any(other => other.Key == tab.Key))
        {
            throw new InvalidOperationException($"Two tabs in one set have the key \"{tab.Key}\": a key names one tab, in the address too.");
        }
        tabs.Add(tab);
        StateHasChanged();
    }

    /// <summary>Removes a tab that has left the child content.</summary>
    internal void Remove(Tab tab)
    {
        if (tabs.Remove(tab))
        {
            buttons.Remove(tab.Key);
            // A tab may leave during the parent's render, so the redraw is queued rather than run
            // at once.
            InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>Redraws the choice list with a tab's new <see cref="Tab.Label" />.</summary>
    internal void Relabelled() => StateHasChanged();

    /// <summary>Redraws when a tab's count or mark may have changed.</summary>
    internal void ChangesChanged() => StateHasChanged();

    /// <summary>Redraws, and where a failure has just arrived, brings a failing tab forward after the render.</summary>
    internal void FailuresChanged(bool arrived)
    {
        // Or-ed in so an arrival is not lost if a later call before the render says false; it is
        // cleared only after the render handles it.
        failuresArrived |= arrived;
        StateHasChanged();
    }

    protected override void OnInitialized()
    {
        if (UsesAddress)
        {
            chosenKey = FromAddress();
            Navigation.LocationChanged += AddressChanged;
        }
    }

    protected override void OnParametersSet()
    {
        if (string.IsNullOrWhiteSpace(Label))
        {
            throw new InvalidOperationException("A tab set says what its parts are together: give it a Label. It names the tab list for a screen reader and labels the choice list on a phone.");
        }
        // Only a new value from the parent overrides the user's choice; a rerender that passes the
        // same key again leaves the user's tab in place.
        if (Chosen is not null && Chosen != chosenAsGiven)
        {
            chosenKey = Chosen;
        }
        chosenAsGiven = Chosen;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The script is loaded only once the circuit is interactive; prerendering has no
        // JavaScript to call.
        if (firstRender && RendererInfo.IsInteractive)
        {
            script = await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
            await script.InvokeVoidAsync("watchTabs");
        }
        if (failuresArrived)
        {
            // Cleared before the await so the render that the new choice causes does not try
            // again.
            failuresArrived = false;
            await BringFailureForwardAsync();
        }
        if (focusPending is not null && buttons.TryGetValue(focusPending, out ElementReference button))
        {
            focusPending = null;
            await button.FocusAsync();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Removing a handler never added is harmless, so this holds whether or not UsesAddress was
        // true at start.
        Navigation.LocationChanged -= AddressChanged;
        if (script is not null)
        {
            // Once the circuit has gone, the script reference cannot be released and the
            // disconnect is expected.
            try { await script.DisposeAsync(); } catch (JSDisconnectedException) { }
        }
    }

    /// <summary>Chooses the first failing tab, unless the chosen tab is failing itself or no tab is failing.</summary>
    private async Task BringFailureForwardAsync()
    {
        // With no tab chosen, as in an empty set, nothing is brought forward; a failing chosen tab
        // stays put so the user is not moved off what they are fixing.
        Tab? chosen = tabs.FirstOrDefault(IsChosen);
        if (chosen is null || chosen.HasFailure)
        {
            return;
        }
        Tab? failing = tabs.FirstOrDefault(tab => tab.HasFailure);
        if (failing is null)
        {
            return;
        }
        await ChooseAsync(failing.Key);
        // ChooseAsync does not redraw by itself, and this runs after a render, so a redraw is
        // asked for here.
        StateHasChanged();
    }

    private async Task ChooseAsync(string? key)
    {
        // The null check covers an empty set, and the key check makes a key that names no tab do
        // nothing, so neither the address nor the parent ever hears of it.
        if (key is null || key == ChosenKey || tabs.All(tab => tab.Key != key))
        {
            return;
        }
        chosenKey = key;
        WriteAddress();
        await ChosenChanged.InvokeAsync(key);
    }

    private async Task KeyAsync(KeyboardEventArgs key, Tab tab)
    {
        int index = tabs.IndexOf(tab);
        // Left and right wrap around the ends: with three tabs, ArrowRight from index 2 gives (2 +
        // 1) % 3 = 0, and ArrowLeft from index 0 gives (0 - 1 + 3) % 3 = 2.
        int? next = key.Key switch
        {
            "ArrowRight" => (index + 1) % tabs.Count,
            "ArrowLeft" => (index - 1 + tabs.Count) % tabs.Count,
            "Home" => 0,
            "End" => tabs.Count - 1,
            _ => null,
        };
        if (next is not { } move)
        {
            return;
        }
        // Set before choosing, so the render that the choice causes is the one that moves focus to
        // the new button; with the roving tabindex only the chosen button can take Tab focus.
        focusPending = tabs[move].Key;
        await ChooseAsync(tabs[move].Key);
    }

    /// <summary>The key the address names, or nothing where the query does not hold it.</summary>
    private string? FromAddress() =>
        QueryHelpers.ParseQuery(new Uri(Navigation.Uri).Query).TryGetValue(QueryName, out Microsoft.Extensions.Primitives.StringValues value) ? value.ToString() : null;

    /// <summary>The first tab is the address without the name; a change replaces the current history entry.</summary>
    private void WriteAddress()
    {
        if (!UsesAddress)
        {
            return;
        }
        // The first tab leaves the query out, so a plain address and one naming the first tab
        // agree and a fresh visit lands on the first tab.
        string? named = ChosenKey == tabs.FirstOrDefault()?.Key ? null : ChosenKey;
        string uri = Navigation.GetUriWithQueryParameter(QueryName, named);
        // Writing only on a real difference keeps a choice that changes nothing from adding a
        // navigation, and its LocationChanged, for nothing.
        if (uri != Navigation.Uri)
        {
            Navigation.NavigateTo(uri, forceLoad: false, replace: true);
        }
    }

    private void AddressChanged(object? sender, LocationChangedEventArgs args)
    {
        string? named = FromAddress();
        // A name that matches no tab, or no name at all, falls back to the first tab, as
        // WriteAddress leaves the first tab unnamed.
        string? key = tabs.FirstOrDefault(tab => tab.Key == named)?.Key ?? tabs.FirstOrDefault()?.Key;
        if (key is null || key == ChosenKey)
        {
            return;
        }
        chosenKey = key;
        // The event can come outside the renderer's context, so the callback and redraw go through
        // InvokeAsync.
        InvokeAsync(async () =>
        {
            await ChosenChanged.InvokeAsync(key);
            StateHasChanged();
        });
    }

    /// <summary>Merges each option's state into its label for the choice list, which cannot decorate beside the label the way the button does.</summary>
    private string ChoiceText(string key)
    {
        // Every key comes from Keys, so a tab with that key is present when the list asks.
        Tab tab = tabs.First(each => each.Key == key);
        string label = tab.Count is { } count ? Text["Tabs.WithCount", tab.Label, count].Value : tab.Label;
        // A conflict mark takes the place of a change mark, as in the button; a failure is added
        // on top of either.
        label = tab.HasConflict ? Text["Tabs.WithConflict", label].Value : tab.HasChange ? Text["Tabs.WithChange", label].Value : label;
        return tab.HasFailure ? Text["Tabs.WithFailure", label].Value : label;
    }

    private static string TabClass(Tab tab, bool chosen) =>
        "tabs__tab" + (chosen ? " tabs__tab--chosen" : string.Empty) + (tab.HasFailure ? " tabs__tab--failing" : string.Empty);
}
