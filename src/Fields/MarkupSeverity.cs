namespace Misadex.Web.Components.Fields;

/// <summary>
/// How much a <see cref="MarkupDiagnostic"/> matters. The names give the finding's CSS class and the key of its words.
/// </summary>
public enum MarkupSeverity
{
    /// <summary>The markup is refused.</summary>
    Error,

    /// <summary>The markup is taken, but risky.</summary>
    Warning,

    /// <summary>Worth knowing, nothing more.</summary>
    Information,
}
