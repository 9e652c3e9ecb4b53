/*
 * Renders a small label with the localized version text and the raw environment name, each only
 * when it is not blank, and renders nothing when both are blank.
 */
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Shell;

public sealed class ApplicationVersion : ComponentBase
{
    [Parameter]
    public string? Version { get; set; }

    [Parameter]
    public string? Environment { get; set; }

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = default!;

    private bool HasVersion => !string.IsNullOrWhiteSpace(Version);

    private bool HasEnvironment => !string.IsNullOrWhiteSpace(Environment);

    /// <summary>
    /// Version fills the "ApplicationVersion.Version" resource as its argument, while Environment
    /// is shown as given. For example, Version "2.1" with Environment "   " renders only the
    /// version span.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!HasVersion && !HasEnvironment)
        {
            return;
        }

        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "application-version");

        if (HasVersion)
        {
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "application-version__version");
            builder.AddContent(4, Text["ApplicationVersion.Version", Version!].Value);
            builder.CloseElement();
        }

        if (HasEnvironment)
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "application-version__environment");
            builder.AddContent(7, Environment);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
