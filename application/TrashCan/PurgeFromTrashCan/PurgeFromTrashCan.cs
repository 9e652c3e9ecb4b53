using Misadex.Application.Audit;
using Misadex.Application.Results;

namespace Misadex.Application.TrashCan.PurgeFromTrashCan;

/// <summary>Destroys an entry of the trash can for good, with the records deleted with it.</summary>
public sealed class PurgeFromTrashCan(TrashCanRecords records, AuditWriter audit)
{
    public Task<Result> ExecuteAsync(PurgeFromTrashCanInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        // Found and taken out in two steps: a purge meanwhile leaves nothing to take out, and the entry is gone.
        if (records.Find(input.Id) is not { } contents || !records.Remove(input.Id))
        {
            return Task.FromResult(Result.Failure(audit.Refused(nameof(PurgeFromTrashCan), TrashCanAudit.Entry(input.Id),
                TrashCanFailures.EntryGone(input.Id), [])));
        }

        audit.Performed(nameof(PurgeFromTrashCan), TrashCanAudit.Subject(contents.Entry.Record), AuditChangeKind.Purged,
            TrashCanAudit.Details(contents.Documents[0], back: false));
        return Task.FromResult(Result.Success());
    }
}
