using System.Collections.Generic;
using Misadex.Web.Components.Shortcuts;

namespace Misadex.Web.Components.Controls;

/// <summary>
/// What a <see cref="CommandBar"/> shows of the shortcuts its commands carry.
/// </summary>
/// <remarks>
/// The bar does not touch the <see cref="KeyboardShortcuts"/> registry: the behaviour stays with each
/// command's own registration, so a shortcut works whether or not anything draws it, and the bar is
/// presentation.
/// </remarks>
internal sealed class CommandBarScope
{
    /// <summary>
    /// Keyed by the command object itself, so one command holds at most one shortcut.
    /// </summary>
    private readonly Dictionary<object, KeyboardShortcut> shortcuts = new();

    /// <summary>
    /// Raised when what the bar holds changes. A command's registration does not render, so the bar has
    /// to be told.
    /// </summary>
    public event Action? Changed;

    /// <summary>
    /// The bar's shortcuts in any order at all.
    /// </summary>
    public IReadOnlyCollection<KeyboardShortcut> Shortcuts => this.shortcuts.Values;

    /// <summary>
    /// A command that carries a shortcut, and the shortcut.
    /// </summary>
    /// <param name="control">The command.</param>
    /// <param name="shortcut">What it carries.</param>
    public void Holds(object control, KeyboardShortcut shortcut)
    {
        // Repeating the same shortcut raises nothing, so a bar re-rendering on Changed cannot loop
        // through its buttons re-registering.
        if (this.shortcuts.TryGetValue(control, out var held) && Equals(held, shortcut))
        {
            return;
        }

        this.shortcuts[control] = shortcut;
        this.Changed?.Invoke();
    }

    /// <summary>
    /// A command whose shortcut is gone — its registration was disposed, to be re-made with another.
    /// </summary>
    public void Lets(object control)
    {
        // Only an actual removal raises Changed, so Lets on a command without a shortcut, as on
        // each re-registration, is quiet.
        if (this.shortcuts.Remove(control))
        {
            this.Changed?.Invoke();
        }
    }
}
