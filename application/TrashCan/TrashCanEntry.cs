using Misadex.Application.Audit;

namespace Misadex.Application.TrashCan;

/// <summary>One delete as the trash can keeps it: a record, and the records deleted together with it.</summary>
/// <param name="Id">The entry's own id, by which it is read, restored and purged.</param>
/// <param name="Title">The record's title as it was when deleted, such as a customer's name.</param>
/// <param name="Record">The record deleted.</param>
/// <param name="DeletedAt">When.</param>
/// <param name="DeletedBy">By whom.</param>
/// <param name="With">The records deleted together with it, its dependants; they come back and go with it.</param>
/// <param name="BelongsTo">The record it was deleted from, which was not deleted; null where it belongs to none.</param>
public sealed record TrashCanEntry(
    string Id,
    string Title,
    TrashCanReference Record,
    DateTimeOffset DeletedAt,
    AuditActor DeletedBy,
    IReadOnlyList<TrashCanReference> With,
    TrashCanReference? BelongsTo);
