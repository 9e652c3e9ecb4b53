using Misadex.Application.Results;

namespace Misadex.Application.TrashCan;

/// <summary>The restores the host registered, by kind, and what stands in the way of bringing an entry back.</summary>
public sealed class TrashCanRestores(IEnumerable<ITrashCanRestore> restores)
{
    /// <summary>The restore of <paramref name="kind"/>; null where none is registered.</summary>
    internal ITrashCanRestore? Find(string kind) => restores.LastOrDefault(restore => restore.Kind == kind);

    /// <summary>Whether every record of <paramref name="contents"/> has a restore registered.</summary>
    internal bool Registered(TrashCanContents contents) => contents.Documents.All(document => Find(document.Record.Kind) is not null);

    /// <summary>
    /// Why <paramref name="contents"/> can't come back now: a record of a kind with no restore, or whose id is held again;
    /// and the record it was deleted from, where its kind's restore says that it is gone.
    /// </summary>
    internal async Task<IReadOnlyList<ResultError>> ObstaclesAsync(TrashCanContents contents, CancellationToken cancellationToken)
    {
        List<ResultError> obstacles = [];
        foreach (TrashCanReference record in contents.Documents.Select(document => document.Record))
        {
            if (Find(record.Kind) is not { } restore)
            {
                obstacles.Add(TrashCanFailures.KindNotRegistered(record));
            }
            else if (await restore.HoldsAsync(record.Id, cancellationToken))
            {
                obstacles.Add(TrashCanFailures.IdTaken(record));
            }
        }

        // Where the owner's kind has no restore, nothing tells whether the owner is there: it stands in no way.
        if (contents.Entry.BelongsTo is { } owner && Find(owner.Kind) is { } ownerRestore
            && !await ownerRestore.HoldsAsync(owner.Id, cancellationToken))
        {
            obstacles.Add(TrashCanFailures.NotRestorable(owner));
        }

        return obstacles;
    }
}
