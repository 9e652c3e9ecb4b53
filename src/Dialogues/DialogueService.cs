using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace Misadex.Web.Components.Dialogues;

/// <summary>
/// Opens a dialogue from a component, wherever the page happens to be. Several may stand open at once.
/// </summary>
public sealed class DialogueService
{
    internal event Action? Changed;

    private readonly List<OpenDialogue> standing = [];
    private int hosts;

    internal IReadOnlyList<OpenDialogue> Standing => standing;

    public Task<DialogueResult<TResult>> OpenAsync<TContent, TResult>(Dictionary<string, object?>? parameters = null)
        where TContent : IComponent
    {
        // With no host rendered, the returned task would never complete, so the call fails at once
        // instead.
        if (hosts == 0)
        {
            throw new InvalidOperationException(
                "No DialogueHost is rendered, so the dialogue would never open. ApplicationShell renders one where AddDialogues() registered the service; a layout without the shell renders <DialogueHost />.");
        }
        // Closed is handed to the dialogue, so however it ends, whether by button, browser close
        // or CancelAllAsync, it leaves the list the same way.
        var dialogue = new OpenDialogue<TResult>(typeof(TContent), parameters, Closed);
        standing.Add(dialogue);
        // Hosts render again from Standing when this fires; the newest dialogue is last, on top of
        // the others.
        Changed?.Invoke();
        return dialogue.Answer;
    }

    /// <summary>
    /// For a body with nothing to hand back: the caller only waits until the dialogue is done.
    /// </summary>
    public Task ShowAsync<TContent>(Dictionary<string, object?>? parameters = null)
        where TContent : IComponent =>
        OpenAsync<TContent, bool>(parameters);

    internal async Task CancelAllAsync()
    {
        // Snapshotted: cancelling a dialogue removes it from the list through the same path a click would.
        foreach (var dialogue in standing.ToArray())
        {
            // Dialogues are cancelled one at a time, in the order they opened, each awaited before
            // the next.
            await dialogue.CancelAsync();
        }
    }

    internal void HostArrived() => hosts++;

    /// <summary>
    /// A count rather than a flag, so the service stays usable while any one of several hosts
    /// remains rendered.
    /// </summary>
    internal void HostLeft() => hosts--;

    private void Closed(OpenDialogue dialogue)
    {
        standing.Remove(dialogue);
        Changed?.Invoke();
    }
}
