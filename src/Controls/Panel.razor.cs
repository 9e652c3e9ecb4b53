using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Controls;

/// <summary>
/// A section of a page: a heading that names what it contains, a level of heading in step
/// with the page's own, and the section itself, set between rules (Design §7).
///
/// A panel takes the level of its own heading — <see cref="Level"/> — rather than a rank
/// from the sections around it, so a page keeps one heading order however its sections are
/// nested, and whichever of them may be folded (Design §7.5).
/// </summary>
public sealed class Panel : ComponentBase, IListFilterPlace
{
    /// <summary>
    /// The name of the cascading flag the panel gives its <see cref="Summary"/>, so what the
    /// summary holds can tell that it stands in a folded panel's place.
    /// </summary>
    internal const string SummaryName = "Misadex.Panel.Summary";

    /// <summary>
    /// How long the words leave under their rule after the panel began to close — long enough
    /// that the closing words are gone as the rule retreats.
    /// </summary>
    internal static readonly TimeSpan InfoLeaves = TimeSpan.FromMilliseconds(220);

    /// <summary>The panel's headings between <see cref="HighestLevel"/> and <see cref="LowestLevel"/>.</summary>
    private const int HighestLevel = 2, LowestLevel = 6;

    /// <summary>The filter a list set in the panel, waiting until the panel finds its place (146, B1).</summary>
    private RenderFragment? filter;

    /// <summary>The list that set it — only that list may withdraw it, <see cref="IListFilterPlace.Withdraw"/> (146, B2).</summary>
    private object? filterOwner;

    /// <summary>The filter's place when the panel has no header: above the section.</summary>
    private ListFilterSlot? boardSlot;

    /// <summary>The filter's place in the panel's header, after its criteria where it has any.</summary>
    private ListFilterSlot? headerSlot;

    /// <summary>
    /// Counts presses of the definition's button, so a delayed close can tell whether another press
    /// came after it.
    /// </summary>
    private int infoPresses;

    /// <summary>
    /// The definition is leaving under its rule: the closing words still stand for the instant
    /// the rule is folding up above them, and then retreat with it (../edit-motion.html §1).
    /// </summary>
    private bool infoLeaving;

    /// <summary>Whether the definition is unfolded under its rule.</summary>
    private bool infoOpen;

    /// <summary>Whether the panel has taken its folded state from <see cref="Folded"/> yet.</summary>
    private bool foldedGiven;

    /// <summary>Whether the panel is folded away: the caller's value, or the panel's own while there is no caller to close it.</summary>
    private bool folded;

    /// <summary>
    /// The heading (<see cref="Level"/>, the sections' <see cref="Title"/>). The highest level
    /// is two: a page is not read outside a shell, so nothing outranks its one heading (Design
    /// §7.4); the lowest is six, the last Design §7 gives a heading.
    /// </summary>
    [Parameter]
    public int Level { get; set; }

    /// <summary>
    /// The section's heading — a name, in <see cref="Level"/>'s heading (Design §7). It also
    /// names the panel's definition.
    /// </summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>
    /// The mark that stands ahead of the <see cref="Title"/> (Design §7 permits a small
    /// accompanying icon). Drawn <b>beside</b> the title — never inside the
    /// heading's words — and bare of text, so the title still says what the section is.
    /// </summary>
    [Parameter]
    public Glyph? Glyph { get; set; }

    /// <summary>The sections a panel gathers: fields, or whatever a page puts in one.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// What the panel leaves at its end: the commands on the section (Design §7). It is not
    /// drawn while the panel is folded or busy.
    /// </summary>
    [Parameter]
    public RenderFragment? Footer { get; set; }

    /// <summary>
    /// The note that introduces the panel, in the mood of the words Design §7 gives: what it
    /// groups, and what holds across its items as a whole. It lives in the panel's header.
    /// </summary>
    [Parameter]
    public string? Note { get; set; }

    /// <summary>
    /// The count the panel states beside its title, once. Null, or a count that
    /// is not above zero, writes nothing.
    /// </summary>
    [Parameter]
    public int? Count { get; set; }

    /// <summary>
    /// Whether the panel is <b>mid-mutation</b> and its body may not be read
    /// (../edit-accessibility.html §2, §3): the section is marked busy, its body is replaced by
    /// <see cref="BusyState.Block"/>, its footer is left out, and its state is voiced through
    /// <see cref="BusyState.LiveRegion"/>, which also speaks while the panel is folded.
    /// </summary>
    [Parameter]
    public bool Busy { get; set; }

    /// <summary>The tone the panel marks: none (<see cref="PanelTone.Neutral"/>), or one of the others its colour and mark carry.</summary>
    [Parameter]
    public PanelTone Tone { get; set; }

    /// <summary>
    /// The words the tone's mark carries beside the heading (Design §7.3), so the tone is said
    /// and not only coloured. A toned panel needs them.
    /// </summary>
    [Parameter]
    public string? ToneWords { get; set; }

    /// <summary>
    /// Whether the panel may be folded away — no fold control is drawn where false. A
    /// page's section a caller closes keeps the caller's <see cref="Folded"/> in step with
    /// its own <c>folded</c> through <see cref="FoldedChanged"/>, and a panel with no caller
    /// keeps its own.
    /// </summary>
    [Parameter]
    public bool Foldable { get; set; }

    /// <summary>
    /// Whether the panel is folded away — its body and footer removed from the output, its
    /// <see cref="Summary"/> shown in their place, and only its header still present (Design
    /// §7.5). A caller that does not bind <see cref="FoldedChanged"/> has it read on first
    /// render only, and the panel keeps its own state after that.
    /// </summary>
    [Parameter]
    public bool Folded { get; set; }

    /// <summary>Fires after the panel's user folds or unfolds it.</summary>
    [Parameter]
    public EventCallback<bool> FoldedChanged { get; set; }

    /// <summary>
    /// What is shown in place of the <see cref="ChildContent"/> while the panel is folded
    /// (Design §7.5): the section's content is removed from the page, so whatever the reader
    /// needs of it is said here. Only a panel that can fold takes one; it is given the
    /// cascading flag named <see cref="SummaryName"/>.
    /// </summary>
    [Parameter]
    public RenderFragment? Summary { get; set; }

    /// <summary>
    /// What the panel defines, for a reader who needs a word defined — opened by a button in
    /// the header, beside the title, and shown under the header until the button is pressed
    /// again. While it stands, the panel's body, footer and summary are inert.
    /// </summary>
    [Parameter]
    public RenderFragment? Info { get; set; }

    /// <summary>
    /// Commands on this panel's list, shown in its header beside the title.
    /// </summary>
    [Parameter]
    public RenderFragment? HeaderActions { get; set; }

    /// <summary>
    /// The search fields the panel states about its list, shown in its header
    /// beside the title, with the list's filter after them.
    /// </summary>
    [Parameter]
    public RenderFragment? Criteria { get; set; }

    /// <summary>
    /// Supplies the definition's label, which is formatted with the panel's title.
    /// </summary>
    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = default!;

    /// <summary>The panel offers itself as the place where a list inside it sets its filter.</summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The panel cascades itself with IsFixed set, so descendants take it once and are not
        // re-rendered when it changes; filter changes reach the page through the slots' Refresh
        // instead.
        __builder.OpenComponent<CascadingValue<IListFilterPlace>>(0);
        __builder.AddComponentParameter(1, nameof(CascadingValue<IListFilterPlace>.Value), this);
        __builder.AddComponentParameter(2, nameof(CascadingValue<IListFilterPlace>.IsFixed), true);
        __builder.AddAttribute(3, nameof(CascadingValue<IListFilterPlace>.ChildContent), (RenderFragment)ProvidedContent);
        __builder.CloseComponent();
    }

    /// <summary>
    /// The panel's section: a heading that names what the grouping is, the page's own level
    /// and no lower (Design §7), then the body and footer, or the summary when folded (§7.5),
    /// the definition when it stands, and the busy state's voice.
    /// </summary>
    private void ProvidedContent(RenderTreeBuilder __builder)
    {
        // The header test is made once per render, so exactly one of the two filter slots exists
        // at a time: the board's without a header, the header's with one.
        if (!HasHeader)
        {
            // No header: the filter's place stands above the section.
            __builder.AddContent(4, FilterSlot(inHeader: false));
        }

        __builder.OpenElement(5, "section");
        __builder.AddAttribute(6, "class", Classes);
        // A null value leaves the attribute out entirely, so a panel that is not busy carries no
        // aria-busy at all.
        __builder.AddAttribute(7, "aria-busy", Busy ? "true" : null);

        if (HasHeader)
        {
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "panel__header");
            if (HasTitle)
            {
                // The heading is rendered only with a title, and OnParametersSet has already
                // refused a fold, tone, count, Info, actions or criteria on an untitled panel, so
                // none of them can lose their place here.
                __builder.AddContent(10, (RenderFragment)TitleHeading);
            }

            if (HeaderActions is not null)
            {
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "class", "panel__header-actions");
                __builder.AddContent(13, HeaderActions);
                __builder.CloseElement();
            }
            if (HasNote)
            {
                __builder.OpenElement(14, "p");
                __builder.AddAttribute(15, "class", "panel__note");
                __builder.AddContent(16, Note);
                __builder.CloseElement();
            }

            if (Criteria is not null)
            {
                // The fields' own lane (`.panel__criteria`), with the list's filter after them.
                __builder.OpenElement(17, "div");
                __builder.AddAttribute(18, "class", "panel__criteria");
                __builder.AddContent(19, Criteria);
                // This keeps the whitespace that would stand between the criteria and the filter
                // in markup, so inline layout spaces them the same way.
                __builder.AddMarkupContent(20, "\n                    ");
                __builder.AddContent(21, FilterSlot(inHeader: true));
                __builder.CloseElement();
            }
            else
            {
                __builder.AddContent(22, FilterSlot(inHeader: true));
            }

            // The button is drawn only when there is a definition to open; aria-controls names
            // InfoId even while the definition is closed and its region is absent.
            if (Info is not null)
            {
                __builder.OpenElement(23, "button");
                __builder.AddAttribute(24, "type", "button");
                __builder.AddAttribute(25, "class", "icon-control panel__info-toggle");
                __builder.AddAttribute(26, "aria-expanded", infoOpen ? "true" : "false");
                __builder.AddAttribute(27, "aria-controls", InfoId);
                // Each press goes through ToggleInfoAsync; the event callback re-renders the panel
                // after the returned task completes as well as before.
                __builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleInfoAsync));
                __builder.OpenComponent<Icon>(29);
                __builder.AddComponentParameter(30, nameof(Icon.Glyph), infoOpen ? Icons.Glyph.Close : Icons.Glyph.Information);
                __builder.CloseComponent();
                __builder.AddMarkupContent(31, "\n                    ");
                __builder.OpenElement(32, "span");
                __builder.AddAttribute(33, "class", "icon-control__label");
                __builder.AddContent(34, InfoLabel);
                __builder.CloseElement();
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        // A folded panel drops the body and footer from the render tree rather than hiding them,
        // so their components are disposed and rebuilt when it unfolds.
        if (!IsFolded)
        {
            // While the definition stands, the body is inert; while the panel is busy, its
            // content gives way to the busy block.
            __builder.OpenElement(35, "div");
            __builder.AddAttribute(36, "class", "panel__body");
            // The id is given only to a foldable panel, because only the fold button refers to it
            // through aria-controls.
            __builder.AddAttribute(37, "id", Foldable ? BodyId : null);
            // A bool attribute renders as a bare inert when true and is left out when false.
            __builder.AddAttribute(38, "inert", infoOpen);
            if (Busy)
            {
                __builder.AddContent(39, BusyState.Block(true, false));
            }
            else
            {
                __builder.AddContent(40, ChildContent);
            }
            __builder.CloseElement();

            // The footer is left out while the panel is busy.
            if (Footer is not null && !Busy)
            {
                __builder.OpenElement(41, "div");
                __builder.AddAttribute(42, "class", "panel__footer");
                __builder.AddAttribute(43, "inert", infoOpen);
                __builder.AddContent(44, Footer);
                __builder.CloseElement();
            }
        }
        else if (Summary is not null)
        {
            // Folded: the grouping's content is gone, and what the reader needs of it is
            // said here — by the summary the page writes once per panel.
            __builder.OpenElement(45, "div");
            __builder.AddAttribute(46, "class", "panel__summary");
            __builder.AddAttribute(47, "inert", infoOpen);
            __builder.OpenComponent<CascadingValue<bool>>(48);
            __builder.AddComponentParameter(49, nameof(CascadingValue<bool>.Name), SummaryName);
            __builder.AddComponentParameter(50, nameof(CascadingValue<bool>.Value), true);
            __builder.AddComponentParameter(51, nameof(CascadingValue<bool>.IsFixed), true);
            __builder.AddAttribute(52, nameof(CascadingValue<bool>.ChildContent), (RenderFragment)(summary => summary.AddContent(53, Summary)));
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        // Drawn while the definition is open and also while it is leaving, so the closing words
        // stay in the page for InfoLeaves after the button closes them.
        if (InfoDrawn)
        {
            // The definition is a sibling of the header, not a child of it; the closing
            // words are here too while they retreat under the rule, inert and
            // hidden from assistive technology once the press has ended.
            __builder.OpenElement(54, "div");
            // When the definition is not leaving, the class is "panel__info " with a trailing
            // space, which the browser ignores.
            __builder.AddAttribute(55, "class", "panel__info " + (infoLeaving ? "panel__info--leaving" : null));
            __builder.AddAttribute(56, "id", InfoId);
            __builder.AddAttribute(57, "role", "region");
            __builder.AddAttribute(58, "aria-label", InfoLabel);
            __builder.AddAttribute(59, "inert", infoLeaving);
            __builder.AddAttribute(60, "aria-hidden", infoLeaving ? "true" : null);
            __builder.OpenElement(61, "p");
            __builder.AddAttribute(62, "class", "panel__info-heading");
            __builder.AddAttribute(63, "aria-hidden", "true");
            __builder.OpenComponent<Icon>(64);
            __builder.AddComponentParameter(65, nameof(Icon.Glyph), Icons.Glyph.Information);
            __builder.CloseComponent();
            __builder.AddContent(66, " ");
            __builder.AddContent(67, InfoLabel);
            __builder.CloseElement();
            __builder.AddMarkupContent(68, "\n            ");
            __builder.AddContent(69, Info);
            __builder.CloseElement();
        }
        // One persistent status for the whole panel: mutation state is spoken once
        // (edit-accessibility §2).
        __builder.AddContent(70, BusyState.LiveRegion(Busy));
        __builder.CloseElement();
    }

    /// <summary>
    /// The place of the list's filter: a <see cref="ListFilterSlot"/> showing whatever filter
    /// was placed in the panel, remembered as the header's or the board's slot by
    /// <paramref name="inHeader"/> so it can be refreshed when the filter changes.
    /// </summary>
    private RenderFragment FilterSlot(bool inHeader)
    {
        // Each call returns a new fragment, but both fragments read the same filter field through
        // RenderFilter, so one Place refreshes whichever slot is present.
        return __builder =>
        {
            __builder.OpenComponent<ListFilterSlot>(0);
            __builder.AddComponentParameter(1, nameof(ListFilterSlot.Content), (Func<RenderFragment?>)RenderFilter);
            // The capture runs each time a slot is rendered, so the field follows the current
            // instance; a slot from the layout that was replaced can remain in the other field.
            __builder.AddComponentReferenceCapture(2, slot => { if (inHeader) headerSlot = (ListFilterSlot)slot; else boardSlot = (ListFilterSlot)slot; });
            __builder.CloseComponent();
        };

        RenderFragment? RenderFilter() => filter;
    }

    /// <summary>A list places its filter in the panel: it is remembered with its owner and shown in the panel's slots.</summary>
    void IListFilterPlace.Place(object list, RenderFragment content)
    {
        // A later Place replaces both the filter and its owner; whichever list placed last owns
        // it.
        filterOwner = list;
        filter = content;
        // Both slots are refreshed because the panel cannot tell which one is present, and a slot
        // never captured is null and skipped.
        boardSlot?.Refresh();
        headerSlot?.Refresh();
    }

    /// <summary>The owning list is gone: its filter leaves the panel. Compared by identity.</summary>
    void IListFilterPlace.Withdraw(object list)
    {
        // Another list may have placed its filter since; only the current owner withdraws it.
        if (!ReferenceEquals(filterOwner, list))
        {
            // A stale withdrawal does nothing, so the current owner's filter stays put.
            return;
        }

        filterOwner = null;
        filter = null;
        boardSlot?.Refresh();
        headerSlot?.Refresh();
    }

    /// <summary>
    /// The panel's heading at its <see cref="Level"/>: the fold button around the glyph, title
    /// and count when the panel folds (Design §7.5), and the tone's mark with its words.
    /// </summary>
    private void TitleHeading(RenderTreeBuilder builder) { builder.OpenElement(0, $"h{Level}"); builder.AddAttribute(1, "class", "panel__title"); if (Foldable) { builder.OpenElement(20, "button"); builder.AddAttribute(21, "type", "button"); builder.AddAttribute(22, "class", "panel__fold"); builder.AddAttribute(23, "aria-expanded", IsFolded ? "false" : "true"); builder.AddAttribute(24, "aria-controls", BodyId); builder.AddAttribute(25, "onclick", EventCallback.Factory.Create(this, ToggleAsync)); builder.OpenElement(26, "span"); builder.AddAttribute(27, "class", "panel__fold-mark"); builder.OpenComponent<Icon>(28); builder.AddComponentParameter(29, nameof(Icon.Glyph), Icons.Glyph.Disclosure); builder.CloseComponent(); builder.CloseElement(); builder.AddContent(30, TitleGlyph); builder.AddContent(31, Title); builder.AddContent(32, CountPill); builder.CloseElement(); } else { builder.AddContent(2, TitleGlyph); builder.AddContent(12, Title); builder.AddContent(13, CountPill); } if (IsToned) { builder.AddContent(3, " "); builder.OpenElement(4, "span"); builder.AddAttribute(5, "class", "marker marker--mark panel__tone"); builder.AddAttribute(6, "tabindex", "0"); builder.OpenComponent<Icon>(7); builder.AddComponentParameter(8, nameof(Icon.Glyph), Tone == PanelTone.Failure ? Icons.Glyph.Failure : Icons.Glyph.Attention); builder.CloseComponent(); builder.OpenElement(9, "span"); builder.AddAttribute(10, "class", "marker__words"); builder.AddContent(11, ToneWords); builder.CloseElement(); builder.CloseElement(); } builder.CloseElement(); }

    /// <summary>
    /// Opens or closes the definition's words — one button, no dialog, no divider.
    /// Opening shows the words at once; closing lets them leave under the rule for
    /// <see cref="InfoLeaves"/> before they are gone.
    /// </summary>
    private async Task ToggleInfoAsync()
    {
        // Each press gets its own number, starting from one; only the latest press's number
        // matches infoPresses.
        int pressedAt = ++infoPresses;

        if (!infoOpen)
        {
            // Opening returns without a delay, so the event's own render shows the words at once;
            // clearing infoLeaving cancels any close still waiting.
            infoOpen = true;
            infoLeaving = false;
            return;
        }

        infoOpen = false;
        infoLeaving = true;
        // This render is needed now, before the delay, so that the leaving state is drawn while
        // the words retreat.
        StateHasChanged();

        // Only the press that started this departure may end it, so a later press is never
        // undone by an earlier one's delay.
        await Task.Delay(InfoLeaves);
        // For example: close (press 1), reopen (press 2) and close again (press 3) within 220 ms;
        // when press 1's delay ends, infoPresses is 3, so it leaves infoLeaving alone for press 3
        // to clear.
        if (pressedAt == infoPresses)
        {
            infoLeaving = false;
        }
    }

    /// <summary>
    /// Whether the panel is folded away — never while it does not <b>fold</b>: folding changes
    /// nothing once a panel no longer does (§7.5).
    /// </summary>
    private bool IsFolded => Foldable && folded;

    /// <summary>
    /// The reader folds or unfolds the section themself, answering at once, while the caller's
    /// copy follows through <see cref="FoldedChanged"/>.
    /// </summary>
    private Task ToggleAsync()
    {
        // The panel's own state changes first, so the fold takes effect in this render even when
        // no one is bound to FoldedChanged.
        folded = !folded;
        return FoldedChanged.InvokeAsync(folded);
    }

    /// <summary>
    /// Whether a mark has to carry what the colour says (<see cref="PanelTone.Neutral"/> needs none).
    /// </summary>
    private bool IsToned => Tone != PanelTone.Neutral;

    /// <summary>
    /// The panel's classes: its tone, whether it folds and is folded, whether a folded panel
    /// shows a summary, and whether its definition stands or is leaving (panel.css).
    /// </summary>
    private string Classes => (Tone switch
    {
        PanelTone.Attention => "panel panel--toned panel--attention",
        PanelTone.Failure => "panel panel--toned panel--failure",
        PanelTone.Urgent => "panel panel--toned panel--urgent",
        _ => "panel",
    }) + (Foldable ? IsFolded ? " panel--foldable panel--folded" : " panel--foldable" : string.Empty)
        + (IsFolded && Summary is not null ? " panel--summarised" : string.Empty)
        + (infoOpen ? " panel--informing" : infoLeaving ? " panel--informing panel--info-leaving" : string.Empty);

    /// <summary>
    /// Whether the panel has a header at all: a title or a note.
    /// </summary>
    private bool HasHeader => HasTitle || HasNote;

    /// <summary>Whether the panel is titled.</summary>
    private bool HasTitle => !string.IsNullOrWhiteSpace(Title);

    /// <summary>
    /// Whether the panel has a note worth a line; a note of only whitespace counts as none.
    /// </summary>
    private bool HasNote => !string.IsNullOrWhiteSpace(Note);

    /// <summary>The definition's name, after the panel's title.</summary>
    private string InfoLabel => Text["Panel.Info", Title ?? string.Empty].Value;

    /// <summary>Whether the definition is drawn: while it is open, and while it is leaving.</summary>
    private bool InfoDrawn => Info is not null && (infoOpen || infoLeaving);

    /// <summary>The definition's id, which its button controls.</summary>
    private string InfoId { get; } = ElementIds.Next("panel-info");

    /// <summary>The body's id, which the fold button controls.</summary>
    private string BodyId { get; } = ElementIds.Next("panel-body");

    /// <summary>The count stated after the title — "3 files", in the heading — or nothing when none is stated.</summary>
    private RenderFragment? CountPill => Count is > 0 and int count ? (RenderFragment)(__builder =>
    {
        // The separator is culture-dependent (14).
        __builder.AddContent(0, " ");
        // The count is formatted with the current culture's group separator, so 1234 is shown as
        // "1,234" under en-US.
        __builder.OpenElement(1, "span");
        __builder.AddAttribute(2, "class", "panel__count");
        __builder.AddContent(3, count.ToString("N0", System.Globalization.CultureInfo.CurrentCulture));
        __builder.CloseElement();
    }) : null;

    /// <summary>
    /// The mark before the title, when the panel has a <see cref="Glyph"/>.
    /// </summary>
    private RenderFragment? TitleGlyph => Glyph is Glyph glyph ? (RenderFragment)(__builder =>
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "panel__glyph");
        __builder.OpenComponent<Icon>(2);
        __builder.AddComponentParameter(3, nameof(Icon.Glyph), glyph);
        __builder.CloseComponent();
        __builder.CloseElement();
    }) : null;

    /// <summary>
    /// Takes the folded state, then refuses misuse at runtime: a fold, Info, HeaderActions,
    /// Criteria, Count or tone without a title, a Summary on a panel that cannot fold, a tone
    /// without its words, and a titled panel whose Level is not between h2 and h6 (Design §6).
    /// </summary>
    protected override void OnParametersSet()
    {
        // A caller that binds sees its own value every render; one that does not is
        // carried from here on.
        if (!foldedGiven || FoldedChanged.HasDelegate)
        {
            // Without a binding, Folded is read only on the first parameter set, so a parent's
            // later re-render with a stale Folded cannot undo the reader's fold.
            folded = Folded;
            foldedGiven = true;
        }

        // These checks run on every parameter set, so a parameter change that breaks a rule throws
        // during render rather than at first use.
        if (Foldable && !HasTitle)
        {
            throw new InvalidOperationException("A section that folds is opened by its title: a foldable panel needs a Title.");
        }

        if (Summary is not null && !Foldable)
        {
            throw new InvalidOperationException("A panel's Summary is what it shows while folded: a panel with a Summary is Foldable.");
        }

        if (Info is not null && !HasTitle)
        {
            throw new InvalidOperationException("A panel's Info opens from a button in its header, beside its title: a panel with Info needs a Title.");
        }

        // The header's own actions stand on a title.
        if (HeaderActions is not null && !HasTitle)
        {
            throw new InvalidOperationException("A panel's HeaderActions stand in its header, beside its title: a panel without one has its actions in its Footer.");
        }

        // The sectional search fields stand on the panel's own header.
        if (Criteria is not null && !HasTitle)
        {
            throw new InvalidOperationException("A panel's Criteria stand in its header, beside its title: a panel without one has its criteria on the board, above it, in a SearchCriteria.");
        }

        // A count is read after the title; without one it could only say "3" beside nothing.
        if (Count.HasValue && !HasTitle)
        {
            throw new InvalidOperationException("A panel's Count stands after its title and is read with it, Files 14: give the panel a Title.");
        }

        // The tone's own words are said in the heading, so only a titled panel can carry a tone.
        if (IsToned && (!HasTitle || string.IsNullOrWhiteSpace(ToneWords)))
        {
            throw new InvalidOperationException("A panel's tone is said by its heading, in a mark whose words are ToneWords: a toned panel needs a Title and ToneWords.");
        }

        // An untitled panel draws no heading, so its Level is not checked.
        if (!HasTitle)
        {
            return;
        }

        // With HighestLevel 2 and LowestLevel 6, for example, a Level of 1, 7, or the default of 0
        // throws, and 2 through 6 produce an h2 through an h6.
        if (Level is < HighestLevel or > LowestLevel)
        {
            throw new InvalidOperationException(
                $"A panel's heading sits between {HighestLevel} and {LowestLevel}. It is inside a "
                + "page, so it is below the page's own heading, and it was given "
                + $"{Level}.");
        }
    }
}
