using Misadex.Application.Audit;
using Misadex.Application.Results;

namespace Misadex.Application.TrashCan.RestoreFromTrashCan;

/// <summary>
/// Brings an entry of the trash can back, its record first and then those deleted with it, each through the restore of
/// its kind, and takes the entry out; refused while anything stands in the way (see
/// <see cref="ReadTrashCanEntry.TrashCanEntryView.Obstacles"/>). Answers the record brought back.
/// </summary>
public sealed class RestoreFromTrashCan(TrashCanRecords records, TrashCanRestores restores, AuditWriter audit)
{
    public async Task<Result<TrashCanReference>> ExecuteAsync(RestoreFromTrashCanInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        if (records.Find(input.Id) is not { } contents)
        {
            return Result.Failure<TrashCanReference>(audit.Refused(nameof(RestoreFromTrashCan), TrashCanAudit.Entry(input.Id),
                TrashCanFailures.EntryGone(input.Id), []));
        }

        TrashCanReference record = contents.Entry.Record;
        AuditSubject subject = TrashCanAudit.Subject(record);
        IReadOnlyList<AuditDetail> details = TrashCanAudit.Details(contents.Documents[0], back: true);
        IReadOnlyList<ResultError> obstacles = await restores.ObstaclesAsync(contents, cancellationToken);
        if (obstacles.Count > 0)
        {
            audit.Refused(nameof(RestoreFromTrashCan), subject, obstacles[0], details);
            return Result.Failure<TrashCanReference>(obstacles);
        }

        foreach (DeletedDocument document in contents.Documents)
        {
            // Every kind has a restore: an obstacle says so otherwise.
            if (!await restores.Find(document.Record.Kind)!.RestoreAsync(document, cancellationToken))
            {
                return Result.Failure<TrashCanReference>(audit.Refused(nameof(RestoreFromTrashCan), subject,
                    TrashCanFailures.Unreadable(document.Record), details));
            }
        }

        records.Remove(input.Id);
        audit.Performed(nameof(RestoreFromTrashCan), subject, AuditChangeKind.Restored, details);
        return Result.Success(record);
    }
}
