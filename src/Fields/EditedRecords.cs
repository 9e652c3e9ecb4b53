namespace Misadex.Web.Components.Fields;

/// <summary>
/// Composes two or more records' <see cref="IEditedRecord"/> contracts (§21.32): <see cref="Together"/>
/// names every record the caller reads from, so a page with more than one record speaks <i>one</i>
/// refresh, one changed-meanwhile set, one per-name conflict state, through the one contract (§7.9, §21.32.5).
/// </summary>
public static class EditedRecords
{
    /// <summary>
    /// One contract over <paramref name="records"/>: changed by inspecting each, and reverted by reverting
    /// each, in the one order they are given: the page's own record first, so a lookup by name (which stops
    /// at the first match, §7.9) reads its own record's copy wherever two of them hold the same member.
    /// </summary>
    public static IEditedRecord Together(params IReadOnlyList<IEditedRecord> records)
    {
        // Both a null list and a null entry are refused here, so Several never has to guard a
        // record before calling it.
        ArgumentNullException.ThrowIfNull(records);

        if (records.Any(record => record == null))
        {
            throw new ArgumentException("Every record edited together is given.", nameof(records));
        }

        // Copied into a new collection, so later changes to the caller's list do not change which
        // records are composed or their order.
        return new Several([..records]);
    }

    private sealed class Several : IEditedRecord
    {
        private readonly IReadOnlyList<IEditedRecord> records;

        public Several(IReadOnlyList<IEditedRecord> records) => this.records = records;

        public bool Changed => records.Any(record => record.Changed);

        public void Revert()
        {
            foreach (var record in records)
            {
                record.Revert();
            }
        }

        public bool Compares(string name) => records.Any(record => record.Compares(name));

        /// <summary>
        /// Goes to the first record that compares the name, so the order the caller gives decides
        /// which copy is read when two records share a member.
        /// </summary>
        public bool MemberChanged(string name) => Owner(name).MemberChanged(name);

        public object? ReadValueOf(string name) => Owner(name).ReadValueOf(name);

        public bool HasConflicts => records.Any(record => record.HasConflicts);

        public IReadOnlyList<string> ChangedMeanwhileBy
        {
            get
            {
                List<string> found = [];
                // Ordinal and distinct. The first time a name appears keeps its place, so the
                // order follows the records and then each record's own order. For example, [A, B]
                // and [B, C] give A, B, C.
                found.AddRange(
                    records.SelectMany(record => record.ChangedMeanwhileBy).Distinct(StringComparer.Ordinal));
                return found.AsReadOnly();
            }
        }

        /// <summary>
        /// A record is asked about a name only when it compares that name. Unlike Owner, every
        /// matching record counts, not just the first.
        /// </summary>
        public bool InConflict(string name) => records.Any(record => record.Compares(name) && record.InConflict(name));

        public bool ChangedByOther(string name) =>
            records.Any(record => record.Compares(name) && record.ChangedByOther(name));

        public void KeepMine(string name)
        {
            // Keeps mine on every record that is in conflict for the name, not only on the owner,
            // so InConflict reads false afterwards.
            foreach (var record in records.Where(record => record.Compares(name) && record.InConflict(name)))
            {
                record.KeepMine(name);
            }
        }

        public bool HasLines(string list) => records.Any(record => record.HasLines(list));

        public LineChange LineState(string list, int index) => Lines(list).LineState(list, index);

        public IReadOnlyList<RemovedLine> RemovedLines(string list) => Lines(list).RemovedLines(list);

        public void RevertLine(string list, int index) => Lines(list).RevertLine(list, index);

        public void RestoreLine(string list, Guid id) => Lines(list).RestoreLine(list, id);

        public bool LineRemovedByOther(string list, int index) => Lines(list).LineRemovedByOther(list, index);

        public void KeepLine(string list, int index) => Lines(list).KeepLine(list, index);

        // True as soon as any of the records reads what is stored anew.
        public bool ReadsWhatIsStored => records.Any(record => record.ReadsWhatIsStored);

        // Refreshes every record in the order given and reports one outcome for all of them together;
        // refused while there are changes that a record reading anew would throw away.
        public async Task<StoredNow> RefreshAsync(CancellationToken cancellationToken = default)
        {
            // Checked before any record refreshes, so a refusal leaves every record as it was
            // instead of leaving some of them re-read.
            if (records.Any(record => record.ReadsWhatIsStored) && Changed)
            {
                throw new InvalidOperationException(
                    "Records edited together have changes, which reading them again would throw away: read again " +
                    "before the person edits.");
            }

            // Refreshed one after another in the given order. If a refresh throws or is cancelled,
            // the records before it have already refreshed.
            List<StoredNow> found = new(records.Count);
            foreach (var record in records)
            {
                found.Add(await record.RefreshAsync(cancellationToken));
            }

            // `Gone` over `Refreshed` over `Unchanged`.
            return found.Contains(StoredNow.Gone)
                ? StoredNow.Gone
                : found.Contains(StoredNow.Refreshed) ? StoredNow.Refreshed : StoredNow.Unchanged;
        }

        /// <summary>
        /// Like Owner, the first record that holds the list answers everything about it, including
        /// reverting and restoring a line.
        /// </summary>
        private IEditedRecord Lines(string list) =>
            records.FirstOrDefault(record => record.HasLines(list))
            ?? throw new ArgumentException(
                list + " is not a list of lines compared by any record edited together.",
                nameof(list));

        private IEditedRecord Owner(string name) =>
            records.FirstOrDefault(record => record.Compares(name))
            ?? throw new ArgumentException(
                name + " is not a member compared by any record edited together.",
                nameof(name));
    }
}
