/*
 * Feeds a LiveLog through an unbounded channel whose reader is handed over as the Entries stream,
 * so each Write reaches the component asynchronously and the assertions wait for it. Messages
 * reads the shown messages in page order, which is how the level filter, the splitting of an
 * exception and the dropping past capacity are checked.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Misadex.Tests.Tables;
using Misadex.Web.Components.Logging;

namespace Misadex.Tests.Logging;

/// <summary>The live log as a host gives it a stream: what arrives is shown, as its levels, its capacity and its
/// exceptions have it.</summary>
public sealed class LiveLogTests : TablesContext
{
    /// <summary>
    /// An unbounded channel accepts every TryWrite while it is open, so Write never has to wait.
    /// </summary>
    private readonly Channel<LogEntry> log = Channel.CreateUnbounded<LogEntry>();

    [Fact]
    public void Entries_show_as_the_stream_writes_them()
    {
        IRenderedComponent<LiveLog> live = RenderLog();

        Write(LogLevel.Information, "Started");
        // Entries come through the component's asynchronous read of the stream, so the check is
        // retried until the message shows.
        live.WaitForAssertion(() => Assert.Equal(["Started"], Messages(live)));
        Write(LogLevel.Warning, "Slow");
        live.WaitForAssertion(() => Assert.Equal(["Started", "Slow"], Messages(live)));
    }

    [Fact]
    public async Task Trace_and_debug_are_hidden_at_first_and_showing_a_level_brings_its_entries_back()
    {
        IRenderedComponent<LiveLog> live = RenderLog();

        Write(LogLevel.Debug, "Narration");
        Write(LogLevel.Information, "Started");
        // The Debug entry was written first but is held back, since debug starts hidden.
        live.WaitForAssertion(() => Assert.Equal(["Started"], Messages(live)));

        // Awaited: while the stream's reader holds the renderer, a change not awaited is handled after the test looks.
        await live.Find("input[id$='-level-debug']").ChangeAsync(true);
        // Once debug is shown, the hidden entry returns in the order it was written, ahead of
        // "Started".
        Assert.Equal(["Narration", "Started"], Messages(live));
    }

    [Fact]
    public void An_exception_shows_its_first_line_and_unfolds_the_rest_and_one_of_a_single_line_has_nothing_to_unfold()
    {
        IRenderedComponent<LiveLog> live = RenderLog();

        // "\r\n" splits the text: "Boom" becomes the summary and the rest, leading spaces kept,
        // unfolds below it.
        Write(LogLevel.Error, "Failed", "Boom\r\n   at F()");
        // The trailing blank lines leave a single line, so this exception is a plain pre with no
        // details to open.
        Write(LogLevel.Error, "Failed again", "Alone\n\n");
        live.WaitForAssertion(() => Assert.Equal(2, Messages(live).Count));

        Assert.Equal("Boom", live.Find("details.live-log__exception summary").TextContent);
        Assert.Equal("   at F()", live.Find("details.live-log__exception pre").TextContent);
        Assert.Equal("Alone", live.Find("pre.live-log__exception").TextContent);
    }

    [Fact]
    public void Past_the_capacity_the_oldest_go_and_the_status_counts_them()
    {
        IRenderedComponent<LiveLog> live = RenderLog(capacity: 2);

        Write(LogLevel.Information, "One");
        Write(LogLevel.Information, "Two");
        Write(LogLevel.Information, "Three");
        live.WaitForAssertion(() => Assert.Equal(["Two", "Three"], Messages(live)));
        // With capacity 2 and three writes, "One" is dropped; the status carries the capacity 2
        // and the count 1.
        Assert.Contains("LiveLog.Dropped(2, 1)", live.Find(".live-log__status").TextContent);
    }

    /// <summary>
    /// Each render takes a fresh ReadAllAsync over the same channel, with the default capacity
    /// unless a test narrows it.
    /// </summary>
    private IRenderedComponent<LiveLog> RenderLog(int capacity = LiveLog.DefaultCapacity) =>
        Render<LiveLog>(parameters => parameters
            .Add(log => log.Entries, log.Reader.ReadAllAsync())
            .Add(log => log.Label, "Server log")
            .Add(log => log.Capacity, capacity));

    private void Write(LogLevel level, string message, string? exception = null) =>
        log.Writer.TryWrite(new LogEntry(DateTimeOffset.Now, level, message, "Tests", exception));

    private static List<string> Messages(IRenderedComponent<LiveLog> live) =>
        [.. live.FindAll(".live-log__message").Select(message => message.TextContent)];
}
