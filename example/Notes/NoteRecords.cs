namespace Misadex.Example.Notes;

/// <summary>The example's notes, kept in memory for the life of the process; it starts with a few.</summary>
public sealed class NoteRecords
{
    private readonly Lock gate = new();
    private readonly Dictionary<string, Note> notes = new()
    {
        ["1"] = new("1", "Shopping", "Milk, eggs and bread."),
        ["2"] = new("2", "Meeting", "Thursday at ten, in the small room."),
        ["3"] = new("3", "Garden", "Move the bench to the pond."),
    };

    /// <summary>Every note, by id.</summary>
    public IReadOnlyList<Note> All()
    {
        lock (gate)
        {
            return [.. notes.Values.OrderBy(note => note.Id, StringComparer.Ordinal)];
        }
    }

    /// <summary>Whether a note holds <paramref name="id"/>.</summary>
    public bool Holds(string id)
    {
        lock (gate)
        {
            return notes.ContainsKey(id);
        }
    }

    /// <summary>Keeps <paramref name="note"/>.</summary>
    public void Put(Note note)
    {
        lock (gate)
        {
            notes[note.Id] = note;
        }
    }

    /// <summary>Takes the note <paramref name="id"/> away; answers it, or null where there was none.</summary>
    public Note? Remove(string id)
    {
        lock (gate)
        {
            return notes.Remove(id, out Note? note) ? note : null;
        }
    }
}
