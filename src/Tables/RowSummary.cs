namespace Misadex.Web.Components.Tables;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

/// <summary>
/// Names a row for the person and says how it stands. The title names the row. The aside at
/// its right says how the row stands, or what kind of thing it is. The supporting line below
/// gives context no column shows, and the markers follow.
/// </summary>
public sealed class RowSummary : ComponentBase
{
    /// <summary>The row's title.</summary>
    [Parameter, EditorRequired]
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// A word that names how the row stands — "Acquitted", "Passed" — or what kind of thing it
    /// is, like "Abstract" or "Note", held at the right of the title line. Nothing, where the
    /// row holds no such word.
    /// </summary>
    [Parameter]
    public string? Aside { get; set; }

    /// <summary>
    /// The context no column shows, below the title line — a colleague, a period, an outcome in
    /// plain words. Nothing, where the row holds none.
    /// </summary>
    [Parameter]
    public string? Supporting { get; set; }

    /// <summary>The row's markers, drawn after the supporting line.</summary>
    [Parameter]
    public RenderFragment? Markers { get; set; }

    /// <summary>
    /// The sequence numbers are fixed per call site, not per render, so the diff matches elements
    /// across renders. An element that is left out keeps its numbers unused.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "row-summary");
        __builder.OpenElement(2, "span");
        __builder.AddAttribute(3, "class", "row-summary__head");
        __builder.OpenElement(4, "span");
        __builder.AddAttribute(5, "class", "row-summary__title");
        __builder.AddContent(6, Title);
        __builder.CloseElement();
        // A blank aside draws no span, so the head line holds only the title.
        if (!string.IsNullOrWhiteSpace(Aside))
        {
            __builder.OpenElement(7, "span");
            __builder.AddAttribute(8, "class", "row-summary__aside");
            __builder.AddContent(9, Aside);
            __builder.CloseElement();
        }
        // This closes the head span: the title and the aside share one line.
        __builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(Supporting))
        {
            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "class", "row-summary__supporting");
            __builder.AddContent(12, Supporting);
            __builder.CloseElement();
        }
        if (Markers is not null)
        {
            __builder.OpenElement(13, "span");
            __builder.AddAttribute(14, "class", "row-summary__markers");
            __builder.AddContent(15, Markers);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
