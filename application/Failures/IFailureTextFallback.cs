using Misadex.Application.Results;

namespace Misadex.Application.Failures;

/// <summary>Words for some failures, by their code, where the failure's own message is not what a person should read.</summary>
/// <remarks>Registered through <see cref="DependencyInjection.AddFailureTextFallback{T}"/>; asked in the order registered.</remarks>
public interface IFailureTextFallback
{
    /// <summary>The words for <paramref name="error"/>; null where this fallback has none, so that the next one may answer.</summary>
    string? TextFor(ResultError error);
}
