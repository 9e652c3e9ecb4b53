using Misadex.Application.Results;

namespace Misadex.Application.TrashCan.ListTrashCan;

/// <summary>Lists the entries of the trash can, newest first: all of them, those of one kind, or those deleted from one
/// record.</summary>
public sealed class ListTrashCan(TrashCanRecords records)
{
    public Task<Result<IReadOnlyList<TrashCanListing>>> ExecuteAsync(ListTrashCanInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        IReadOnlyList<TrashCanEntry> entries = records.Where(entry =>
            (input.Kind is null || entry.Record.Kind == input.Kind) && (input.BelongsTo is null || entry.BelongsTo == input.BelongsTo));
        return Task.FromResult(Result.Success<IReadOnlyList<TrashCanListing>>([.. entries.Select(entry => new TrashCanListing(entry))]));
    }
}
