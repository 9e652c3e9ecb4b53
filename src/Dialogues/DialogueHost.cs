using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace Misadex.Web.Components.Dialogues;

/// <summary>
///     Renders the dialogues standing over the page, each with its own cascading value. Put it at
///     the root of the page, above everything that opens a dialogue; leaving the page cancels them.
/// </summary>
public class DialogueHost : ComponentBase, IDisposable
{
    [Inject]
    private NavigationManager Addresses { get; set; } = null!;

    [Inject]
    private DialogueService Dialogues { get; set; } = null!;

    /// <summary>
    /// Subscribes only after announcing itself to the service.
    /// </summary>
    protected override void OnInitialized()
    {
        Dialogues.HostArrived();
        Dialogues.Changed += Rerender;
        Addresses.LocationChanged += PageChanged;
    }

    public void Dispose()
    {
        Dialogues.HostLeft();
        Dialogues.Changed -= Rerender;
        Addresses.LocationChanged -= PageChanged;
    }

    /// <summary>
    /// Changes can come from outside the renderer's context, so the rerender is dispatched onto it.
    /// </summary>
    private void Rerender()
        => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Any navigation, including within the same page, cancels every standing dialogue.
    /// </summary>
    private void PageChanged(object? sender, LocationChangedEventArgs args)
        => InvokeAsync(Dialogues.CancelAllAsync);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        foreach (var dialogue in Dialogues.Standing)
        {
            builder.OpenComponent<CascadingValue<OpenDialogue>>(0);
            builder.AddComponentParameter(1, nameof(CascadingValue<OpenDialogue>.Value), dialogue);
            builder.AddComponentParameter(2, nameof(CascadingValue<OpenDialogue>.IsFixed), true);
            builder.AddComponentParameter(3, "ChildContent",
                (RenderFragment)(content => content.AddContent(4, dialogue.RenderContent)));
            // Keyed by the dialogue, so closing one does not move another's component, element and
            // script state onto a different dialogue.
            builder.SetKey(dialogue);
            builder.CloseComponent();
        }
    }
}
