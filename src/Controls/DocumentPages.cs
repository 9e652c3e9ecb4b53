namespace Misadex.Web.Components.Controls;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using ErrorEventArgs = Microsoft.AspNetCore.Components.Web.ErrorEventArgs;

/// <summary>
/// The shown page at full size, the rest reachable: a strip of every page's picture, the shown page beside it, and zoom — <see cref="PageZoom.FitWidth">Fit width</see> or
/// <see cref="PageZoom.ActualSize">Actual size</see>, one pressed at a time, and "+" / "-" are its keys. The strip is a group of named pages and not a list of images, and the
/// current page is marked with <c>aria-current</c> on its thumbnail. A document of one page has no strip.
/// </summary>
/// <remarks>
/// <para>
/// What is drawn is pictures the <em>consumer</em> renders and serves — the library has no PDF renderer and no store of its own, so where a picture <i>comes from</i> is the
/// consumer's, exactly as <see cref="CopyButton"/>'s value is: <see cref="PageSource"/> names one image per page, and <see cref="ThumbnailSource"/>, if given, names the strip's.
/// </para>
/// <para>
/// <see cref="Page"/> and <see cref="Zoom"/> can be host-owned bindings or left to the control: <see cref="OnParametersSet"/> takes a parameter again only when it differs from what
/// it last read, so a value the control set in the meantime is not taken back by the next render.
/// </para>
/// <para>
/// A picture the Browser could not load is <b>said</b> in words in its place, in the thumbnail's cell or in the shown page's place.
/// </para>
/// </remarks>
public sealed class DocumentPages : ComponentBase, IAsyncDisposable
{
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    private ElementReference root;
    private ElementReference[] thumbnails = [];
    private IJSObjectReference? script;
    /// <summary>
    /// Pages are numbered from 1, and shown stays between 1 and at least 1.
    /// </summary>
    private int shown = 1;
    /// <summary>
    /// This starts as null, so the first Page given always differs from it and is read, including
    /// the default 0.
    /// </summary>
    private int? pageAsGiven;
    private PageZoom zoom;
    private PageZoom? zoomAsGiven;
    private bool focusShown;

    private readonly HashSet<string> failed = new(StringComparer.Ordinal);

    /// <summary>A browser and an operating system provide this.</summary>
    [Inject]
    private IJSRuntime JavaScript { get; set; } = null!;

    /// <summary>The framework sets this.</summary>
    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <summary>How many pages the document has — the strip's length; at <c>0</c> there are none to show, and the control says so.</summary>
    [Parameter, EditorRequired]
    public int PageCount { get; set; }

    /// <summary>The picture of one page — a function, because its answer differs per page.</summary>
    [Parameter, EditorRequired]
    public Func<int, string> PageSource { get; set; } = null!;

    /// <summary>
    /// The picture of one page's <em>thumbnail</em> in the strip. Optional: without it the strip shows the pictures <see cref="PageSource"/> names.
    /// </summary>
    [Parameter]
    public Func<int, string>? ThumbnailSource { get; set; }

    /// <summary>
    /// The name of the document in words — what the strip's name and the shown picture's alternative text are built from: "the page, named, of how many" when there are several.
    /// </summary>
    [Parameter, EditorRequired]
    public string DocumentName { get; set; } = null!;

    /// <summary>
    /// The page shown, first of all — and, once the control is showing some, the page the <b>host</b> says is shown now. Left to itself (zero) the control starts at the first
    /// page and keeps its place as the reader turns them, which is how a host that never names a page works and is the default.
    /// </summary>
    [Parameter]
    public int Page { get; set; }

    /// <summary>
    /// Every page the reader turns — a strip click or a key — whether or not the host binds. The host adopts by setting <see cref="Page"/> back.
    /// </summary>
    [Parameter]
    public EventCallback<int> PageChanged { get; set; }

    /// <summary>The zoom chosen; the page fits its width unless told otherwise.</summary>
    [Parameter]
    public PageZoom Zoom { get; set; }

    /// <summary>The zoom the reader chose — said, and never acted on here; a consumer binding <see cref="Zoom"/> returns it through its parameters.</summary>
    [Parameter]
    public EventCallback<PageZoom> ZoomChanged { get; set; }

    /// <summary>What stands in the pages' place when there are none; without it the control says so in words.</summary>
    [Parameter]
    public RenderFragment? Empty { get; set; }

    private bool HasStrip => PageCount > 1;

    private string RootClass => zoom == PageZoom.ActualSize
        ? "document-pages document-pages--actual-size"
        : "document-pages document-pages--fit-width";

    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
        if (PageSource is null || string.IsNullOrWhiteSpace(DocumentName))
        {
            throw new InvalidOperationException(
                "DocumentPages is given where each page's picture is (PageSource) and the document's name in words (DocumentName), which every picture's alternative text carries: a picture of a page is otherwise a picture of nothing (Design Manual §6, A document's pages).");
        }

        // A Page is taken only when it changes, so a re-render that passes the same value does not
        // undo a page the reader turned here.
        if (Page != pageAsGiven)
        {
            pageAsGiven = Page;
            // A Page of 0 or less is recorded but leaves the control's own place.
            if (Page >= 1)
            {
                shown = Page;
            }
        }

        // For example, with 5 pages a shown page of 9 becomes 5, and with 0 pages shown becomes 1
        // so it is never 0.
        shown = Math.Clamp(shown, 1, Math.Max(PageCount, 1));

        // Zoom follows the same rule as Page: it is taken again only when the given value changes.
        if (Zoom != zoomAsGiven)
        {
            zoomAsGiven = Zoom;
            zoom = Zoom;
        }

        // A new array is made only when the count changes, and its references are filled in by the
        // next render's captures.
        if (thumbnails.Length != Math.Max(PageCount, 0))
        {
            thumbnails = new ElementReference[Math.Max(PageCount, 0)];
        }
    }

    /// <inheritdoc/>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && RendererInfo.IsInteractive)
        {
            script = await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
            // Addresses the script reports as missing are added to the failed set, and a render is
            // asked for so their words appear.
            string[]? missing = await script.InvokeAsync<string[]>("watchDocumentPages", root);
            if (missing is { Length: > 0 })
            {
                failed.UnionWith(missing);
                StateHasChanged();
            }
        }

        // Focus waits until after the render, when the thumbnail for the new page exists, and the
        // length check keeps the index inside the array.
        if (focusShown && HasStrip && shown <= thumbnails.Length)
        {
            focusShown = false;
            // The flag is cleared before the await, so a later render does not move focus again.
            await thumbnails[shown - 1].FocusAsync();
        }
    }

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", RootClass);
        builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, ZoomKeyAsync));
        builder.AddElementReferenceCapture(3, reference => root = reference);

        // With no pages there is no strip, no tools and no page, only the empty state.
        if (PageCount < 1)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "empty-state document-pages__none");
            if (Empty is not null)
            {
                builder.AddContent(6, Empty);
            }
            else
            {
                builder.OpenElement(7, "p");
                builder.AddContent(8, Text["DocumentPages.NoPages"].Value);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        else
        {
            if (HasStrip)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "document-pages__strip");
                builder.AddAttribute(11, "role", "group");
                builder.AddAttribute(12, "aria-label", Text["DocumentPages.Pages", DocumentName].Value);
                for (int page = 1; page <= PageCount; page++)
                {
                    // The loop variable is copied so each closure keeps its own page number rather
                    // than the loop's last value.
                    int number = page;
                    builder.OpenElement(13, "button");
                    builder.AddAttribute(14, "type", "button");
                    builder.AddAttribute(15, "class", "document-pages__thumbnail");
                    // Only the shown page's thumbnail is marked current.
                    builder.AddAttribute(16, "aria-current", number == shown ? "true" : "false");
                    builder.AddAttribute(17, "aria-label", Text["DocumentPages.PageOf", number, PageCount].Value);
                    // Only the shown thumbnail is a tab stop, and the arrow keys move between the
                    // rest.
                    builder.AddAttribute(18, "tabindex", number == shown ? 0 : -1);
                    builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowAsync(number, false)));
                    builder.AddAttribute(20, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => StripKeyAsync(args, number)));
                    // The key keeps each page's button element matched to its number across
                    // renders.
                    builder.SetKey(number);
                    // The capture writes into the array slot for its page, which OnParametersSet
                    // sized to PageCount.
                    builder.AddElementReferenceCapture(21, reference => thumbnails[number - 1] = reference);

                    builder.OpenElement(22, "span");
                    builder.AddAttribute(23, "class", "document-pages__picture");
                    // A thumbnail that failed to load is replaced by words and not tried again
                    // while its address stays in the set.
                    if (HasFailed(ThumbnailOf(number)))
                    {
                        builder.OpenElement(24, "span");
                        builder.AddAttribute(25, "class", "document-pages__picture-missing");
                        builder.AddContent(26, Text["DocumentPages.ThumbnailNotShown"].Value);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(27, "img");
                        builder.AddAttribute(28, "src", ThumbnailOf(number));
                        // The alt text is empty because the enclosing button already names the
                        // page.
                        builder.AddAttribute(29, "alt", "");
                        builder.AddAttribute(30, "loading", "lazy");
                        // The error is recorded under the same address that HasFailed checks for
                        // this cell.
                        builder.AddAttribute(31, "onerror", EventCallback.Factory.Create<ErrorEventArgs>(this, () => Failed(ThumbnailOf(number))));
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.AddMarkupContent(32, "\n");
                    builder.OpenElement(33, "span");
                    builder.AddAttribute(34, "class", "document-pages__number");
                    builder.AddAttribute(35, "aria-hidden", "true");
                    builder.AddContent(36, number);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "document-pages__shown");

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "document-pages__tools");
            if (HasStrip)
            {
                builder.OpenElement(41, "p");
                builder.AddAttribute(42, "class", "document-pages__where");
                builder.AddContent(43, Text["DocumentPages.PageOf", shown, PageCount].Value);
                builder.CloseElement();
            }

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "document-pages__zoom");
            builder.AddAttribute(46, "role", "group");
            builder.AddAttribute(47, "aria-label", Text["DocumentPages.Zoom"].Value);

            builder.OpenComponent<Button>(48);
            builder.AddComponentParameter(49, "Kind", (ButtonKind?)ButtonKind.Neutral);
            builder.AddComponentParameter(50, "Glyph", (Glyph?)Glyph.FitWidth);
            builder.AddComponentParameter(51, "type", "button");
            builder.AddComponentParameter(52, "aria-pressed", zoom == PageZoom.FitWidth ? "true" : "false");
            builder.AddComponentParameter(53, "aria-keyshortcuts", "-");
            builder.AddComponentParameter(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ZoomAsync(PageZoom.FitWidth)));
            builder.AddComponentParameter(55, "ChildContent", (RenderFragment)(content => content.AddContent(56, Text["DocumentPages.FitWidth"].Value)));
            builder.CloseComponent();

            builder.AddMarkupContent(57, "\n");

            builder.OpenComponent<Button>(58);
            builder.AddComponentParameter(59, "Kind", (ButtonKind?)ButtonKind.Neutral);
            builder.AddComponentParameter(60, "Glyph", (Glyph?)Glyph.ActualSize);
            builder.AddComponentParameter(61, "type", "button");
            builder.AddComponentParameter(62, "aria-pressed", zoom == PageZoom.ActualSize ? "true" : "false");
            builder.AddComponentParameter(63, "aria-keyshortcuts", "Plus");
            builder.AddComponentParameter(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ZoomAsync(PageZoom.ActualSize)));
            builder.AddComponentParameter(65, "ChildContent", (RenderFragment)(content => content.AddContent(66, Text["DocumentPages.ActualSize"].Value)));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(67, "\n");

            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "document-pages__page");
            builder.AddAttribute(70, "tabindex", "0");
            builder.AddAttribute(71, "role", "group");
            builder.AddAttribute(72, "aria-label", Text["DocumentPages.PageShown"].Value);
            // A failed page picture is said in words, with the page number only when there are
            // several pages.
            if (HasFailed(PageSource(shown)))
            {
                builder.OpenElement(73, "p");
                builder.AddAttribute(74, "class", "document-pages__failed");
                builder.AddContent(75, HasStrip
                    ? Text["DocumentPages.PageNotShown", shown].Value
                    : Text["DocumentPages.OnlyPageNotShown"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(76, "img");
                builder.AddAttribute(77, "src", PageSource(shown));
                // With one page the alt text is just the document's name, and with several it
                // carries the page and the count.
                builder.AddAttribute(78, "alt", HasStrip ? Text["DocumentPages.PageNamed", DocumentName, shown, PageCount].Value : DocumentName);
                builder.AddAttribute(79, "onerror", EventCallback.Factory.Create<ErrorEventArgs>(this, () => Failed(PageSource(shown))));
                // Keying by address gives each page a fresh img element, so the earlier picture is
                // not reused while the next one loads.
                builder.SetKey(PageSource(shown));
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Thumbnails fall back to the page pictures, so one failed address can be marked in both the
    /// strip and the shown page.
    /// </summary>
    private string ThumbnailOf(int page) => (ThumbnailSource ?? PageSource)(page);

    private bool HasFailed(string address) => failed.Contains(address);

    private void Failed(string address) => failed.Add(address);

    private async Task ShowAsync(int page, bool focus)
    {
        // For example, ArrowUp on page 1 asks for page 0, which is clamped to 1, and because that
        // equals shown no change is raised.
        page = Math.Clamp(page, 1, PageCount);
        // Focus is asked for even when the page is the same, so a key press on an edge thumbnail
        // keeps focus there.
        focusShown = focus;
        if (page == shown)
        {
            return;
        }

        // The page is set before the host is told, so the control moves whether or not the host
        // binds Page.
        shown = page;
        await PageChanged.InvokeAsync(page);
    }

    private Task StripKeyAsync(KeyboardEventArgs args, int from)
    {
        // Keys pressed with a modifier are left to the browser and the system.
        if (args.CtrlKey || args.AltKey || args.MetaKey)
        {
            return Task.CompletedTask;
        }

        return args.Key switch
        {
            "ArrowUp" or "ArrowLeft" or "PageUp" => ShowAsync(from - 1, true),
            "ArrowDown" or "ArrowRight" or "PageDown" => ShowAsync(from + 1, true),
            "Home" => ShowAsync(1, true),
            "End" => ShowAsync(PageCount, true),
            _ => Task.CompletedTask,
        };
    }

    private Task ZoomKeyAsync(KeyboardEventArgs args)
    {
        // With no pages there are no zoom buttons, so the keys do nothing.
        if (args.CtrlKey || args.AltKey || args.MetaKey || PageCount < 1)
        {
            return Task.CompletedTask;
        }

        return args.Key switch
        {
            "+" => ZoomAsync(PageZoom.ActualSize),
            "-" => ZoomAsync(PageZoom.FitWidth),
            _ => Task.CompletedTask,
        };
    }

    private async Task ZoomAsync(PageZoom to)
    {
        // Choosing the zoom already in use raises no ZoomChanged.
        if (to == zoom)
        {
            return;
        }

        zoom = to;
        // The zoom changes here first, and the host is only told about it.
        await ZoomChanged.InvokeAsync(to);
    }

    /// <inheritdoc/>
    public async ValueTask DisposeAsync()
    {
        // Without an interactive render no module was imported, so there is nothing to release.
        if (script is null)
        {
            return;
        }

        try
        {
            await script.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }
    }
}
