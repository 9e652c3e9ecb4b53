using Misadex.Application.Results;

namespace Misadex.Application.Failures;

/// <summary>
/// The failure words the program gives: those of the first registered <see cref="IFailureTextFallback"/> that has some,
/// else the error's own message, else the <see cref="GeneralText"/>.
/// </summary>
internal sealed class FailureText(IEnumerable<IFailureTextFallback> fallbacks) : IFailureText
{
    public string GeneralText => "Something went wrong. Try again, and if it keeps failing, tell the people who look after this application.";

    public string TextFor(ResultError error)
    {
        ArgumentNullException.ThrowIfNull(error);
        foreach (IFailureTextFallback fallback in fallbacks)
        {
            // An empty answer is no answer: the next fallback is asked.
            if (fallback.TextFor(error) is { Length: > 0 } words)
            {
                return words;
            }
        }

        return string.IsNullOrWhiteSpace(error.Message) ? GeneralText : error.Message;
    }
}
