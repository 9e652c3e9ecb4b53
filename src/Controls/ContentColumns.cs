using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Controls;

// One place that decides what the main column and its side column are, instead of each page
// choosing widths for itself.
public sealed class ContentColumns : ComponentBase
{
    /// <summary>
    /// The main column — the whole of what fits when nothing is supplementary. Renders first, so
    /// tabbing and screen-reader order follow it on every screen.
    /// </summary>
    [Parameter, EditorRequired] public RenderFragment? Main { get; set; }

    /// <summary>
    /// The side column, later detail belonging to <see cref="Main"/>. Without it the columns are
    /// not split.
    /// </summary>
    [Parameter] public RenderFragment? Secondary { get; set; }

    /// <summary>The side column's share of the row; see <see cref="ColumnShare"/>.</summary>
    [Parameter] public ColumnShare SecondaryShare { get; set; }

    /// <summary>
    /// Whether the side column comes before the main one on a narrow screen rather than after it.
    /// </summary>
    [Parameter] public bool SecondaryFirstOnPhone { get; set; }

    /// <summary>
    /// A further column after <see cref="Secondary"/>, drawn only where Secondary is.
    /// </summary>
    [Parameter] public RenderFragment? SecondaryLast { get; set; }

    /// <summary>
    /// The modifier classes only matter in a split, so with no Secondary the root carries the base
    /// class alone and SecondaryShare, SecondaryFirstOnPhone and SecondaryLast are ignored.
    /// </summary>
    private string ClassName => Secondary is null
        ? "content-columns"
        : "content-columns content-columns--split content-columns--" +
          (SecondaryShare switch
          {
              ColumnShare.TwoFifths => "two-fifths",
              ColumnShare.Half => "half",
              _ => "third",
          }) +
          (SecondaryFirstOnPhone ? " content-columns--secondary-first" : string.Empty) +
          (SecondaryLast is null ? string.Empty : " content-columns--with-last");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", ClassName);

        // Main is always drawn before the side columns so source order, and with it focus and
        // reading order, stays the same whatever the CSS does on a narrow screen.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "content-columns__main");
        builder.AddContent(4, Main);
        builder.CloseElement();

        // SecondaryLast is nested under this check, so a last column given without a Secondary is
        // never drawn.
        if (Secondary is not null)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "content-columns__secondary");
            builder.OpenComponent<CascadingValue<SubordinatePart>>(7);
            builder.AddComponentParameter(8, "Value", SubordinatePart.Instance);
            // IsFixed means the cascade is never watched for change, which holds because the value
            // is always the one shared instance.
            builder.AddComponentParameter(9, "IsFixed", true);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(__b =>
            {
                __b.AddContent(11, Secondary);
            }));
            builder.CloseComponent();
            builder.CloseElement();

            if (SecondaryLast is not null)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "content-columns__secondary content-columns__secondary-last");
                builder.OpenComponent<CascadingValue<SubordinatePart>>(14);
                builder.AddComponentParameter(15, "Value", SubordinatePart.Instance);
                builder.AddComponentParameter(16, "IsFixed", true);
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(__b =>
                {
                    __b.AddContent(18, SecondaryLast);
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }
}
