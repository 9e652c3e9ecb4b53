using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;

namespace Misadex.Web.Components.Tables;

/// <summary>
/// The leading column of a table: the row's title, wrapping so its last word stays with what
/// follows it or set on one line where it truncates, with a line above it and a line of
/// supporting context below.
/// </summary>
public class LeadColumn<TItem> : RowListColumn<TItem>
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder) { }

    /// <summary>The row's title.</summary>
    [Parameter, EditorRequired]
    public Func<TItem, string> Title { get; set; } = default!;

    /// <summary>The values the lead sorts by: the title. The supporting context does not decide
    /// the order.</summary>
    internal override Func<TItem, object?>? OwnSortKey => item => Title(item);

    /// <summary>The lead's share of the room the columns divide, checked when it is set.</summary>
    [Parameter]
    public int Share { get; set; }

    /// <summary>
    /// Whether the title is set on one line and truncated where it does not fit. Off, the title
    /// wraps. A truncated title keeps the whole title in its text.
    /// </summary>
    [Parameter]
    public bool Truncate { get; set; }

    internal override bool IsLead => true;

    /// <summary>
    /// A lead column's share counts in the width split; every other kind has a share of 0.
    /// </summary>
    internal override int RoomShare => Share;

    /// <summary>The row's markers, inline after the title.</summary>
    [Parameter]
    public RenderFragment<TItem>? Markers { get; set; }

    /// <summary>A line shown above the title in its own size; nothing above the title where a
    /// row gives none.</summary>
    [Parameter]
    public Func<TItem, string?>? Above { get; set; }

    /// <summary>A second line of context below the title; nothing where a row gives none.</summary>
    [Parameter]
    public Func<TItem, string?>? Supporting { get; set; }

    /// <summary>
    /// The share is checked on every parameter set, before anything renders.
    /// </summary>
    protected override void OnParametersSet() => RoomShares.Refuse(Share);

    /// <summary>Where a row's title is a link, its address. Nothing, where a row's title is not
    /// a link: the title is set plain.</summary>
    [Parameter]
    public Func<TItem, string?>? Href { get; set; }

    /// <summary>Whether where a row's title is a link it opens in a new tab — a consequence the
    /// text carries, not a quiet rule.</summary>
    [Parameter]
    public bool OpensInNewTab { get; set; }

    /// <summary>The text the lead column holds in the table's total row: where a label is given,
    /// the lead column holds the total row with it. Null — the default — no total.</summary>
    [Parameter]
    public string? TotalLabel { get; set; }

    /// <summary>
    /// An empty title gives an empty title span, not an error.
    /// </summary>
    internal override RenderFragment Cell(TItem item) => LeadCell(item);

    /// <summary>The column's words for the table's filter: title, supporting context, and the
    /// line above.</summary>
    internal override IEnumerable<string> FilterTexts(TItem item) => [Title(item), Supporting?.Invoke(item), Above?.Invoke(item)];

    // Whether the row's title is a link that opens in the same tab.
    internal bool Follows(TItem item) => !OpensInNewTab && Href?.Invoke(item) is not null;

    /// <summary>
    /// An empty TotalLabel still makes a total row; only null gives none.
    /// </summary>
    internal override RenderFragment? TotalCell => TotalLabel is null ? null : __builder => { __builder.AddContent(0, TotalLabel); };

    private RenderFragment LeadCell(TItem item)
    {
        var href = Href?.Invoke(item);
        var title = Title(item);
        var supporting = Supporting?.Invoke(item);
        var above = Above?.Invoke(item);
        // The title's markup is built once, before the render fragment, so a render never splits
        // the title again.
        RenderFragment words = Truncate ? OneLine(title) : Words(title);
        return __builder =>
        {
            // A lead column's cell is the title, the line above it and the supporting
            // context below.
            __builder.OpenElement(1, "span");
            // The modifier class sets the whole cell up to truncate.
            __builder.AddAttribute(2, "class", Truncate ? "row-list__lead row-list__lead--truncates" : "row-list__lead");
            // The line above the title, in its own size.
            if (!string.IsNullOrWhiteSpace(above))
            {
                __builder.OpenElement(3, "span");
                __builder.AddAttribute(4, "class", "row-list__above");
                __builder.AddContent(5, above);
                __builder.CloseElement();
            }
            // The title's words and the markers share one title line.
            __builder.OpenElement(6, "span");
            __builder.AddAttribute(7, "class", "row-list__title-line");
            __builder.OpenElement(8, "span");
            __builder.AddAttribute(9, "class", "row-list__title");
            // A title is a link where the row gives an address; where it gives none, the title
            // is set plain.
            if (href is null)
            {
                __builder.AddContent(10, words);
            }
            else if (OpensInNewTab)
            {
                // A link that opens a new tab carries the new-tab icon.
                __builder.OpenElement(11, "a");
                __builder.AddAttribute(12, "href", href);
                __builder.AddAttribute(13, "target", "_blank");
                // noopener keeps the new tab from reaching this page through window.opener, and
                // noreferrer keeps the address from being sent on.
                __builder.AddAttribute(14, "rel", "noopener noreferrer");
                __builder.AddContent(15, words);
                __builder.OpenComponent<Icon>(16);
                __builder.AddComponentParameter(17, nameof(Icon.Glyph), Glyph.NewTab);
                __builder.CloseComponent();
                // The same consequence in words, for a reader who does not see the icon: the
                // icon is not the only cue.
                __builder.OpenElement(18, "span");
                // This text is hidden from view by its class but stays in the markup, so the
                // link's name still says it opens a new tab.
                __builder.AddAttribute(19, "class", "row-list__unseen");
                __builder.AddContent(20, " (");
                __builder.AddContent(21, Text["RowList.OpensInNewTab"]);
                __builder.AddContent(22, ")");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(23, "a");
                __builder.AddAttribute(24, "href", href);
                __builder.AddContent(25, words);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // The markers, inline after the title, wrapping with it.
            if (Markers is not null)
            {
                __builder.OpenElement(26, "span");
                __builder.AddAttribute(27, "class", "row-list__markers");
                // One space between the title and its markers.
                __builder.AddContent(28, " ");
                __builder.AddContent(29, Markers(item));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            if (!string.IsNullOrWhiteSpace(supporting))
            {
                __builder.OpenElement(30, "span");
                __builder.AddAttribute(31, "class", "row-list__supporting");
                __builder.AddContent(32, supporting);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        };
    }

    /// <summary>
    /// The title is split into three parts: the text before the last word; the last word without
    /// its final character; and that final character with any trailing whitespace. For example,
    /// "Sec. 13" becomes "Sec. ", "1" and "3".
    /// </summary>
    private static RenderFragment Words(string title)
    {
        // The trailing whitespace is left out when looking for the last word, so "Sec. 13  " still
        // finds "13".
        var wordsEnd = WordsEnd(title);
        var lastWord = LastWordStart(title, wordsEnd);
        // Hold the last whole character: a letter is never split from its combining marks.
        var lastLetter = wordsEnd <= lastWord ? wordsEnd : lastWord + System.Globalization.StringInfo.ParseCombiningCharacters(title[lastWord..wordsEnd]).Last();
        return __builder =>
        {
            // A title of one word has nothing before its last word, so no wrapping span is drawn.
            if (lastWord > 0)
            {
                __builder.OpenElement(33, "span");
                __builder.AddAttribute(34, "class", "row-list__title-wraps");
                __builder.AddContent(35, title[..lastWord]);
                __builder.CloseElement();
            }
            // If the last word has only one character, this span is empty and is left out.
            if (lastLetter > lastWord)
            {
                __builder.OpenElement(36, "span");
                __builder.AddAttribute(37, "class", "row-list__title-last");
                __builder.AddContent(38, title[lastWord..lastLetter]);
                __builder.CloseElement();
            }
            // The rest also holds any trailing whitespace, so the full title is always drawn, with
            // nothing dropped.
            __builder.AddContent(39, title[lastLetter..]);
        };
    }

    /// <summary>A title set on one line, truncated to fit, with the whole title held beside it
    /// for the truncation.</summary>
    private static RenderFragment OneLine(string title) =>
        __builder =>
        {
            __builder.OpenElement(40, "span");
            __builder.AddAttribute(41, "class", "row-list__text");
            __builder.AddContent(42, title);
            __builder.OpenElement(43, "span");
            __builder.AddAttribute(44, "class", "row-list__whole");
            // The copy is hidden from assistive technology, so a screen reader reads the title
            // once.
            __builder.AddAttribute(45, "aria-hidden", "true");
            __builder.AddContent(46, title);
            __builder.CloseElement();
            __builder.CloseElement();
        };

    /// <summary>The title's end without the whitespace a title set by code can carry.</summary>
    private static int WordsEnd(string title)
    {
        var end = title.Length;
        while (end > 0 && char.IsWhiteSpace(title[end - 1])) end--;
        return end;
    }

    /// <summary>
    /// This returns the index just after the last whitespace before end, or 0 where the title has
    /// no whitespace. An empty title gives 0.
    /// </summary>
    private static int LastWordStart(string title, int end)
    {
        for (var index = end - 1; index >= 0; index--)
            if (char.IsWhiteSpace(title[index])) return index + 1;
        return 0;
    }

    /// <summary>
    /// The localized text is used only for the spoken new-tab cue.
    /// </summary>
    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = default!;
}
