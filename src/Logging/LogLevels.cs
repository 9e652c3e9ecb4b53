using Misadex.Web.Components.Icons;
using Microsoft.Extensions.Logging;

namespace Misadex.Web.Components.Logging;

/// <summary>Everything the Live log page knows about a log level as the server reports it.</summary>
internal static class LogLevels
{
    /// <summary>Every level, least severe first.</summary>
    internal static IReadOnlyList<LogLevel> All { get; } =
    [
        LogLevel.Trace, LogLevel.Debug, LogLevel.Information, LogLevel.Warning, LogLevel.Error, LogLevel.Critical,
    ];

    /// <summary>The two levels a fresh visit to the page does not show: Trace and Debug narration would bury the
    /// entries an administrator came to read.</summary>
    internal static IReadOnlyList<LogLevel> HiddenAtFirst { get; } = [LogLevel.Trace, LogLevel.Debug];

    /// <summary>The stable lower-case token a level is known by.</summary>
    internal static string KeyOf(LogLevel level) =>
        level switch
        {
            LogLevel.Trace => "trace",
            LogLevel.Debug => "debug",
            LogLevel.Information => "information",
            LogLevel.Warning => "warning",
            LogLevel.Error => "error",
            _ => "critical",
        };

    /// <summary>The resource a level's long name is localised under (DESIGN.md section 28.6).</summary>
    internal static string ResourceNameOf(LogLevel level) => $"LiveLog.Level.{level}";

    /// <summary>The resource a level's short code is localised under.</summary>
    internal static string CodeResourceNameOf(LogLevel level) => $"LiveLog.Code.{level}";

    /// <summary>The stock glyph a level reads as, one per level.</summary>
    internal static Glyph GlyphOf(LogLevel level) =>
        level switch
        {
            LogLevel.Trace => Glyph.LogTrace,
            LogLevel.Debug => Glyph.LogDebug,
            LogLevel.Information => Glyph.Information,
            LogLevel.Warning => Glyph.Warning,
            LogLevel.Error => Glyph.LogError,
            _ => Glyph.LogCritical,
        };
}
