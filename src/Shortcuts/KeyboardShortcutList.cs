/*
 * Renders the shortcuts that the injected KeyboardShortcuts service lists, and draws again when
 * that service raises Changed. When both page and everywhere shortcuts are present, each set gets
 * its own group with a heading paragraph, and that heading's id labels the group's definition
 * list. When only one set is present, one unlabelled list is drawn, and when nothing is listed a
 * localised "none" paragraph is drawn instead. Each instance numbers its ids so that several lists
 * on one page never share an id.
 */
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Shortcuts;

/// <summary>The shortcuts that are working where you are right now, with their keys, as a definition list.</summary>
/// <remarks>
/// It draws again whenever <see cref="KeyboardShortcuts.Changed"/> fires, as shortcuts
/// come and go with the page you're on.
/// </remarks>
public class KeyboardShortcutList : ComponentBase, IDisposable
{
    /// <summary>
    /// Changed can be raised outside the renderer's context, so the handler goes through
    /// InvokeAsync before calling StateHasChanged.
    /// </summary>
    protected override void OnInitialized() => Shortcuts.Changed += ShortcutsChanged;
    private void ShortcutsChanged() => InvokeAsync(StateHasChanged);
    public void Dispose() => Shortcuts.Changed -= ShortcutsChanged;
    /// <summary>
    /// Every instance takes the next value of one static counter, so the first list gets 1, the
    /// second 2, and two lists created at once never get the same number.
    /// </summary>
    private readonly long number = Interlocked.Increment(ref last);
    private static long last;

    /// <summary>
    /// With number 3, the ids are "misadex-shortcuts-page-3" and "misadex-shortcuts-everywhere-3".
    /// </summary>
    private string PageId => $"misadex-shortcuts-page-{number}";
    private string EverywhereId => $"misadex-shortcuts-everywhere-{number}";
    [Inject] private IStringLocalizer<ComponentText> Text { get; set; }
    [Inject] private KeyboardShortcuts Shortcuts { get; set; }
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // A null Listed and an empty one both fall through to the "none" paragraph.
        if (Shortcuts.Listed is { Count: > 0 } lines)
        {
            List<ListedShortcut> page = [.. lines.Where(line => line.Reach == ShortcutReach.Page)];
            List<ListedShortcut> everywhere = [.. lines.Where(line => line.Reach == ShortcutReach.Everywhere)];

            // Headings are drawn only when both reaches appear; if one set is empty, all lines are
            // drawn as a single list.
            if (page.Count == 0 || everywhere.Count == 0)
            {
                // A null heading leaves out the aria-labelledby attribute, because Blazor does not
                // write an attribute whose value is null.
                __builder.AddContent(0, Lines(lines, null));
            }
            else
            {
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "class", "keyboard-shortcut-list__group");
                __builder.OpenElement(3, "p");
                __builder.AddAttribute(4, "class", "keyboard-shortcut-list__heading");
                __builder.AddAttribute(5, "id", PageId);
                __builder.AddContent(6, Text["Shortcuts.Page"]);
                __builder.CloseElement();
                __builder.AddMarkupContent(7, "\n            ");
                __builder.AddContent(8, Lines(page, PageId));
                __builder.CloseElement();
                __builder.AddMarkupContent(9, "\n        ");
                __builder.OpenElement(10, "div");
                __builder.AddAttribute(11, "class", "keyboard-shortcut-list__group");
                __builder.OpenElement(12, "p");
                __builder.AddAttribute(13, "class", "keyboard-shortcut-list__heading");
                __builder.AddAttribute(14, "id", EverywhereId);
                __builder.AddContent(15, Text["Shortcuts.Everywhere"]);
                __builder.CloseElement();
                __builder.AddMarkupContent(16, "\n            ");
                __builder.AddContent(17, Lines(everywhere, EverywhereId));
                __builder.CloseElement();
            }
        }
        else
        {
            __builder.OpenElement(18, "p");
            __builder.AddAttribute(19, "class", "keyboard-shortcut-list__none");
            __builder.AddContent(20, Text["Shortcuts.None"]);
            __builder.CloseElement();
        }
    }

    // One set of shortcuts as a definition list: the words, then each key combination
    // as a <ShortcutKeys>, with an "or" between two combinations that do one thing.
    private RenderFragment Lines(IReadOnlyList<ListedShortcut> lines, string heading) => __builder2 =>
    {
        // The same builder sequence numbers are reused for each group, since every group is a
        // separate fragment call.
        __builder2.OpenElement(21, "dl");
        __builder2.AddAttribute(22, "class", "keyboard-shortcut-list");
        __builder2.AddAttribute(23, "aria-labelledby", heading);
        foreach (var shortcut in lines)
        {
            __builder2.OpenElement(24, "div");
            __builder2.AddAttribute(25, "class", "keyboard-shortcut-list__entry");
            // Keying each entry by its record lets the renderer match entries across renders as
            // shortcuts come and go, rather than matching them by position.
            __builder2.SetKey(shortcut);
            __builder2.OpenElement(26, "dt");
            __builder2.AddAttribute(27, "class", "keyboard-shortcut-list__words");
            __builder2.AddContent(28, shortcut.Words);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(29, "\n                    ");
            __builder2.OpenElement(30, "dd");
            __builder2.AddAttribute(31, "class", "keyboard-shortcut-list__keys");
            // A shortcut with three combinations renders keys, "or", keys, "or", keys, so the
            // separator goes before every combination but the first.
            for (var index = 0; index < shortcut.Keys.Count; index++)
            {
                if (index > 0)
                {
                    __builder2.OpenElement(32, "span");
                    __builder2.AddAttribute(33, "class", "keyboard-shortcut-list__or");
                    __builder2.AddContent(34, Text["Shortcuts.Or"]);
                    __builder2.CloseElement();
                }
                __builder2.OpenComponent<ShortcutKeys>(35);
                __builder2.AddComponentParameter(36, "Keys", shortcut.Keys[index]);
                __builder2.CloseComponent();
            }
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
        __builder2.CloseElement();
    };
}
