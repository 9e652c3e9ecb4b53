namespace Misadex.Example.Notes;

/// <summary>The example's own kind of record: a note, with a name and a text.</summary>
/// <param name="Id">The note's id.</param>
/// <param name="Name">What the note is called.</param>
/// <param name="Text">What it says.</param>
public sealed record Note(string Id, string Name, string Text);
