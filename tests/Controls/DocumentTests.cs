/*
 * Checks DocumentPages, a page viewer with a thumbnail strip, keys and zoom, and CopyButton, which
 * copies through a function in the library's JavaScript module. The module calls are set up with
 * bUnit's JavaScript interop so the copy can succeed or fail.
 */
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Misadex.Web.Components.Controls;

namespace Misadex.Tests.Controls;

public sealed class DocumentTests : PageContext
{
    /// <summary>
    /// The module path must match the one the components import, or the setups below would not be
    /// used.
    /// </summary>
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    /// <summary>
    /// Pages are numbered from 1: the second thumbnail shows page 2.
    /// </summary>
    private IRenderedComponent<DocumentPages> Pages() => Render<DocumentPages>(parameters => parameters
        .Add(p => p.PageCount, 3)
        .Add(p => p.PageSource, page => $"/scans/{page}.png")
        .Add(p => p.DocumentName, "Invoice"));

    [Fact]
    public void Document_pages_turn_by_strip_and_keys_and_zoom_by_plus()
    {
        IRenderedComponent<DocumentPages> pages = Pages();

        pages.FindAll(".document-pages__thumbnail")[1].Click();
        Assert.Equal("/scans/2.png", pages.Find(".document-pages__page img").GetAttribute("src"));
        // End jumps to the last of the three pages.
        pages.FindAll(".document-pages__thumbnail")[1].KeyDown(new KeyboardEventArgs { Key = "End" });
        Assert.Equal("/scans/3.png", pages.Find(".document-pages__page img").GetAttribute("src"));

        // Plus on the viewer zooms, and the second zoom button becomes pressed.
        pages.Find("div").KeyDown(new KeyboardEventArgs { Key = "+" });
        Assert.Equal("true", pages.FindAll(".document-pages__zoom button")[1].GetAttribute("aria-pressed"));
    }

    [Fact]
    public void A_page_whose_picture_failed_is_said_in_words()
    {
        IRenderedComponent<DocumentPages> pages = Pages();

        // A failed picture is replaced by words instead of a broken image.
        pages.Find(".document-pages__page img").TriggerEvent("onerror", new Microsoft.AspNetCore.Components.Web.ErrorEventArgs());

        Assert.Empty(pages.FindAll(".document-pages__page img"));
        Assert.Single(pages.FindAll(".document-pages__failed"));
    }

    [Fact]
    public void A_copy_button_copies_its_value_and_says_so()
    {
        var copied = 0;
        // The string the function returns is what the button then reports in data-said.
        JSInterop.SetupModule(Module).Setup<string>("copyText", _ => true).SetResult("copied");
        IRenderedComponent<CopyButton> button = Render<CopyButton>(parameters => parameters
            .Add(p => p.Value, "NL91ABNA0417164300")
            .Add(p => p.OnCopied, () => copied++));

        button.Find("button").Click();

        Assert.Equal("copied", button.Find(".copy-button").GetAttribute("data-said"));
        Assert.Equal(1, copied);
        // The value is the second argument passed to copyText.
        Assert.Equal("NL91ABNA0417164300", JSInterop.Invocations["copyText"].Single().Arguments[1]);
    }

    [Fact]
    public void A_copy_the_browser_refuses_is_said_as_refused_and_not_as_copied()
    {
        var copied = 0;
        // The browser's refusal comes back as a JavaScript exception.
        JSInterop.SetupModule(Module).Setup<string>("copyText", _ => true).SetException(new JSException("no clipboard"));
        IRenderedComponent<CopyButton> button = Render<CopyButton>(parameters => parameters
            .Add(p => p.FetchValue, _ => Task.FromResult("secret"))
            .Add(p => p.OnCopied, () => copied++));

        button.Find("button").Click();

        Assert.Equal("refused", button.Find(".copy-button").GetAttribute("data-said"));
        // OnCopied is not called when the copy failed.
        Assert.Equal(0, copied);
    }
}
