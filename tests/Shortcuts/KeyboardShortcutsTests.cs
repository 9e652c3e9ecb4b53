/*
 * Registers shortcuts through the KeyboardShortcuts service and presses them through the host
 * component, which tells the browser the keys and runs the handler; the list component shows their
 * words. A navigation lets the same keys be registered again, and they shadow the earlier page's
 * registration until disposed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Misadex.Web.Components;
using Misadex.Web.Components.Shortcuts;

namespace Misadex.Tests.Shortcuts;

public sealed class KeyboardShortcutsTests : PageContext
{
    private static readonly KeyboardShortcut Archive = new(KeyCombination.ControlShift("K"), "Archive");

    public KeyboardShortcutsTests() : base(services => services.AddKeyboardShortcuts())
    {
    }

    private KeyboardShortcuts Shortcuts => Services.GetRequiredService<KeyboardShortcuts>();

    [Fact]
    public async Task A_shortcut_a_page_registers_is_told_to_the_browser_runs_when_pressed_and_is_listed()
    {
        IRenderedComponent<KeyboardShortcutHost> host = Render<KeyboardShortcutHost>();
        IRenderedComponent<KeyboardShortcutList> list = Render<KeyboardShortcutList>();
        int archived = 0;

        using IDisposable registration = Shortcuts.Register(Archive, () => Task.FromResult(++archived));
        // Pressed takes the keys in their browser spelling and runs the registered handler, which
        // here counts one archive.
        await host.InvokeAsync(() => host.Instance.Pressed("Control+Shift+K"));

        Assert.Equal(1, archived);
        // setShortcuts gets the key spellings the browser should catch.
        host.WaitForAssertion(() => Assert.Contains("Control+Shift+K", (IEnumerable<string>)JSInterop.VerifyInvoke("setShortcuts").Arguments[0]!));
        list.WaitForAssertion(() => Assert.Contains("Archive", list.Find("dl.keyboard-shortcut-list").TextContent));
    }

    [Fact]
    public async Task The_same_keys_twice_on_a_page_or_the_framework_s_own_keys_are_refused_and_a_later_page_shadows_an_earlier()
    {
        string ran = "";
        using IDisposable first = Shortcuts.Register(Archive, () => Task.FromResult(ran = "first"));

        // The same keys again on the same page throw, even with other words.
        Assert.Throws<InvalidOperationException>(() => Shortcuts.Register(Archive with { Words = "Again" }, () => Task.CompletedTask));
        // Alt+Q is taken by the menu search, so it is refused as the framework's own.
        Assert.Throws<ArgumentException>(() => Shortcuts.Register(new(KeyCombination.Alt("Q"), "Quit"), () => Task.CompletedTask));

        // After a navigation the same keys may be registered again, and they answer in place of
        // the earlier page's keys.
        Services.GetRequiredService<NavigationManager>().NavigateTo("dialogue");
        IDisposable second = Shortcuts.Register(Archive with { Words = "Archive in the dialogue" }, () => Task.FromResult(ran = "second"));
        IRenderedComponent<KeyboardShortcutHost> host = Render<KeyboardShortcutHost>();

        await host.InvokeAsync(() => host.Instance.Pressed("Control+Shift+K"));
        Assert.Equal("second", ran);
        // Disposing the handle takes the later shortcut away, and the earlier one answers again.
        second.Dispose();
        await host.InvokeAsync(() => host.Instance.Pressed("Control+Shift+K"));
        Assert.Equal("first", ran);
    }
}
