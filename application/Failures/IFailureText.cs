using Misadex.Application.Results;

namespace Misadex.Application.Failures;

/// <summary>Puts words to failures, for the screens that show them.</summary>
public interface IFailureText
{
    /// <summary>The words shown where something failed and nothing more can be said.</summary>
    string GeneralText { get; }

    /// <summary>The words for <paramref name="error"/>; never empty.</summary>
    string TextFor(ResultError error);
}
