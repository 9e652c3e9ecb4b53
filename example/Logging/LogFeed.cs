using System.Runtime.CompilerServices;
using System.Threading.Channels;
using Misadex.Web.Components.Logging;

namespace Misadex.Example.Logging;

/// <summary>The example's own log as it is written, handed on to each page that reads <see cref="Entries"/>: a logger
/// provider the host adds beside its console.</summary>
public sealed class LogFeed(TimeProvider time) : ILoggerProvider
{
    private readonly Lock gate = new();
    private readonly List<ChannelWriter<LogEntry>> readers = [];

    /// <summary>The entries written from now on, for as long as the caller reads; a slow reader loses the oldest past
    /// <see cref="LiveLog.DefaultCapacity"/>.</summary>
    public async IAsyncEnumerable<LogEntry> Entries([EnumeratorCancellation] CancellationToken cancellation = default)
    {
        Channel<LogEntry> channel = Channel.CreateBounded<LogEntry>(
            new BoundedChannelOptions(LiveLog.DefaultCapacity) { FullMode = BoundedChannelFullMode.DropOldest });
        lock (gate)
        {
            readers.Add(channel.Writer);
        }
        try
        {
            await foreach (LogEntry entry in channel.Reader.ReadAllAsync(cancellation))
            {
                yield return entry;
            }
        }
        finally
        {
            lock (gate)
            {
                readers.Remove(channel.Writer);
            }
        }
    }

    public ILogger CreateLogger(string categoryName) => new Logger(this, categoryName);

    public void Dispose()
    {
    }

    private void Write(LogLevel level, string message, string category, Exception? exception)
    {
        LogEntry entry = new(time.GetLocalNow(), level, message, category, exception?.ToString());
        lock (gate)
        {
            foreach (ChannelWriter<LogEntry> reader in readers)
            {
                reader.TryWrite(entry);
            }
        }
    }

    /// <summary>Writes one category's entries into the feed.</summary>
    private sealed class Logger(LogFeed feed, string category) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (IsEnabled(logLevel))
            {
                feed.Write(logLevel, formatter(state, exception), category, exception);
            }
        }
    }
}
