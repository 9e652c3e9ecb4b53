using System.Diagnostics.CodeAnalysis;
namespace Misadex.Web.Components.Controls;

// The latest read asked for wins: starting one cancels the one before it, and a read that ends
// cancelled discards what it found rather than letting the cancellation escape as a failure.
public sealed class LatestRead : IDisposable
{
    private CancellationTokenSource? latest;
    private bool disposed;

    public bool IsReading => latest != null;

    /// <summary>
    /// Only one read is current: starting a new one cancels the previous token. After Dispose it
    /// returns at once without running read.
    /// </summary>
    public async Task RunAsync(Func<CancellationToken, Task> read)
    {
        ArgumentNullException.ThrowIfNull(read);
        if (disposed) return;

        CancellationTokenSource cancellation = Begin();
        try
        {
            await read(cancellation.Token);
        }
        catch (Exception) when (cancellation.IsCancellationRequested)
        {
            // Another read took over, or this one was cancelled: nothing is shown, and every
            // exception that carries the cancellation is discarded.
        }
        finally
        {
            End(cancellation);
        }
    }

    public Task RunAsync<T>(Func<CancellationToken, Task<T>> read, Action<T> keep)
    {
        ArgumentNullException.ThrowIfNull(read);
        ArgumentNullException.ThrowIfNull(keep);

        return RunAsync(async ct =>
        {
            T result = await read(ct);
            // A result that arrives after cancellation is dropped, so an older read never
            // overwrites a newer one's result.
            if (!ct.IsCancellationRequested) keep(result);
        });
    }

    public void Cancel()
    {
        if (latest == null) return;
        latest.Cancel();
        latest = null;
    }

    // Cancels the running read, and no read started afterwards runs.
    public void Dispose()
    {
        Cancel();
        disposed = true;
    }

    private CancellationTokenSource Begin()
    {
        latest?.Cancel();
        return latest = new CancellationTokenSource();
    }

    private void End(CancellationTokenSource cancellation)
    {
        // Clears latest only if no newer read has replaced it; the source is disposed either way,
        // which is why Cancel never disposes it.
        if (ReferenceEquals(latest, cancellation)) latest = null;
        cancellation.Dispose();
    }
}
