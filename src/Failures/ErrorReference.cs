using System.Security.Cryptography;
using Microsoft.Extensions.Logging;

namespace Misadex.Web.Components.Failures;

/// <summary>Names each unexpected error with a short hexadecimal reference, so that what the user is shown leads to the matching log entry.</summary>
public static class ErrorReference
{
    public const string PropertyName = nameof(ErrorReference);

    /// <summary>Names one occurrence.</summary>
    public static string Create() => Convert.ToHexString(RandomNumberGenerator.GetBytes(4));

    /// <summary>Logs an unexpected exception under a new reference and returns that reference.</summary>
    public static string Log(ILogger logger, Exception exception)
    {
        ArgumentNullException.ThrowIfNull(logger);
        ArgumentNullException.ThrowIfNull(exception);
        string reference = Create();
        Logged(logger, reference, exception);
        return reference;
    }

    /// <summary>
    /// The message template names the property ErrorReference, the same as PropertyName, so
    /// structured logs can be searched by it.
    /// </summary>
    private static readonly Action<ILogger, string, Exception> Logged = LoggerMessage.Define<string>(LogLevel.Error, new EventId(1, "UnexpectedError"), "Unexpected error {ErrorReference}. The user was shown the general failure text and this reference.");
}
