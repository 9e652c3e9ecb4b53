namespace Misadex.Application.TrashCan.PutInTrashCan;

/// <summary>A record a host's delete has just taken away, as the trash can is to keep it.</summary>
/// <param name="Title">The record's title, such as a customer's name.</param>
/// <param name="Document">The record's snapshot.</param>
/// <param name="With">The snapshots of the records deleted together with it; none where it had no dependants.</param>
/// <param name="BelongsTo">The record it was deleted from, which stays; null where it belongs to none.</param>
public sealed record PutInTrashCanInput(
    string Title,
    DeletedDocument Document,
    IReadOnlyList<DeletedDocument>? With = null,
    TrashCanReference? BelongsTo = null);
