/*
 * Renders the panel Blazor shows while the server connection is lost, with one paragraph for each
 * reconnection stage: retrying, failed and rejected. Blazor adds a stage class to the outer
 * element, and the paragraph classes let styles show only the message for that stage. The failed
 * stage offers a retry through Blazor's own script API, and the rejected stage offers a page
 * reload, since the server will not resume that session.
 */
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Shell;

/// <summary>
/// What the reader sees while the connection to the server is being re-established.
/// </summary>
/// <remarks>
/// Blazor finds this element by its id, <c>components-reconnect-modal</c>, and marks it with a class
/// for each stage of reconnecting:
/// <see href="https://learn.microsoft.com/en-us/aspnet/core/blazor/hosting-models#reconnection-processes">Reconnection processes, Microsoft Learn</see>.
/// </remarks>
public class ReconnectNotice : ComponentBase
{
    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // This id must stay exactly as written; without it Blazor does not find the element and
        // uses its built-in reconnect display instead.
        __builder.AddAttribute(1, "id", "components-reconnect-modal");
        __builder.AddAttribute(2, "class", "reconnect-notice");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "reconnect-notice__panel");
        // The alert role makes screen readers announce the message as soon as it appears.
        __builder.AddAttribute(5, "role", "alert");
        __builder.OpenElement(6, "p");
        __builder.AddAttribute(7, "class", "reconnect-notice__retrying");
        __builder.AddContent(8, Text["Reconnect.Retrying"]);
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\n\n        ");
        __builder.OpenElement(10, "p");
        __builder.AddAttribute(11, "class", "reconnect-notice__failed");
        __builder.AddContent(12, Text["Reconnect.Failed"]);
        __builder.AddMarkupContent(13, "\n            ");
        __builder.OpenComponent<Misadex.Web.Components.Controls.Button>(14);
        __builder.AddComponentParameter(15, "Kind", (ButtonKind?)ButtonKind.Inverse);
        // A script string rather than a .NET handler, because a .NET click handler would need the
        // very connection that has dropped.
        __builder.AddComponentParameter(16, "onclick", "window.Blazor.reconnect()");
        __builder.AddAttribute(17, "ChildContent", (RenderFragment)(__builder2 => { __builder2.AddContent(18, Text["Reconnect.Retry"]); }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(19, "\n\n        ");
        __builder.OpenElement(20, "p");
        __builder.AddAttribute(21, "class", "reconnect-notice__rejected");
        __builder.AddContent(22, Text["Reconnect.Rejected"]);
        __builder.AddMarkupContent(23, "\n            ");
        __builder.OpenComponent<Misadex.Web.Components.Controls.Button>(24);
        __builder.AddComponentParameter(25, "Kind", (ButtonKind?)ButtonKind.Inverse);
        // Reloading opens a fresh connection and starts the page's state over.
        __builder.AddComponentParameter(26, "onclick", "location.reload()");
        __builder.AddAttribute(27, "ChildContent", (RenderFragment)(__builder2 => { __builder2.AddContent(28, Text["Reconnect.Reload"]); }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
