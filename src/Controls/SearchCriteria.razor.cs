using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Misadex.Web.Components.Fields;
using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Controls;

/// <summary>
/// The <em>criteria</em> a search runs from: the fields it searches by. On the
/// board they sit in an editable field area laid out as a line, with the
/// search and reset button beside them. On a <see cref="Sheet">sheet</see>
/// they go in a <see cref="Panel"/> headed with the sheet's title, optionally
/// foldable, with the search and reset button in its foot.
/// </summary>
public class SearchCriteria : ComponentBase
{
    /// <summary>The criteria's fields.</summary>
    [Parameter, EditorRequired] public RenderFragment ChildContent { get; set; } = default!;

    /// <summary>The <em>Search</em> and <em>Reset</em> button: in the panel's foot on a sheet, after the fields on the board.</summary>
    [Parameter] public RenderFragment? Actions { get; set; }

    /// <summary>
    /// Whether the criteria are a panel on a sheet, headed with the sheet's
    /// <see cref="Title"/> (and <see cref="Glyph"/>), rather than a field area
    /// on the board, where the page heading names them.
    /// </summary>
    [Parameter] public bool Sheet { get; set; }

    /// <summary>An override of the field density of the criteria's field area.</summary>
    [Parameter] public FieldDensity? Density { get; set; }

    /// <summary>An override of the label placement of the criteria's field area on a sheet.</summary>
    [Parameter] public LabelPlacement? LabelPlacement { get; set; }

    /// <summary>The sheet's title, heading the panel.</summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>The glyph beside the sheet's <see cref="Title"/>; optional.</summary>
    [Parameter] public Glyph? Glyph { get; set; }

    /// <summary>The heading level passed to the sheet's panel.</summary>
    [Parameter] public int Level { get; set; }

    /// <summary>Whether the criteria's panel on a sheet can be folded.</summary>
    [Parameter] public bool Foldable { get; set; }

    /// <summary>
    /// Whether the criteria are folded. A consumer may bind two-way; otherwise
    /// the value is taken once and the panel keeps its own state.
    /// </summary>
    [Parameter] public bool Folded { get; set; }

    /// <summary>The new state, once the reader folds or unfolds the panel.</summary>
    [Parameter]
    public EventCallback<bool> FoldedChanged { get; set; }

    /// <summary>What the panel shows as a summary of the criteria as they stand.</summary>
    [Parameter] public RenderFragment? Summary { get; set; }

    /// <summary>Caller-supplied attributes (e.g. a class for flow), applied to the criteria.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// The state the panel is rendered with; it differs from Folded once the reader folds an
    /// unbound panel.
    /// </summary>
    private bool folded;
    /// <summary>
    /// Set after the first parameter pass, so an unbound Folded is read only once and later renders
    /// by the parent do not reopen or refold the panel.
    /// </summary>
    private bool foldedGiven;

    /// <summary>
    /// Keeps the new state here before telling the consumer, so an unbound panel stays as the
    /// reader left it on the next render.
    /// </summary>
    private async Task FoldAsync(bool now)
    {
        folded = now;
        await FoldedChanged.InvokeAsync(now);
    }

    /// <summary>
    /// The sheet's modifier class is added to the block class; the caller's own class is merged in
    /// rather than replacing either.
    /// </summary>
    private IReadOnlyDictionary<string, object>? Attributes =>
        ClassAttributes.With(AdditionalAttributes, Sheet ? "search-criteria search-criteria--sheet" : "search-criteria");

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // The folded state is the consumer's when it binds two-way, and the
        // panel's own otherwise, taken from Folded once.
        if (!foldedGiven || FoldedChanged.HasDelegate)
        {
            // With a two-way binding this runs on every parameter pass, so the consumer's value
            // always wins over the local state.
            folded = Folded;
            foldedGiven = true;
        }

        // Foldable and Summary fold the criteria's panel, which exists only on
        // a sheet with a title.
        if ((Foldable || Summary != null) && (!Sheet || string.IsNullOrWhiteSpace(Title)))
            throw new InvalidOperationException(
                "A search's criteria fold on a sheet, from its title: Foldable and Summary need Sheet and a Title.");

        // Title and Glyph head a sheet's panel; on the board the page heading
        // names the criteria.
        if (!Sheet && (Title != null || Glyph != null))
            throw new InvalidOperationException(
                "A search's criteria on the board have no title: the page heading names what they search. Title and Glyph are for criteria on a sheet (Sheet).");
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The two branches use distinct sequence numbers (0–19 and 20–31), so switching Sheet
        // replaces the whole subtree instead of diffing a div against a different shape.
        if (Sheet)
        {
            __builder.OpenElement(0, "div");
            __builder.AddMultipleAttributes(1, Attributes);
            // Both layouts mark the wrapper as a search landmark, so the role stays the same
            // whichever way Sheet is set.
            __builder.AddAttribute(2, "role", "search");

            __builder.OpenComponent<Panel>(3);
            __builder.AddComponentParameter(4, nameof(Panel.Title), Title);
            __builder.AddComponentParameter(5, nameof(Panel.Glyph), Glyph);
            __builder.AddComponentParameter(6, nameof(Panel.Level), Level);
            __builder.AddComponentParameter(7, nameof(Panel.Footer), Actions);
            __builder.AddComponentParameter(8, nameof(Panel.Foldable), Foldable);
            // The local state is passed rather than Folded, so an unbound panel shows what the
            // reader last chose.
            __builder.AddComponentParameter(9, nameof(Panel.Folded), folded);
            // The callback is built with this component as receiver, so folding re-renders the
            // criteria after FoldAsync updates the state.
            __builder.AddComponentParameter(10, nameof(Panel.FoldedChanged), EventCallback.Factory.Create<bool>(this, FoldAsync));
            __builder.AddComponentParameter(11, nameof(Panel.Summary), Summary);
            __builder.AddAttribute(12, nameof(Panel.ChildContent), (RenderFragment)(panel =>
            {
                panel.OpenComponent<FieldArea>(13);
                // The criteria are always editable fields, whatever edit mode an enclosing area
                // would give.
                panel.AddComponentParameter(14, "EditMode", (bool?)true);
                panel.AddComponentParameter(15, "Density", Density);
                // Label placement is passed only on a sheet; the board's line layout sets its own.
                panel.AddComponentParameter(16, "LabelPlacement", LabelPlacement);
                panel.AddComponentParameter(17, "class", "search-criteria__fields");
                // The field area gets the consumer's fields as its content, wrapped in a fragment
                // of its own.
                panel.AddAttribute(18, "ChildContent", (RenderFragment)(area => area.AddContent(19, ChildContent)));
                panel.CloseComponent();
            }));
            __builder.CloseComponent();

            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(20, "div");
            __builder.AddMultipleAttributes(21, Attributes);
            __builder.AddAttribute(22, "role", "search");

            __builder.OpenComponent<FieldArea>(23);
            __builder.AddComponentParameter(24, "EditMode", (bool?)true);
            __builder.AddComponentParameter(25, "Density", Density);
            // The line modifier lays the fields out in a row, with the actions following in their
            // own block.
            __builder.AddComponentParameter(26, "class", "search-criteria__fields field-area--line");
            __builder.AddAttribute(27, "ChildContent", (RenderFragment)(area => area.AddContent(28, ChildContent)));
            __builder.CloseComponent();

            // Without actions no empty block is left after the fields.
            if (Actions != null)
            {
                __builder.OpenElement(29, "div");
                __builder.AddAttribute(30, "class", "search-criteria__actions");
                __builder.AddContent(31, Actions);
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }
    }
}
