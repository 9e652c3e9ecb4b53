using Microsoft.Extensions.Logging;

namespace Misadex.Web.Components.Logging;

/// <summary>One entry the Live log page shows: when the server recorded it, at what level, and what it said.</summary>
public sealed record LogEntry
{
    /// <summary>
    /// Source and exception are optional, and a blank value is stored as null, so the page needs
    /// only a null test to decide whether to show them.
    /// </summary>
    public LogEntry(DateTimeOffset time, LogLevel level, string message,
        string? source = null, string? exception = null)
    {
        ArgumentNullException.ThrowIfNull(message);

        // LogLevel.None sorts above Critical and falls outside this range. Refusing it here lets
        // LogLevels' switch arms treat every leftover value as Critical without misreading None.
        if (level < LogLevel.Trace || level > LogLevel.Critical)
            throw new ArgumentOutOfRangeException(nameof(level), level,
                "An entry is written at a level from Trace to Critical; None is not a level.");

        Time = time;
        Level = level;
        Message = message;
        // A string of spaces collapses to null, just as an empty string does, so " " never reaches
        // the page as a source.
        Source = string.IsNullOrWhiteSpace(source) ? null : source;
        Exception = string.IsNullOrWhiteSpace(exception) ? null : exception;
    }

    /// <summary>When the server recorded the entry.</summary>
    public DateTimeOffset Time { get; }

    /// <summary>How serious the server reports it.</summary>
    public LogLevel Level { get; }

    /// <summary>What the server wrote.</summary>
    public string Message { get; }

    /// <summary>Where the entry came from; <c>null</c> when none was given.</summary>
    public string? Source { get; }

    /// <summary>The exception written with the entry; <c>null</c> when the entry logged none.</summary>
    public string? Exception { get; }
}
