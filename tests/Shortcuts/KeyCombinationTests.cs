/*
 * Checks how a key combination is spelt for the browser, which combinations are refused, and which
 * work while typing.
 */
using Misadex.Web.Components.Shortcuts;

namespace Misadex.Tests.Shortcuts;

public sealed class KeyCombinationTests
{
    [Fact]
    public void A_key_is_read_in_the_form_the_browser_spells_it()
    {
        // The letter is upper-cased; f3 becomes F3, enter becomes Enter, and + is spelt Plus.
        Assert.Equal("Control+Shift+K", KeyCombination.ControlShift("k").AriaKeyShortcuts);
        Assert.Equal("F3", new KeyCombination(KeyModifiers.None, "f3").AriaKeyShortcuts);
        Assert.Equal("Alt+Enter", KeyCombination.Alt("enter").AriaKeyShortcuts);
        Assert.Equal("Alt+Plus", KeyCombination.Alt("+").AriaKeyShortcuts);
        // Two combinations are equal whatever the case of the letter.
        Assert.Equal(KeyCombination.Control("q"), KeyCombination.Control("Q"));
    }

    [Fact]
    public void A_key_that_is_no_key_or_belongs_to_the_browser_is_refused()
    {
        // Refused below, each with ArgumentException: F13, the padded F05, Tab, Shift+Enter,
        // Alt+Shift+!, Control+T and Meta+=.
        Assert.Throws<ArgumentException>(() => new KeyCombination(KeyModifiers.None, "F13"));
        Assert.Throws<ArgumentException>(() => new KeyCombination(KeyModifiers.None, "F05"));
        Assert.Throws<ArgumentException>(() => new KeyCombination(KeyModifiers.None, "Tab"));
        Assert.Throws<ArgumentException>(() => new KeyCombination(KeyModifiers.Shift, "Enter"));
        Assert.Throws<ArgumentException>(() => KeyCombination.AltShift("!"));
        Assert.Throws<ArgumentException>(() => KeyCombination.Control("t"));
        Assert.Throws<ArgumentException>(() => new KeyCombination(KeyModifiers.Meta, "="));
    }

    [Fact]
    public void Only_a_held_modifier_or_a_function_key_works_while_typing()
    {
        Assert.True(KeyCombination.Alt("F").WorksWhileTyping);
        Assert.True(new KeyCombination(KeyModifiers.None, "F4").WorksWhileTyping);
        // Shift with a letter is not taken while typing, where it writes a capital.
        Assert.False(new KeyCombination(KeyModifiers.Shift, "K").WorksWhileTyping);
    }
}
