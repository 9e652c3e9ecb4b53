using Misadex.Application.Results;

namespace Misadex.Application.TrashCan.ReadTrashCanEntry;

/// <summary>Reads an entry of the trash can: the snapshots of its records and their fields, and what stands in the way of
/// restoring it.</summary>
public sealed class ReadTrashCanEntry(TrashCanRecords records, TrashCanRestores restores)
{
    public async Task<Result<TrashCanEntryView>> ExecuteAsync(ReadTrashCanEntryInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        if (records.Find(input.Id) is not { } contents)
        {
            return Result.Failure<TrashCanEntryView>(TrashCanFailures.EntryGone(input.Id));
        }

        IReadOnlyList<ResultError> obstacles = await restores.ObstaclesAsync(contents, cancellationToken);
        return Result.Success(new TrashCanEntryView(contents, obstacles, restores.Registered(contents), MayPurge: true));
    }
}
