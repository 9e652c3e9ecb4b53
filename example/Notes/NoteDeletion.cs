using Misadex.Application.Security;
using Misadex.Application.TrashCan;
using Misadex.Application.TrashCan.PutInTrashCan;
using Misadex.Example.Components;

namespace Misadex.Example.Notes;

/// <summary>Deletes a note into the trash can, from where <see cref="NoteRestore"/> brings it back.</summary>
public sealed class NoteDeletion(NoteRecords notes, PutInTrashCan trashCan, ICurrentUser user)
{
    /// <summary>The kind the trash can knows notes by.</summary>
    public const string Kind = "note";

    /// <summary>Deletes the note <paramref name="id"/> for one who holds change-notes; answers whether one was deleted.</summary>
    public async Task<bool> DeleteAsync(string id, CancellationToken cancellationToken = default)
    {
        if (!user.HasPermission(Access.ChangeNotes) || notes.Remove(id) is not { } note)
        {
            return false;
        }

        DeletedDocument snapshot = new(new TrashCanReference(Kind, note.Id),
            [new DeletedField(nameof(Note.Name), Value: note.Name), new DeletedField(nameof(Note.Text), Value: note.Text)]);
        await trashCan.ExecuteAsync(new PutInTrashCanInput(note.Name, snapshot), cancellationToken);
        return true;
    }
}
