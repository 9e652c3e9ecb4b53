/*
 * Renders a failure panel from injected failure text and localized strings. It shows an icon, a
 * localized heading, the general text from IFailureText, an optional line with the occurrence's
 * reference, and a neutral button labelled with the localized go-home text. Reference is its only
 * parameter. LoggedErrorBoundary fills it with the value it has just logged through
 * ErrorReference.Log, so the code the user sees matches a log entry. The component keeps no state,
 * and each render reads the parameter and the injected services again.
 */
using Misadex.Application.Failures;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Failures;

/// <summary>Shows the general failure text, with the reference of the occurrence where there is one, and a way back home.</summary>
public sealed class GeneralFailure : ComponentBase
{
    [Inject]
    private IFailureText Failures { get; set; } = default!;

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = default!;

    /// <summary>
    /// Set by LoggedErrorBoundary from ErrorReference.Create, e.g. eight hexadecimal characters
    /// from four random bytes; null, empty or whitespace hides the reference line.
    /// </summary>
    [Parameter]
    public string? Reference { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // "alert": the failure has to reach a user who is not watching for it.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "general-failure");
        __builder.AddAttribute(2, "role", "alert");

        __builder.OpenComponent<Misadex.Web.Components.Icons.Icon>(3);
        __builder.AddComponentParameter(4, "Glyph", Misadex.Web.Components.Icons.Glyph.Failure);
        __builder.CloseComponent();

        __builder.AddMarkupContent(5, "\n    ");

        __builder.OpenElement(6, "div");

        __builder.OpenElement(7, "h2");
        __builder.AddContent(8, Text["Failure.Heading"]);
        __builder.CloseElement();

        __builder.AddMarkupContent(9, "\n        ");

        __builder.OpenElement(10, "p");
        __builder.AddContent(11, Failures.GeneralText);
        __builder.CloseElement();

        // Whitespace counts as absent too, so a blank reference never shows the label beside an
        // empty code element.
        if (!string.IsNullOrWhiteSpace(Reference))
        {
        // The sequence numbers stay fixed inside the conditional block, so the renderer can diff
        // the reference paragraph in and out between renders.
        __builder.OpenElement(12, "p");
        __builder.AddAttribute(13, "class", "general-failure__reference");
        __builder.AddContent(14, Text["Failure.Reference"]);
        __builder.AddContent(15, " ");
        __builder.OpenElement(16, "code");
        __builder.AddContent(17, Reference);
        __builder.CloseElement();
        __builder.CloseElement();
        }

        __builder.OpenComponent<Misadex.Web.Components.Controls.Button>(18);
        __builder.AddComponentParameter(19, "Kind", Misadex.Web.Components.Controls.ButtonKind.Neutral);
        __builder.AddComponentParameter(20, "Href", "");
        __builder.AddAttribute(21, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddContent(22, Text["Failure.GoToHome"]);
        }));

        __builder.CloseComponent();

        __builder.CloseElement();

        __builder.CloseElement();
    }
}
