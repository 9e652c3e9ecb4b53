using Misadex.Application.Audit;

namespace Misadex.Application.TrashCan.PutInTrashCan;

/// <summary>The one call a host's delete makes: it keeps the snapshot of the record it deleted, and of its dependants, as a
/// new entry of the trash can, by the current user and now, and writes the delete into the audit trail.</summary>
public sealed class PutInTrashCan(TrashCanRecords records, AuditWriter audit, TimeProvider time)
{
    public Task<TrashCanEntry> ExecuteAsync(PutInTrashCanInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        IReadOnlyList<DeletedDocument> with = input.With ?? [];
        TrashCanReference record = input.Document.Record;
        TrashCanEntry entry = new(Guid.NewGuid().ToString("N"), input.Title, record, time.GetUtcNow(), audit.Actor(),
            [.. with.Select(document => document.Record)], input.BelongsTo);
        records.Put(new TrashCanContents(entry, [input.Document, .. with]));
        audit.Performed(nameof(PutInTrashCan), TrashCanAudit.Subject(record), AuditChangeKind.Deleted,
            TrashCanAudit.Details(input.Document, back: false));
        return Task.FromResult(entry);
    }
}
