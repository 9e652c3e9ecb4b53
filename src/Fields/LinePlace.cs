using System.Globalization;

namespace Misadex.Web.Components.Fields
{
    /// <summary>
    /// Where one line of a list is, reached by its path from the record: which <c>Lines</c>,
    /// what owns that list in the <b>read</b> record and in the <b>current</b> one, the index
    /// of the line in the current record and whether such an index was given, the line as
    /// read and the line as it was edited, and the member asked after.
    /// </summary>
    /// <remarks>
    /// The list is looked up by its name among the lists of the owner (<see cref="ILineList"/>).
    /// The current line is taken at the index in the current record. The read line is found
    /// by the id of that line, not by the index.
    /// </remarks>
    internal sealed record LinePlace(
        ILineList List,
        object ReadOwner,
        object CurrentOwner,
        int? Index,
        object ReadLine,
        object CurrentLine,
        string Member)
    {
        /// <summary>
        /// Returns null when the path leads nowhere: an unknown list name, an index out of range,
        /// or a path that ends past a line without naming a member.
        /// </summary>
        public static LinePlace Find(IReadOnlyList<ILineList> lists, object read, object current, string path)
        {
            var segments = path.Split('.');
            object readOwner = read;
            object currentOwner = current;
            IReadOnlyList<ILineList> available = lists;
            for (var segment = 0; segment < segments.Length; segment++)
            {
                // A segment without a well-formed "[n]" counts as a bare name, so "Lines[x]" is
                // looked up whole and finds no list.
                var (name, index) = Parse(segments[segment]);
                var list = available.FirstOrDefault(each => each.Name == name);
                if (list is null) return null;

                if (index is null)
                {
                    // The list itself, not a line of it.
                    return segment == segments.Length - 1
                        ? new LinePlace(list, readOwner, currentOwner, null, null, null, null)
                        : null;
                }

                var lines = list.Items(currentOwner).Cast<object>().ToList();
                // Lines are matched across records by id, so two lines sharing one would make the
                // read line ambiguous.
                if (lines.Select(list.IdOf).Distinct().Count() != lines.Count)
                    throw new InvalidOperationException(
                        "Two lines of " + list.Name + " have the same id. A line copied to make another is "
                        + "given a new one — Guid.NewGuid().");
                if (index.Value < 0 || index.Value >= lines.Count) return null;

                var line = lines[index.Value];
                // The index holds only in the current record; lines may have been added, removed
                // or moved since the read.
                var readLine = LineComparison.Find(list, readOwner, list.IdOf(line));
                if (segment == segments.Length - 1)
                    return new LinePlace(list, readOwner, currentOwner, index.Value, readLine, line, null);

                // A member of the line: the rest of the path names no list of it.
                var next = segments[segment + 1];
                // A next segment with an index, or naming an inner list, means the path goes
                // deeper; anything else is a member path, possibly dotted.
                if (!next.Contains('[', StringComparison.Ordinal)
                    && list.Lists.All(inner => inner.Name != next))
                    return new LinePlace(list, readOwner, currentOwner, index.Value, readLine, line,
                        string.Join('.', segments[(segment + 1)..]));

                // Descending: the next segment is looked up among the inner lists, and the lines
                // found become the owners in both records.
                available = list.Lists;
                readOwner = readLine;
                currentOwner = line;
            }
            return null;    // a path always looks at a line or a member
        }

        private static (string Name, int? Index) Parse(string segment)
        {
            var open = segment.IndexOf('[', StringComparison.Ordinal);
            if (open < 0 || !segment.EndsWith(']')) return (segment, null);
            // NumberStyles.None admits digits only, so a sign or spaces make the segment a bare
            // name; "Lines[2]" gives ("Lines", 2).
            return int.TryParse(segment[(open + 1)..^1], NumberStyles.None, CultureInfo.InvariantCulture, out var index)
                ? (segment[..open], index)
                : (segment, null);
        }
    }

    /// <summary>
    /// What a merge of lines found: members both people changed to different values
    /// (<see cref="Conflicts"/>), members somebody else changed since the read
    /// (<see cref="Meanwhile"/>), and lines the person changed that somebody else removed
    /// (<see cref="RemovedByOther"/>).
    /// </summary>
    internal sealed class LineMergeState
    {
        /// <summary>
        /// Kept from one merge to the next through the open state, so a conflict outlives a save
        /// where nobody touched the member.
        /// </summary>
        public HashSet<(Guid Line, string Member)> Conflicts { get; } = [];
        public HashSet<(Guid Line, string Member)> Meanwhile { get; } = [];
        public HashSet<Guid> RemovedByOther { get; } = [];
    }
}
