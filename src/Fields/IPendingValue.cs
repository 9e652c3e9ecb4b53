namespace Misadex.Web.Components.Fields;

/// <summary>
/// A field whose editor, run by a script, may hold an edit that its value has not taken in yet
/// (see <see cref="PendingValues"/>).
/// </summary>
public interface IPendingValue
{
    /// <summary>Whether the editor holds an edit that the field's value has not taken in yet.</summary>
    bool IsBehind { get; }

    /// <summary>Takes the editor's edit into the field's value; completes when it has.</summary>
    Task CatchUpAsync();
}
