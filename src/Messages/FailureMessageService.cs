using System.Threading;

namespace Misadex.Web.Components.Messages;

/// <summary>The page's own standing failures, shown where the reader is: a transient error on a page carries no result worth keeping, so it is kept here instead.</summary>
/// <remarks>
/// Each message stays until the reader closes it.
/// </remarks>
public sealed class FailureMessageService
{
    private readonly Lock gate = new();
    private readonly List<StandingFailureMessage> standing = [];
    private int nextId;

    /// <summary>Raised when the standing messages change.</summary>
    internal event Action? Changed;

    /// <summary>Keeps a message for the page until the reader closes it.</summary>
    public void Show(string message)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(message);

        // The list is shared between callers, so every read and change holds the lock.
        using (gate.EnterScope())
        {
            // Ids start at 1 and rise, so two equal texts remain separate messages.
            standing.Add(new StandingFailureMessage(++nextId, message));
        }

        // Raised outside the lock, so handlers that read Standing do not block on it.
        Changed?.Invoke();
    }

    internal IReadOnlyList<StandingFailureMessage> Standing()
    {
        using (gate.EnterScope())
        {
            // A copy, so the caller may enumerate while messages are added or dismissed.
            return standing.ToArray();
        }
    }

    /// <summary>The reader closes it.</summary>
    internal void Dismiss(StandingFailureMessage message)
    {
        using (gate.EnterScope())
        {
            // A message already dismissed raises no second change.
            if (!standing.Remove(message))
            {
                return;
            }
        }

        Changed?.Invoke();
    }
}
