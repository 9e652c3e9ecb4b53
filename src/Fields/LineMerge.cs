using Misadex.Application.Persistence;

namespace Misadex.Web.Components.Fields
{
    /// <summary>
    /// Writes a form's lines of one list into an owner of the record that is saved now,
    /// against the read record they were taken from and the edited one they are being saved from.
    /// </summary>
    internal static class LineMerge
    {
        /// <summary>
        /// Open is the state from the last merge and is only read; state collects what this merge
        /// finds.
        /// </summary>
        public static void Merge(ILineList list, object before, object mine, object theirs, object next,
                                 LineMergeState open, LineMergeState state)
        {
            var (read, readOwn) = Lines(list, before);

            var edited = list.Items(mine).Cast<object>().ToList();
            var (stored, storedOwn) = Lines(list, theirs);

            var target = list.Items(next);
            var result = new Dictionary<Guid, object>(stored.Count);
            // Starts from the saved record's lines, so lines somebody else added stay unless
            // removed below.
            foreach (var line in target) result[list.IdOf(line)] = line;

            // A line the person removed goes, if the record that is saved still has it.
            foreach (var id in read.Keys.Where(each => stored.ContainsKey(each)
                                                       && edited.All(line => list.IdOf(line) != each)))
                result.Remove(id);

            foreach (var line in edited)
            {
                var id = list.IdOf(line);

                // On both sides: members merge one by one into the line already in result.
                if (stored.ContainsKey(id) && read.TryGetValue(id, out var source))
                {
                    Members(list, id, source, line, stored[id], result[id], open, state);
                    continue;
                }

                // Removed by somebody else: it comes back only if the person changed it.
                if (read.TryGetValue(id, out var old))
                {
                    // An unchanged line somebody else removed stays removed.
                    if (LineComparison.LineDiffers(list, old, line))
                    {
                        result[id] = list.CopyLine(line);
                        state.RemovedByOther.Add(id);
                    }
                    continue;
                }

                // New from the person: added.
                result[id] = list.CopyLine(line);
                // A line that came back earlier is no longer in the read record, so it would
                // otherwise lose its mark.
                if (open.RemovedByOther.Contains(id)) state.RemovedByOther.Add(id);
            }

            // If the person kept the read lines in their order, the order of the record that is
            // saved stands and the form's other lines go in after the line they follow; otherwise
            // the form's order stands and the saved record's other lines go in the same way.
            var formed = edited.Select(list.IdOf).ToList();
            var kept = readOwn.Where(formed.Contains).ToList();
            // Example: read A,B,C, form C,A, saved A,B,D. Kept A,C differs from C,A, so the form's
            // order leads and gives C,A,B,D with D placed after B.
            var (ahead, behind) = kept.SequenceEqual(formed.Where(kept.Contains)) ? (formed, storedOwn) : (storedOwn, formed);

            // Ids no longer in result are dropped from the leading order.
            var order = behind.Where(result.ContainsKey).ToList();
            for (var at = 0; at < ahead.Count; at++)
            {
                var id = ahead[at];
                if (result.ContainsKey(id) && !order.Contains(id))
                {
                    // Placed right after the nearest earlier id of the other order already
                    // present, or first if none precedes it.
                    var place = ahead.Take(at).LastOrDefault(order.Contains);
                    order.Insert(place == default ? 0 : order.IndexOf(place) + 1, id);
                }
            }

            // The list is rebuilt in place, so the owner keeps its own list instance.
            target.Clear();
            foreach (var id in order) target.Add(result[id]);
        }

        /// <summary>
        /// Sets on the line that is saved each member of one line the person changed, notes
        /// the members somebody else changed meanwhile and where the two differ, and merges
        /// the lists of the line.
        /// </summary>
        private static void Members(ILineList list, Guid id, object before, object mine, object theirs, object next,
                                    LineMergeState open, LineMergeState state)
        {
            foreach (var member in list.Members)
            {
                // Changes are judged against the read value on both sides, not by comparing mine
                // to theirs.
                var changed = !ValueComparison.Same(member.ValueIn(before), member.ValueIn(mine));
                var otherChanged = !ValueComparison.Same(member.ValueIn(before), member.ValueIn(theirs));

                // Changed by somebody else since the read.
                if (otherChanged)
                    state.Meanwhile.Add((id, member.Name));
                if (!changed)
                    continue;
                if (member.Set is null)
                    throw new InvalidOperationException(
                        member.Name + " on a line of " + list.Name + " was changed, and a record read again keeps "
                        + "the person's changes by setting them: list it with "
                        + "Member(..., line => line.X, (line, value) => line.X = value).");
                // The person's value is written even over a value somebody else changed; the clash
                // is only noted.
                member.Set(next, member.ValueIn(mine));
                // A conflict when the saved value differs from the person's and somebody else
                // changed the member, or it was a conflict already and nobody changed it since.
                var stillInConflict = open.Conflicts.Contains((id, member.Name)) && !otherChanged;
                // A member both set to the same value is no conflict.
                if ((otherChanged || stillInConflict) && !ValueComparison.Same(member.ValueIn(theirs), member.ValueIn(mine)))
                    state.Conflicts.Add((id, member.Name));
            }

            foreach (var inner in list.Lists)
                Merge(inner, before, mine, theirs, next, open, state);
        }

        private static (Dictionary<Guid, object> Lines, List<Guid> Order)
            Lines(ILineList list, object owner)
        {
            var byId = new Dictionary<Guid, object>();
            var order = new List<Guid>();
            foreach (var line in list.Items(owner))
            {
                var id = list.IdOf(line);
                if (!byId.TryAdd(id, line))
                    throw new InvalidOperationException(
                        "Two lines of " + list.Name + " have the same id. A line copied to make another is "
                        + "given a new one — Guid.NewGuid().");
                order.Add(id);
            }
            return (byId, order);
        }
    }
}
