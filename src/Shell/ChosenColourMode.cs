using Misadex.Web.Components.People;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;

namespace Misadex.Web.Components.Shell;

/// <summary>
///     The colour-mode chosen on the request that brought a document down, carried into the
///     interactive work that follows it rather than read again.
/// </summary>
/// <remarks>
///     Read from the request's cookies at the moment that collection can answer, then carried in
///     <see cref="PersistentComponentState" />, because interactive server work cannot ask the
///     request thereafter.
/// </remarks>
internal sealed class ChosenColourMode : IChosenColourMode, IDisposable
{
    /// <summary>
    ///     The key carried in <see cref="PersistentComponentState" /> for the colour-mode
    ///     choice.
    /// </summary>
    private const string StateKey = "misadex.colour-mode";

    private readonly PersistingComponentStateSubscription subscription;

    public ChosenColourMode(PersistentComponentState state, IHttpContextAccessor requests)
    {
        ArgumentNullException.ThrowIfNull(state);
        ArgumentNullException.ThrowIfNull(requests);

        // A value carried from prerendering wins; the cookie is read only on the first pass, while
        // the request is still reachable. On a later interactive pass with nothing carried, the
        // request is absent and the choice falls to System.
        Preference = state.TryTakeFromJson<ColourModePreference>(StateKey, out var carried)
            ? carried
            : ColourModeCookie.Read(requests.HttpContext);

        // The choice is written back when state is persisted, so the interactive pass that follows
        // takes it above instead of asking a request it cannot see.
        subscription = state.RegisterOnPersisting(() =>
        {
            state.PersistAsJson(StateKey, Preference);
            return Task.CompletedTask;
        });
    }

    /// <summary>
    ///     The choice made, with absent and unreadable values falling to
    ///     <see cref="ColourModePreference.System" />.
    /// </summary>
    public ColourModePreference Preference { get; }

    /// <summary>
    /// Ends the persisting registration so the callback does not outlive this instance.
    /// </summary>
    public void Dispose() => subscription.Dispose();
}
