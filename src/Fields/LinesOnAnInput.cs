using System.Collections;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// A line removed from a list of lines: its id, the line itself, the place it held in
/// what was read, and its place among the lines left.
/// </summary>
public sealed record RemovedLine(Guid Id, object Line, int ReadIndex, int Place);

/// <summary>
/// One list of lines as it was listed: the path it is named by, the line's type, the
/// members compared, the names ignored, the members that have no setter, and the lists
/// of lines the line carries in turn.
/// </summary>
public sealed record LinesListed(
    string Path,
    Type LineType,
    IReadOnlyList<string> Members,
    IReadOnlyList<string> Ignored,
    IReadOnlyList<string> WithoutSetter,
    IReadOnlyList<string> Lists);

/// <summary>
/// The members of a line of a list: Member adds one, Ignore leaves one out, Lines names
/// a list the line carries in turn. Each name may be listed only once.
/// </summary>
public sealed class LineMembers<TLine> where TLine : class
{
    private readonly List<LineMember> members = [];
    private readonly List<string> ignored = [];
    private readonly List<ILineList> lists = [];

    internal IReadOnlyList<LineMember> Compared => members;
    internal IReadOnlyList<string> IgnoredNames => ignored;
    internal IReadOnlyList<ILineList> Lists => lists;

    /// <summary>Names one of the line's members by the way of reading it.</summary>
    public LineMembers<TLine> Member<TValue>(string name, Func<TLine, TValue> value)
    {
        ArgumentNullException.ThrowIfNull(value);
        return Add(name, new LineMember(name, line => value((TLine)line), null));
    }

    /// <summary>
    /// Names one of the line's members by the way of reading it and the way of setting it.
    /// </summary>
    public LineMembers<TLine> Member<TValue>(string name, Func<TLine, TValue> value, Action<TLine, TValue> set)
    {
        ArgumentNullException.ThrowIfNull(value);
        ArgumentNullException.ThrowIfNull(set);
        // The value handed to set is cast to TValue, so it must be of that type or null for a
        // reference type; anything else throws on the cast.
        return Add(name, new LineMember(name, line => value((TLine)line), (line, given) => set((TLine)line, (TValue)given)));
    }

    /// <summary>
    /// Leaves one of the line's members out.
    /// </summary>
    public LineMembers<TLine> Ignore(string name)
    {
        Unlisted(name);
        ignored.Add(name);
        return this;
    }

    /// <summary>
    /// Names a list of lines the line carries in turn, by the way of finding it on the
    /// line, the way of knowing each of those lines by its id, the way of making a copy
    /// of one, and the members of those lines.
    /// </summary>
    public LineMembers<TLine> Lines<TInner>(
        string name,
        Func<TLine, IList<TInner>> lines,
        Func<TInner, Guid> id,
        Func<TInner, TInner> copy,
        Action<LineMembers<TInner>> listed) where TInner : class
    {
        Unlisted(name);
        lists.Add(LineList<TInner>.Of(name, owner => lines((TLine)owner), id, copy, listed));
        return this;
    }

    private LineMembers<TLine> Add(string name, LineMember member)
    {
        Unlisted(name);
        members.Add(member);
        return this;
    }

    private void Unlisted(string name)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        // Members, ignored names and lists share one set of names, so a name given as a member
        // cannot also be ignored or named as a list.
        if (members.Exists(member => member.Name == name)
            || ignored.Contains(name)
            || lists.Exists(list => list.Name == name))
        {
            throw new ArgumentException($"{name} is listed twice on {typeof(TLine).Name}.", nameof(name));
        }
    }
}

/// <summary>
/// One member of a line, by the way of reading it and, where one was given, the way of
/// setting it.
/// </summary>
internal sealed record LineMember(string Name, Func<object, object?> ValueIn, Action<object, object?>? Set);

/// <summary>
/// One list of lines on an owner: the list an owner holds, the id each line is known by,
/// how a copy of a line is made, and the members the lines are read by.
/// </summary>
internal sealed class LineList<TLine> : ILineList where TLine : class
{
    private readonly Func<object, IList<TLine>> lines;
    private readonly Func<TLine, Guid> id;
    private readonly Func<TLine, TLine> copy;
    private readonly LineMembers<TLine> listed;

    private LineList(string name, Func<object, IList<TLine>> lines, Func<TLine, Guid> id, Func<TLine, TLine> copy, LineMembers<TLine> listed)
    {
        Name = name;
        this.lines = lines;
        this.id = id;
        this.copy = copy;
        this.listed = listed;
    }

    public string Name { get; }
    public Type LineType => typeof(TLine);
    public IReadOnlyList<LineMember> Members => listed.Compared;
    public IReadOnlyList<string> Ignored => listed.IgnoredNames;
    public IReadOnlyList<ILineList> Lists => listed.Lists;

    public static LineList<TLine> Of(
        string name,
        Func<object, IList<TLine>> lines,
        Func<TLine, Guid> id,
        Func<TLine, TLine> copy,
        Action<LineMembers<TLine>> members)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        // A name holding a dot or bracket would clash with the paths Listed builds, which join
        // names with "." and "[].".
        if (name.Contains('.', StringComparison.Ordinal) || name.Contains('[', StringComparison.Ordinal))
        {
            throw new ArgumentException(
                $"{name} names lines by a path. A list of lines is named by a member of its own owner — list lines " +
                $"in a section on a line of their own, or move the list onto the input.", nameof(name));
        }
        ArgumentNullException.ThrowIfNull(lines);
        ArgumentNullException.ThrowIfNull(id);
        ArgumentNullException.ThrowIfNull(copy);
        ArgumentNullException.ThrowIfNull(members);

        // The members are listed once, when the list is made, and are kept for every comparison
        // after.
        var listed = new LineMembers<TLine>();
        members(listed);
        return new LineList<TLine>(name, lines, id, copy, listed);
    }

    public IList Items(object owner)
    {
        // A null list throws rather than reading as empty, so an owner with no lines must hold an
        // empty list.
        var items = lines(owner)
                    ?? throw new InvalidOperationException($"{Name} is null on a {owner.GetType().Name}. Give it an empty list where it has no lines.");
        // Arrays are fixed in size and read-only wrappers refuse changes, and lines are added to
        // and removed from this list, so both are refused here.
        if (items is not IList { IsFixedSize: false, IsReadOnly: false } editable)
        {
            throw new InvalidOperationException($"{Name} is not a list Misadex can add lines to and remove them from, such as a List<{typeof(TLine).Name}>.");
        }
        return editable;
    }

    public Guid IdOf(object line)
    {
        var id = this.id((TLine)line);
        // An empty id would make every new line look like the same line, so each line must carry
        // its own id.
        if (id == Guid.Empty)
        {
            throw new InvalidOperationException(
                $"A line of {Name} has no id. Give each {typeof(TLine).Name} an id when it is made — Guid.NewGuid() — so it is " +
                $"known as the same line in what was read and in what is edited.");
        }
        return id;
    }

    public object CopyLine(object line)
    {
        var copy = this.copy((TLine)line);
        // A copy that returns the line itself would let edits reach what was read, and then no
        // change would ever be seen.
        return ReferenceEquals(copy, line)
            ? throw new InvalidOperationException($"The copy of a {typeof(TLine).Name} returned the line itself.")
            : copy;
    }
}

/// <summary>
/// How two lines of a list differ, one list of lines at a time.
/// </summary>
internal static class LineComparison
{
    /// <summary>
    /// Whether the lines in a list differ, in place or in number — the same line when
    /// its id and its members read the same, down its lists, in the same order.
    /// </summary>
    public static bool Differs(ILineList list, object read, object current)
    {
        var before = list.Items(read);
        var after = list.Items(current);
        // Ids are read from the edited lines only, so a duplicate there throws even when the count
        // or order also changed; lines read earlier are not checked for duplicates.
        var ids = after.Cast<object>().Select(list.IdOf).ToArray();
        if (ids.Distinct().Count() != ids.Length)
        {
            throw new InvalidOperationException(
                $"Two lines of {list.Name} have the same id. A line copied to make another is given a new one — Guid.NewGuid().");
        }
        // A line added or removed is a change before any member is compared; this also keeps the
        // indexed walk below within both lists.
        if (before.Count != after.Count)
        {
            return true;
        }
        for (var i = 0; i < after.Count; i++)
        {
            // Lines are matched by place, not by id, so the same lines in a new order count as
            // changed; the id check comes first so members of two different lines are never
            // compared.
            if (list.IdOf(before[i]) != ids[i] || LineDiffers(list, before[i], after[i]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>Whether a line differs from what was read — its members, and the lists it carries in turn.</summary>
    public static bool LineDiffers(ILineList list, object read, object current) =>
        list.Members.Any(member => !Misadex.Application.Persistence.ValueComparison.Same(member.ValueIn(read), member.ValueIn(current)))
        || list.Lists.Any(inner => Differs(inner, read, current));

    /// <summary>The line with an id in the owner's list, or null where there is none.</summary>
    public static object? Find(ILineList list, object? owner, Guid id)
    {
        // A missing owner has no lines, so null is returned here instead of throwing.
        if (owner is null)
        {
            return null;
        }
        foreach (var line in list.Items(owner))
        {
            if (list.IdOf(line) == id)
            {
                return line;
            }
        }
        return null;
    }

    /// <summary>The lists one named: a path, its line's members and the lists it carries in turn, at every depth.</summary>
    public static IEnumerable<LinesListed> Listed(IEnumerable<ILineList> lists, string prefix)
    {
        foreach (var list in lists)
        {
            // Inner lists are named from their outer path; a list Notes on a list Lines with
            // prefix "" gives "Lines" and then "Lines[].Notes".
            var path = prefix + list.Name;
            yield return new LinesListed(
                path,
                list.LineType,
                [..list.Members.Select(member => member.Name)],
                list.Ignored,
                [..list.Members.Where(member => member.Set is null).Select(member => member.Name)],
                [..list.Lists.Select(inner => inner.Name)]);
            // Recursion goes one level per nested list, and the lists carried in turn follow their
            // own list straight after it.
            foreach (var inner in Listed(list.Lists, path + "[]."))
            {
                yield return inner;
            }
        }
    }
}
