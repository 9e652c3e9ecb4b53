namespace Misadex.Web.Components.Dialogues;

/// <summary>
///     A question asked of the reader before a dialogue's form is accepted: 'are you sure you want
///     to…?'
/// </summary>
public sealed record SaveQuestion(string Question, string Body)
{
    /// <summary>
    ///     What the confirming button is called, where the question names one.
    /// </summary>
    public string? ConfirmLabel { get; init; }
}
