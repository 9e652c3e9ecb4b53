namespace Misadex.Web.Components.Dialogues;

/// <summary>How a dialogue ended.</summary>
public enum DialogueOutcome
{
    Cancelled,
    Saved,
    Deleted,
}
