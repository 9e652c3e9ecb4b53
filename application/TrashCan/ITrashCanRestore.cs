namespace Misadex.Application.TrashCan;

/// <summary>
/// How the deleted records of one kind come back: a host registers one for each kind its deletes put in the trash can
/// (<see cref="TrashCanServices.AddTrashCanRestore{TRestore}"/>). Without one, the records of the kind stay where they
/// are until they are purged.
/// </summary>
public interface ITrashCanRestore
{
    /// <summary>The kind whose records this brings back, as the deletes name it.</summary>
    string Kind { get; }

    /// <summary>Whether a record of the kind holds <paramref name="id"/> now.</summary>
    Task<bool> HoldsAsync(string id, CancellationToken cancellationToken);

    /// <summary>Puts the record back as <paramref name="document"/> holds it; false where it can't read the document as a
    /// record of its kind, and then it puts nothing back.</summary>
    Task<bool> RestoreAsync(DeletedDocument document, CancellationToken cancellationToken);
}
