using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Misadex.Web.Components.Failures;

/// <summary>An error boundary that logs each caught exception under a reference and, where no error content is given, shows "GeneralFailure" with that reference.</summary>
public sealed class LoggedErrorBoundary : ErrorBoundary
{
    [Inject]
    private Microsoft.Extensions.Logging.ILogger<LoggedErrorBoundary> Logger { get; set; } = default!;

    /// <summary>The reference of the most recently caught exception, which is what the page is showing.</summary>
    public string? Reference { get; private set; }

    protected override Task OnErrorAsync(Exception exception)
    {
        // The reference is logged before the base handler runs, so it is set by the time the
        // boundary renders its failure content.
        Reference = Failures.ErrorReference.Log(Logger, exception);

        return base.OnErrorAsync(exception);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Given error content takes precedence; only without it does the boundary show
        // GeneralFailure with the last reference.
        if (CurrentException is not null && ErrorContent is null)
        {
            // Sequence numbers start at 100, apart from those the base rendering uses.
            builder.OpenComponent<GeneralFailure>(100);
            builder.AddComponentParameter(101, nameof(GeneralFailure.Reference), Reference);
            builder.CloseComponent();

            return;
        }

        base.BuildRenderTree(builder);
    }
}
