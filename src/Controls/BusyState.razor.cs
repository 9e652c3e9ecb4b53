using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Controls;

/// <summary>
///     One part of busy state: the block over the waiting part with the spinner and text in its
///     middle, or the announcement of it for screen readers. The text is localised like the rest of
///     the components.
/// </summary>
internal sealed class BusyState() : ComponentBase
{
    /// <summary>
    /// The localiser is resolved from the provider each time the text is read rather than injected
    /// itself.
    /// </summary>
    [Inject]
    private IServiceProvider Services { get; set; } = null!;

    /// <summary>
    ///     The text shown and announced while busy.
    /// </summary>
    private string Words
        => Services.GetRequiredService<IStringLocalizer<ComponentText>>()["Busy.Loading"];

    /// <summary>
    ///     What shows the busy state on screen: the block over the waiting part, with its spinner
    ///     and text.
    /// </summary>
    public static RenderFragment Block(bool busy, bool over = false)
        => builder =>
        {
            builder.OpenComponent<BusyState>(0);
            builder.AddComponentParameter(1, nameof(Busy), busy);
            builder.AddComponentParameter(2, nameof(Over), over);
            builder.CloseComponent();
        };

    /// <summary>
    ///     What a screen reader is told instead: a status region whose text appears while busy.
    /// </summary>
    public static RenderFragment LiveRegion(bool busy)
        => builder =>
        {
            builder.OpenComponent<BusyState>(0);
            builder.AddComponentParameter(1, nameof(Busy), busy);
            builder.AddComponentParameter(2, nameof(Announcement), true);
            builder.CloseComponent();
        };

    /// <summary>
    ///     Whether the part is drawn as the announcement only, without the spinner and the block.
    /// </summary>
    [Parameter]
    public bool Announcement { get; set; }

    /// <summary>
    ///     Whether the block is drawn with its over style.
    /// </summary>
    [Parameter]
    public bool Over { get; set; }

    /// <summary>
    ///     Whether the part is to show the waiting. The announcement stays drawn, empty, once it
    ///     stops; the block is not drawn at all.
    /// </summary>
    [Parameter]
    public bool Busy { get; set; }

    /// <summary>
    /// Announcement takes precedence: with it set, Over has no effect and no block is drawn.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Announcement)
        {
            // A status region that stays in place; its text appears only while busy, so that the
            // change is announced.
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "busy-announcement");
            builder.AddAttribute(2, "role", "status");
            // The region itself must already be in the page before its text changes, or screen
            // readers may not announce the change.
            if (Busy)
            {
                builder.AddContent(3, Words);
            }

            builder.CloseElement();
            return;
        }

        if (!Busy)
        {
            return;
        }

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", Over ? "busy-state busy-state--over" : "busy-state");
        // Hidden from assistive technology; LiveRegion is the part that announces the waiting.
        builder.AddAttribute(12, "aria-hidden", "true");

        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "busy-state__words");
        builder.OpenElement(15, "i");
        // Sequence numbers start again at 10 so this branch never shares numbers with the
        // announcement branch.
        builder.AddAttribute(16, "class", $"{Glyph.Busy.ClassName} busy-state__mark");
        builder.AddAttribute(17, "aria-hidden", "true");
        builder.CloseElement();
        builder.AddContent(18, Words);
        builder.CloseElement();

        builder.CloseElement();
    }
}
