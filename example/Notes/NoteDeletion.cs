using Misadex.Application.TrashCan;
using Misadex.Application.TrashCan.PutInTrashCan;

namespace Misadex.Example.Notes;

/// <summary>Deletes a note into the trash can, from where <see cref="NoteRestore"/> brings it back.</summary>
public sealed class NoteDeletion(NoteRecords notes, PutInTrashCan trashCan)
{
	/// <summary>The kind the trash can knows notes by.</summary>
	public const string Kind = "note";

	/// <summary>Deletes the note <paramref name="id"/>; answers whether there was one.</summary>
	public async Task<bool> DeleteAsync(string id, CancellationToken cancellationToken = default)
	{
		if (notes.Remove(id) is not { } note)
			return false;

		DeletedDocument snapshot = new(new TrashCanReference(Kind, note.Id),
			[new DeletedField(nameof(Note.Name), Value: note.Name), new DeletedField(nameof(Note.Text), Value: note.Text)]);
		await trashCan.ExecuteAsync(new PutInTrashCanInput(note.Name, snapshot), cancellationToken);
		return true;
	}
}
