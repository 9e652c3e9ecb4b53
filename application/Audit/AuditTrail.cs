namespace Misadex.Application.Audit;

/// <summary>Every audit record written, in the order written, with the details of each; kept in memory for the life of
/// the process, and never changed once written.</summary>
public sealed class AuditTrail
{
    private readonly Lock gate = new();
    private readonly List<AuditRecord> records = [];
    private readonly Dictionary<Guid, IReadOnlyList<AuditDetail>> details = [];

    /// <summary>Adds <paramref name="record"/> after all the others.</summary>
    internal void Append(AuditRecord record, IReadOnlyList<AuditDetail> changed)
    {
        lock (gate)
        {
            records.Add(record);
            details[record.Id] = changed;
        }
    }

    /// <summary>Up to <paramref name="count"/> records, newest first, after the <paramref name="offset"/> newest; and
    /// whether older ones remain.</summary>
    internal (IReadOnlyList<AuditRecord> Records, bool MoreRemain) Page(int offset, int count)
    {
        lock (gate)
        {
            int newest = records.Count - 1 - offset;
            List<AuditRecord> page = [];
            for (int index = newest; index >= 0 && page.Count < count; index--)
            {
                page.Add(records[index]);
            }
            return (page, newest - page.Count >= 0);
        }
    }

    /// <summary>The details of the record <paramref name="id"/>; null where there is no such record.</summary>
    internal IReadOnlyList<AuditDetail>? DetailsOf(Guid id)
    {
        lock (gate)
        {
            return details.GetValueOrDefault(id);
        }
    }
}
