using Misadex.Application.TrashCan;

namespace Misadex.Example.Notes;

/// <summary>How a deleted note comes back from the trash can; its deletes put it in (see <see cref="NoteDeletion"/>).</summary>
public sealed class NoteRestore(NoteRecords notes) : ITrashCanRestore
{
    public string Kind => NoteDeletion.Kind;

    public Task<bool> HoldsAsync(string id, CancellationToken cancellationToken) => Task.FromResult(notes.Holds(id));

    public Task<bool> RestoreAsync(DeletedDocument document, CancellationToken cancellationToken)
    {
        string? name = document.Fields.FirstOrDefault(field => field.Name == nameof(Note.Name))?.Value;
        string? text = document.Fields.FirstOrDefault(field => field.Name == nameof(Note.Text))?.Value;
        if (name is null || text is null)
        {
            return Task.FromResult(false);
        }

        notes.Put(new Note(document.Record.Id, name, text));
        return Task.FromResult(true);
    }
}
