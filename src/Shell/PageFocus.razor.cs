using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Shell;

/// <summary>
/// Moves keyboard focus to the start of the page when a navigation within the application opens a
/// different page.
///
/// <para>
/// A navigation within the application does not load a document, so focus would otherwise stay on
/// the element that caused the change. After the render that follows a navigation to another path,
/// the library's script moves focus to the start of the page. A change of query or fragment alone
/// is not a new page and leaves focus where it is.
/// </para>
/// </summary>
public sealed class PageFocus : ComponentBase, IAsyncDisposable
{
    /// <summary>The library's script, which holds the scripting.</summary>
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    /// <summary>The script's function that moves focus to the start of the page.</summary>
    private const string FocusPageStart = "focusPageStart";

    /// <summary>
    /// Starts true, so focus moves to the page start after the first interactive render as well.
    /// </summary>
    private bool _pageOpened = true;
    private string _path = string.Empty;
    private IJSObjectReference? _script;

    /// <summary>The host's JavaScript runtime, through which the script's own focusing is invoked.</summary>
    [Inject]
    private IJSRuntime JavaScript { get; set; } = default!;

    /// <summary>Where the browser is navigating, to hear a new page open.</summary>
    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    public async ValueTask DisposeAsync()
    {
        Navigation.LocationChanged -= PageOpened;

        if (_script is not null)
        {
            try
            {
                await _script.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // A circuit the host shut down first is no longer holding the module alive.
            }
        }
    }

    protected override void OnInitialized()
    {
        // Keeps the full address without query or fragment, so a change of host or path counts as
        // a new page.
        _path = PathOf(Navigation.Uri);
        Navigation.LocationChanged += PageOpened;
    }

    private static string PathOf(string address)
    {
        // A navigation to an anchor within the page, or a change of query, is not a page reached
        // afresh, so neither may take the focus off where it has settled.
        var at = address.IndexOfAny(['?', '#']);

        return at < 0 ? address : address[..at];
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus is moved only after a render that follows a new page, once that page exists.
        if (!_pageOpened || !RendererInfo.IsInteractive)
        {
            return;
        }

        // Cleared before the awaits, so a render during the import does not move focus twice.
        _pageOpened = false;
        _script ??= await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);

        await _script.InvokeVoidAsync(FocusPageStart);
    }

    private void PageOpened(object? sender, LocationChangedEventArgs args)
    {
        // Same path: only query or fragment changed, so focus is left alone.
        if (PathOf(args.Location) == _path)
        {
            return;
        }

        _path = PathOf(args.Location);
        _pageOpened = true;

        // The event is raised outside the renderer's own context; render so that focus is moved
        // after the new page has rendered.
        InvokeAsync(StateHasChanged);
    }
}
