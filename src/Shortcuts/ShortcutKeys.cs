using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Shortcuts;

/// <summary>A keyboard key combination, drawn as its keys: one <c>&lt;kbd&gt;</c> each, with the modifiers shown by their localised names.</summary>
/// <remarks>
/// On Apple platforms the keys stand side by side; elsewhere a <c>+</c> joins them.
/// </remarks>
public sealed class ShortcutKeys : ComponentBase, IDisposable
{
    /// <summary>The combination to show.</summary>
    [Parameter, EditorRequired] public KeyCombination Keys { get; set; }

    /// <summary>When true, the keys are drawn compact, with the modifier names in a <c>data-modifiers</c> attribute.</summary>
    [Parameter] public bool Compact { get; set; }

    /// <summary>When true, only the modifier keys are rendered — no key.</summary>
    [Parameter] public bool ModifiersOnly { get; set; }

    private string ClassName => Compact
        ? "shortcut-keys shortcut-keys--compact"
        : "shortcut-keys";

    private string ModifierNames => Keys.ModifierNames;

    [Inject] private IServiceProvider Services { get; set; }
    /// <summary>
    /// Without a registered KeyboardShortcuts this is false, so the keys show with PC names and a
    /// plus between them.
    /// </summary>
    private bool OnApple => shortcuts?.OnApplePlatform ?? false;

    protected override void OnInitialized()
    {
        // GetService rather than a required injection, so the component still renders in a host
        // that registers no KeyboardShortcuts.
        shortcuts = Services.GetService<KeyboardShortcuts>();

        if (shortcuts is not null)
            shortcuts.Changed += PlatformMayHaveChanged;
    }

    protected override void OnParametersSet()
    {
        // KeyCombination is a value type whose default is not a given combination; this catches a
        // missing or default Keys early rather than drawing an empty kbd.
        if (!Keys.IsGiven)
            throw new InvalidOperationException(
                $"{nameof(ShortcutKeys)} shows a combination of keys: give it {nameof(Keys)}.");
    }

    /// <summary>
    /// Changed may fire off the renderer's thread, so the redraw is marshalled through InvokeAsync.
    /// </summary>
    private void PlatformMayHaveChanged() =>
        InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // Unsubscribe so the shared KeyboardShortcuts does not keep this component alive after it
        // is removed.
        if (shortcuts != null)
            shortcuts.Changed -= PlatformMayHaveChanged;
    }

    // Null where no KeyboardShortcuts is registered; the keys then show as they do on a PC.
    private KeyboardShortcuts shortcuts;

    private IEnumerable<Part> Parts
    {
        get
        {
            // Apple platforms have their own resources for the modifiers.
            string platform = OnApple
                ? "Shortcuts.Apple."
                : "Shortcuts.";

            // Joined is true for every part but the first, so a plus goes between parts and never
            // before the first one.
            bool first = true;

            foreach ((KeyModifiers flag, string name) in Order)
            {
                // Modifiers follow Order, not the order they were set in: Control, Alt, Shift,
                // Meta. Control with Shift gives two parts, Control then Shift.
                if (Keys.Modifiers.HasFlag(flag))
                {
                    yield return new(platform + name, null, !first);
                    first = false;
                }
            }

            // With ModifiersOnly the key is left out, and an empty Modifiers then draws an outer
            // kbd with nothing inside.
            if (ModifiersOnly)
                yield break;

            // A plus key is drawn from its localised resource, so it cannot be mistaken for the
            // plus that joins keys.
            yield return Keys.Key == "+"
                ? new("Shortcuts.Plus", null, !first)
                : new(null, Keys.Key, !first);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "kbd");
        __builder.AddAttribute(1, "class", ClassName);
        // A null value leaves the attribute out, so it is written only when Compact is set.
        __builder.AddAttribute(2, "data-modifiers", Compact ? ModifierNames : null);
        foreach (var part in Parts)
        {
            // Joined parts get a visible plus only off Apple platforms; on Apple the keys stand
            // side by side.
            if (part.Joined && !OnApple)
            {
                __builder.AddMarkupContent(3, "<span class=\"shortcut-keys__join\">+</span>");
            }
            __builder.OpenElement(4, "kbd");
            __builder.AddContent(5, part.Resource is null ? part.Key : Text[part.Resource]);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; }

    // The order the modifiers appear in, whatever the order they were given in.
    private static readonly (KeyModifiers Flag, string Name)[] Order =
    [
        (KeyModifiers.Control, "Control"),
        (KeyModifiers.Alt,     "Alt"),
        (KeyModifiers.Shift,   "Shift"),
        (KeyModifiers.Meta,    "Meta")
    ];
    /// <summary>
    /// Exactly one of Resource and Key is set: Resource names a localised text, and Key is the raw
    /// key shown when Resource is null.
    /// </summary>
    private sealed record Part(string Resource, string Key, bool Joined);

}
