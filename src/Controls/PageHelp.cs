using Misadex.Web.Components.Dialogues;
using Microsoft.AspNetCore.Components;
namespace Misadex.Web.Components.Controls;

#nullable enable
// A page's own help, held for the dialogue that opens when a reader asks for it.
//
// The page's header holds its heading, help and article here. Only the owner may let go - a scaffold
// between two pages disposes the older header after the new one has claimed, and a let that did not
// check would take the newer page's help away instead of doing nothing.
public sealed class PageHelp
{
    private DialogueService dialogues;
    private object? owner;
    private string? heading;
    private RenderFragment? help;
    private string? article;

    public PageHelp(DialogueService dialogues) => this.dialogues = dialogues;

    /// <summary>
    /// The latest header to hold always wins, so the page being shown replaces whatever was held
    /// before.
    /// </summary>
    internal void Hold(object header, string? pageHeading, RenderFragment? pageHelp, string? pageArticle)
    {
        owner = header;
        heading = pageHeading;
        help = pageHelp;
        article = pageArticle;
    }

    internal void Let(object header)
    {
        // A header that no longer owns the help lets go of nothing, so an older page disposed late
        // cannot clear the newer page's help.
        if (!ReferenceEquals(owner, header)) return;
        owner = null;
        heading = null;
        help = null;
        article = null;
    }

    // The dialogue, on the held content; atShortcuts opens it at the keyboard shortcuts.
    public Task ShowAsync(bool atShortcuts = false) =>
        dialogues.ShowAsync<PageHelpView>(new Dictionary<string, object?>
        {
            ["Heading"] = heading,
            ["Help"] = help,
            ["Article"] = article,
            ["AtShortcuts"] = atShortcuts,
        });
}
