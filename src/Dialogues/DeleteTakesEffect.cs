namespace Misadex.Web.Components.Dialogues;

/// <summary>When a <see cref="DialogueForm"/>'s Delete takes effect, and so whether it asks first.</summary>
public enum DeleteTakesEffect
{
    /// <summary>At once: Delete asks for a confirmation of its own.</summary>
    Immediately,

    /// <summary>Only when the form is saved later: a plain Delete button.</summary>
    OnLaterSave,
}
