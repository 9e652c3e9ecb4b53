/*
 * Checks the Button component: its class from its kind, how a disabled reason keeps it focusable
 * yet refuses clicks, outright disabling, and pressing it by a keyboard shortcut through
 * KeyboardShortcutHost. Clicks and shortcuts both land in one counter.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Misadex.Web.Components;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Shortcuts;

namespace Misadex.Tests.Controls;

public sealed class ButtonTests : PageContext
{
    private int presses;

    /// <summary>
    /// Registers the keyboard shortcut services that the host and the shortcut test need.
    /// </summary>
    public ButtonTests() : base(services => services.AddKeyboardShortcuts())
    {
    }

    /// <summary>
    /// Passed as an unmatched onclick attribute so that it lands on the button element itself.
    /// </summary>
    private EventCallback<MouseEventArgs> Press => EventCallback.Factory.Create<MouseEventArgs>(this, () => presses++);

    [Fact]
    public void A_button_is_drawn_in_its_kind_and_pressed_by_a_click()
    {
        IRenderedComponent<Button> button = Render<Button>(parameters => parameters
            .Add(p => p.Kind, ButtonKind.Destructive)
            .Add(p => p.ChildContent, "Delete")
            .AddUnmatched("onclick", Press));

        button.Find("button").Click();

        // The class is the base class plus one named after the kind.
        Assert.Equal("misadex-btn misadex-btn--destructive", button.Find("button").ClassName);
        Assert.Equal(1, presses);
    }

    [Fact]
    public void A_button_with_a_reason_says_why_stays_focusable_and_refuses_its_click()
    {
        IRenderedComponent<Button> button = Render<Button>(parameters => parameters
            .Add(p => p.Kind, ButtonKind.Primary)
            .Add(p => p.DisabledReason, "Nothing has changed.")
            .Add(p => p.ChildContent, "Save")
            .AddUnmatched("onclick", Press));

        var element = button.Find("button");
        // aria-disabled instead of the disabled attribute keeps the button reachable by keyboard.
        Assert.Equal("true", element.GetAttribute("aria-disabled"));
        Assert.False(element.HasAttribute("disabled"));
        // The reason is in an element whose id the button names in aria-describedby.
        Assert.Equal("Nothing has changed.", button.Find("#" + element.GetAttribute("aria-describedby")).TextContent);
        // The click handler is taken off, so bUnit finds none to invoke.
        Assert.Throws<MissingEventHandlerException>(() => element.Click());
        Assert.Equal(0, presses);
    }

    [Fact]
    public void A_disabled_button_without_a_reason_is_disabled_outright()
    {
        IRenderedComponent<Button> button = Render<Button>(parameters => parameters
            .Add(p => p.Kind, ButtonKind.Primary)
            .Add(p => p.Disabled, true)
            .Add(p => p.ChildContent, "Save"));

        // With no reason to show there is nothing to describe, so the real disabled attribute is
        // used.
        Assert.True(button.Find("button").HasAttribute("disabled"));
    }

    [Fact]
    public void A_shortcut_presses_the_button_and_no_longer_once_it_is_unavailable()
    {
        var shortcut = new KeyboardShortcut(KeyCombination.AltShift("N"), "New entry");
        IRenderedComponent<KeyboardShortcutHost> host = Render<KeyboardShortcutHost>();
        IRenderedComponent<Button> button = Render<Button>(parameters => parameters
            .Add(p => p.Kind, ButtonKind.Secondary)
            .Add(p => p.Shortcut, shortcut)
            .Add(p => p.ChildContent, "New")
            .AddUnmatched("onclick", Press));

        // The host is told which keys were pressed by their aria-keyshortcuts text, on the
        // renderer's dispatcher.
        host.InvokeAsync(() => host.Instance.Pressed(shortcut.Keys.AriaKeyShortcuts));
        button.Render(parameters => parameters.Add(p => p.DisabledReason, "Not now."));
        // After the reason is set the same keys press nothing, so the count stays at 1.
        host.InvokeAsync(() => host.Instance.Pressed(shortcut.Keys.AriaKeyShortcuts));

        Assert.Equal(1, presses);
        // The button advertises its shortcut to assistive technology.
        Assert.Equal(shortcut.Keys.AriaKeyShortcuts, button.Find("button").GetAttribute("aria-keyshortcuts"));
    }
}
