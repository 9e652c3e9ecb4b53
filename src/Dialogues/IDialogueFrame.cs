namespace Misadex.Web.Components.Dialogues;

/// <summary>The element a dialogue stands in: a <see cref="DialogueForm"/> or a <see cref="DialogueView"/>.</summary>
internal interface IDialogueFrame
{
    /// <summary>Asks the browser to close the element; false where it was never opened there.</summary>
    Task<bool> CloseElementAsync();
}
