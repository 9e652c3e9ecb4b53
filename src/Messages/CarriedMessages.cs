using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Misadex.Web.Components.Messages;

/// <summary>What the next page was carrying to show, whether the next page is the next request or the same page in a moment.</summary>
/// <remarks>
/// What was read from the request while the page was prerendered is persisted with the page's state, so the interactive render that follows takes the same messages rather than finding the request already gone.
/// </remarks>
internal sealed class CarriedMessages : IDisposable
{
    /// <summary>The key of what was saved when the outer page was prerendered.</summary>
    private const string StateKey = "misadex-messages";

    private readonly PersistentComponentState? state;
    private readonly IHttpContextAccessor? requests;
    private readonly PersistingComponentStateSubscription? subscription;
    private bool taken;
    private List<CarriedMessage> read = [];

    public CarriedMessages(IServiceProvider services)
    {
        ArgumentNullException.ThrowIfNull(services);

        state = services.GetService<PersistentComponentState>();
        requests = services.GetService<IHttpContextAccessor>();
        // Only what the prerender read from the cookie is persisted; an empty read saves nothing,
        // so the interactive render then finds no state.
        subscription = state?.RegisterOnPersisting(() =>
        {
            if (read.Count > 0)
            {
                state!.PersistAsJson(StateKey, read);
            }

            return Task.CompletedTask;
        });
    }

    /// <summary>Takes what it was carrying, once, and nothing for those asking a second time.</summary>
    public IReadOnlyList<CarriedMessage> Take(bool interactive)
    {
        // A second call gets nothing, so each message is shown at most once per page.
        if (taken)
        {
            return [];
        }

        taken = true;
        if (interactive)
        {
            // Persisted state comes back from the client and is filtered like the cookie, dropping
            // anything malformed.
            return state is not null && state.TryTakeFromJson<List<CarriedMessage>>(StateKey, out var carried) && carried is not null
                ? [.. carried.Where(message => message is { IsWellFormed: true })]
                : [];
        }

        // Kept in read so the persisting callback can hand the same messages to the interactive
        // render; with no current request there is nothing to read.
        return (read = requests?.HttpContext is { } context ? [.. MessageCookie.Take(context)] : []);
    }

    public void Dispose()
        => subscription?.Dispose();
}
