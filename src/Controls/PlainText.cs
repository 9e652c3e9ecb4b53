using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Controls;

/// <summary>
/// Text rendered with URL-shaped runs as links (../design-language.html §"The definition").
/// History's remarks carry Git messages that may name a URL, so the trail uses this instead
/// of <see cref="MarkupString"/> — which neither decodes the message's own entities nor
/// gives a link its forced opening and its stated destination (../design-language.html §"Links": a
/// link's words must say where it leads, so a hyperlink opens in a new tab).
/// </summary>
public sealed class PlainText : ComponentBase
{
    /// <summary>
    /// A counter shared across all instances; Interlocked gives each instance its own id even when
    /// instances are created on different threads.
    /// </summary>
    private static int lastId;

    /// <summary>
    /// Whether quoted lines are drawn muted.
    /// </summary>
    [Parameter]
    public bool MutesQuotes { get; set; } = true;

    /// <summary>
    /// The text to read — plain text (the trail's captions and Git messages).
    /// </summary>
    [Parameter]
    [EditorRequired]
    public string? Text { get; set; }
    /// <summary>
    /// The rules by which runs of the text become links. None by default.
    /// </summary>
    [Parameter]
    public IReadOnlyList<TextLinkRule>? LinkRules { get; set; }

    /// <summary>
    /// The most lines to show before the lift is offered: a text
    /// that runs past this shows its first lines and a button that shows them all. Null — and
    /// any text that fits — shows whole, no lift.
    /// </summary>
    [Parameter]
    public int? MaxLines { get; set; }

    // The lines the link pass groups from <see cref="Text"/> (<see cref="TextLinks.Lines"/>):
    // reparsed only when the words or the rules behind them actually change.
    private string? linesOf;
    /// <summary>
    /// The rules are compared by reference, so a caller that builds a new list of the same rules on
    /// every render reparses the text each time.
    /// </summary>
    private IReadOnlyList<TextLinkRule>? linesBy;
    /// <summary>
    /// Empty until the first parameter set, so a render before it shows nothing and has no lift.
    /// </summary>
    private IReadOnlyList<TextLine> lines = Array.Empty<TextLine>();

    // Its own body's id, so the lift's control names what it lifts.
    private string BodyId { get; } = $"plain-text-{Interlocked.Increment(ref lastId)}";

    /// <summary>
    /// Supplies the lift's labels and the spoken words for a link that opens in a new tab.
    /// </summary>
    [Inject] private IStringLocalizer<ComponentText> Localizer { get; set; } = default!;

    // Whether the lift has been pressed: past it, every line stands.
    private bool showsAll;

    /// <summary>
    /// Every line, not just those shown, so the "show all" label states the whole count.
    /// </summary>
    private IReadOnlyList<TextLine> AllLines => lines;
    /// <summary>
    /// A lift is offered only when the text runs past the cap, so text that exactly fits shows
    /// whole without one.
    /// </summary>
    private bool IsCapped => MaxLines is { } capped && lines.Count > capped;

    /// <summary>
    /// For example, with MaxLines 3 and 10 lines, three lines are shown until the lift is pressed,
    /// and all ten after.
    /// </summary>
    private IEnumerable<TextLine> ShownLines =>
        IsCapped && !showsAll ? lines.Take(MaxLines!.Value) : lines;

    /// <summary>
    /// Text is reparsed only when it changes, and the cap is checked on every parameter set.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Zero or a negative cap throws; null means no cap at all.
        if (MaxLines is { } capped && capped < 1)
        {
            // A lift that showed nothing ahead of "show all" asked a question
            // it could not answer.
            throw new InvalidOperationException(
                $"A PlainText's MaxLines is how many lines it shows before Show all: at least one, not {MaxLines}.");
        }

        // Comparing by reference avoids comparing the text's contents on each render, at the cost
        // of reparsing equal text given as a different string instance.
        if (!ReferenceEquals(linesOf, Text) || !ReferenceEquals(linesBy, LinkRules))
        {
            linesOf = Text;
            linesBy = LinkRules;
            lines = TextLinks.Lines(Text, LinkRules);
        }
    }

    /// <summary>
    /// showsAll is kept when the text changes, so a lifted text stays open for new words.
    /// </summary>
    private void ToggleAll() => showsAll = !showsAll;

    private RenderFragment Body => __builder =>
    {
        // Every line reuses the same sequence numbers in the loop; the diff matches them by
        // position, which suits content that is redrawn in order.
        var first = true;

        foreach (var line in ShownLines)
        {
            // A newline ahead of every line but the first — rendered markup white-space
            // collapses, and a remark's own newlines are all it has.
            if (!first)
            {
                // This is added as text rather than markup; it breaks the line only where the
                // plain-text style keeps whitespace.
                __builder.AddContent(0, "\n");
            }

            first = false;

            __builder.OpenElement(1, "span");
            __builder.AddAttribute(2, "class", line.IsQuoted && MutesQuotes ? "plain-text__line plain-text__line--quoted" : "plain-text__line");

            foreach (var piece in line.Pieces)
            {
                Piece(__builder, piece);
            }

            __builder.CloseElement();
        }
    };

    private void Piece(RenderTreeBuilder builder, TextPiece piece)
    {
        if (piece.Href is null)
        {
            // Non-link text goes in as content, which Blazor encodes, so markup in a message is
            // shown as text rather than run.
            builder.AddContent(10, piece.Text);
            return;
        }

        builder.OpenElement(11, "a");
        builder.AddAttribute(12, "href", piece.Href);

        if (piece.OpensInNewTab)
        {
            builder.AddAttribute(13, "target", "_blank");
            // noopener keeps the new tab from reaching this page through window.opener; noreferrer
            // keeps this address out of the request.
            builder.AddAttribute(14, "rel", "noopener noreferrer");
        }

        // A link shows its stated words where there are any, and otherwise the matched text
        // itself.
        builder.AddContent(15, piece.Words ?? piece.Text);

        if (piece.OpensInNewTab)
        {
            // A link that opens elsewhere says so: a glyph beside the words, and
            // "(opens in a new tab)" for a reader who hears the page, which the
            // ".plain-text__unseen" class keeps off the printed page (print.css).
            builder.OpenComponent<Icon>(16);
            // The glyph is given no text of its own, so the words in the following span are what
            // is announced.
            builder.AddComponentParameter(17, nameof(Icon.Glyph), Glyph.NewTab);
            builder.CloseComponent();
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "plain-text__unseen");
            builder.AddContent(20, $" ({Localizer["PlainText.OpensInNewTab"]})");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "plain-text");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "plain-text__body");
        __builder.AddAttribute(4, "id", BodyId);
        __builder.AddContent(5, Body);
        __builder.CloseElement();

        if (IsCapped)
        {
            // The lift: shows every line, or the first ones again.
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "plain-text__more");
            __builder.OpenComponent<Button>(8);
            // Parameters are named by string, so a rename on Button is not caught by the compiler;
            // type, aria-* and onclick need Button to take unmatched attributes.
            __builder.AddComponentParameter(9, "Kind", (ButtonKind?)ButtonKind.Neutral);
            __builder.AddComponentParameter(10, "Glyph", (Glyph?)(showsAll ? Glyph.ShowLess : Glyph.ShowAll));
            __builder.AddComponentParameter(11, "type", "button");
            __builder.AddComponentParameter(12, "aria-expanded", showsAll ? "true" : "false");
            __builder.AddComponentParameter(13, "aria-controls", BodyId);
            __builder.AddComponentParameter(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAll));
            __builder.AddAttribute(15, "ChildContent", (RenderFragment)(label =>
                label.AddContent(16, (string)(showsAll ? Localizer["PlainText.ShowLess"] : Localizer["PlainText.ShowAll", AllLines.Count]))));
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }
}
