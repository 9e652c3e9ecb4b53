using System.Runtime.CompilerServices;

namespace Misadex.Tests;

/// <summary>
/// The tests run in parallel, and bunit's WaitFor… and event calls block their thread while a component's own awaits
/// go on on others: with the pool at its minimum of one thread a core, the component's work can wait for the pool to
/// grow past the second that bunit waits. The pool starts larger, once for the whole test assembly.
/// </summary>
internal static class ThreadPoolMinimum
{
    [ModuleInitializer]
    internal static void Raise()
    {
        ThreadPool.GetMinThreads(out int workers, out int completions);
        ThreadPool.SetMinThreads(Math.Max(workers, Environment.ProcessorCount * 4), completions);
    }
}
