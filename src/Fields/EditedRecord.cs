using System.Threading;
using System.Threading.Tasks;
using Misadex.Application.Persistence;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// A record a person is editing, kept so they can be warned they are not
/// editing what is saved.
/// </summary>
/// <remarks>
/// A record a person edits sits on screen while the same record is
/// read again and saved by someone else. Saving from a copy that old turns
/// another person's changes into this person's by omission, and nothing
/// refuses it: every handler reads and writes the whole record.
/// <para>
/// The difficulty is disagreement, not change. Most records change while
/// someone is editing them, and usually nothing of mine changed with them, so
/// the edit saves.
/// </para>
/// <para>
/// The record is read once: that read is what the person is shown, the base
/// every change is compared against, and the target of every revert.
/// </para>
/// <para>
/// It holds only the record of one type - a form holds several, including
/// the ones on either side of a foreign key. A member is described by its own
/// value comparison and own way of being set, because not every field on a
/// record is what the edit writes:
/// </para>
/// <list type="bullet">
///   <item>A field the person changes directly: <see cref="Member{TValue}(string, System.Func{TInput,TValue}, System.Action{TInput,TValue})"/>,
///   so it is what they wrote that is kept.</item>
///   <item>A derived field - the generated number, a timestamp the server
///   owns, the computed key: listed through <see cref="Derived{TValue}"/>.</item>
///   <item>A field the page decides itself, because it belongs to what the
///   page shows rather than to what is saved: a yes/no kept as text, whether a
///   split has been corrected.</item>
///   <item>One the screen has no input for: kept whole from the read, since
///   thinking “that’s fine” about a field no one can see does not make saving
///   the old value over it a decision anyone made about that field.</item>
/// </list>
/// <para>
/// A member set on the record may also have dependent values, such as a
/// format setting, that need to be updated if the member is changed. In that
/// case, updating the format setting can be included in the field’s
/// setter/writer. This allows the readers to always see a consistent
/// value for the dependent field, and avoids the possibility of one of the
/// format dependencies being kept as the read.
/// </para>
/// <para>
/// The read need not mean the same thing every render. A form can ask
/// <see cref="ReadsStored(Func{CancellationToken, Task{Nullable{long}}}, Func{CancellationToken, Task{TInput}}, Func{TInput, long})"/>, and
/// <see cref="RefreshAsync"/> then reads what is stored again when it is not
/// what the record was read as.
/// </para>
/// </remarks>
public sealed class EditedRecord<TInput> : IEditedRecord where TInput : class
{
    private readonly Func<TInput, TInput> copy;
    private readonly List<Compared> members = [];
    private readonly List<string> names = [];
    private readonly List<string> ignored = [];
    private readonly HashSet<string> conflicts = new HashSet<string>(StringComparer.Ordinal);
    private readonly HashSet<string> meanwhile = new HashSet<string>(StringComparer.Ordinal);
    private readonly List<string> others = [];
    private readonly List<ILineList> lineLists = [];
    private StoredReader? stored;
    private readonly List<string> derived = [];
    private LineMergeState lineState = new();

    public EditedRecord(TInput read, Func<TInput, TInput> copy)
    {
        ArgumentNullException.ThrowIfNull(read);
        ArgumentNullException.ThrowIfNull(copy);
        this.copy = copy;
        Read = read;
        // The screen works on a copy from the start, so the first edit cannot change the base.
        Current = Copy(read);
    }

    /// <summary>What the person was shown: the base, and the target of a revert.</summary>
    public TInput Read { get; private set; }

    /// <summary>What the person is changing, a copy of <see cref="Read"/>.</summary>
    public TInput Current { get; private set; }

    /// <summary>Whether any compared member now differs from what was read.</summary>
    public bool Changed
        => members.Exists(member => member.Differs(Read, Current))
           || lineLists.Exists(list => LineComparison.Differs(list, Read, Current));

    /// <summary>The members compared, in the order they were introduced.</summary>
    public IReadOnlyList<string> Members => names;

    /// <summary>
    /// The members left out of the comparison, deliberately, with the reason
    /// on the page that lists them.
    /// </summary>
    public IReadOnlyList<string> Ignored => ignored;

    /// <summary>
    /// Members changed on screen and also in the stored record.
    /// </summary>
    /// <remarks>
    /// Cleared once they are settled by a revert or a reload.
    /// </remarks>
    public IReadOnlyCollection<string> Conflicts
        => [.. conflicts.Where(InConflict), .. LineConflictPaths(lineLists, Read, Current, string.Empty)];

    /// <summary>
    /// Where each conflicting line sits, with the members changed on it:
    /// <c>warnings[2].text</c>, and lower down than that for a line of a line.
    /// </summary>
    /// <remarks>
    /// Each line is placed by where it is on screen and matched to what was
    /// read by its identity.
    /// </remarks>
    private IEnumerable<string> LineConflictPaths(
        IReadOnlyList<ILineList> lists, object read, object current, string prefix)
    {
        // This recurses through nested lists. The path grows with each level, for example
        // warnings[2].notes[0].text. A line the person added has no read line, so it yields no
        // member paths of its own, but its nested lists are still searched.
        foreach (var list in lists)
        {
            var items = list.Items(current);
            for (var index = 0; index < items.Count; index++)
            {
                var line = items[index];
                var id = list.IdOf(line);
                var readLine = LineComparison.Find(list, read, id);
                var path = $"{prefix}{list.Name}[{index}]";
                // A conflict key only counts while the person's value still differs from the base.
                // A line member set back to the read value stops showing as a conflict without
                // being removed from the state.
                foreach (var member in list.Members.Where(member
                    => readLine is not null
                       && lineState.Conflicts.Contains((id, member.Name))
                       && !ValueComparison.Same(member.ValueIn(readLine), member.ValueIn(line))))
                {
                    yield return $"{path}.{member.Name}";
                }
                // For a line the person added, readLine is null here, so its nested lines are
                // looked up against nothing.
                foreach (var inner in LineConflictPaths(list.Lists, readLine, line, $"{path}."))
                {
                    yield return inner;
                }
            }
        }
    }

    /// <summary>Whether a conflict has happened and not yet been settled.</summary>
    public bool HasConflicts
        => conflicts.Any(InConflict) || LineConflictsOpen(lineLists, Read, Current);

    /// <summary>Who has changed the stored record while the person was editing.</summary>
    public IReadOnlyList<string> ChangedMeanwhileBy => others;

    /// <summary>
    /// A member compared by its values, with no way to set it.
    /// </summary>
    public EditedRecord<TInput> Member<TValue>(string name, Func<TInput, TValue?> value)
    {
        ArgumentNullException.ThrowIfNull(value);
        return Listed(name, value, null);
    }

    /// <summary>
    /// A member compared by its values and set through changing the copy of
    /// the record the person is editing.
    /// </summary>
    public EditedRecord<TInput> Member<TValue>(
        string name, Func<TInput, TValue?> value, Action<TInput, TValue?> set)
    {
        ArgumentNullException.ThrowIfNull(value);
        ArgumentNullException.ThrowIfNull(set);
        // The setter is stored untyped so members of every value type fit in one list. The cast
        // back assumes the value came from this same member.
        return Listed(name, value, (input, given) => set(input, (TValue?)given));
    }

    private EditedRecord<TInput> Listed<TValue>(
        string name, Func<TInput, TValue?> value, Action<TInput, object?>? set)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        Unlisted(name);
        // Comparison goes through ValueComparison, not reference equality, so two separate but
        // equal values count as unchanged.
        members.Add(new Compared(name, SameIn: (read, current) => Same(value(read), value(current)),
            ValueIn: input => value(input), Set: set));
        names.Add(name);
        return this;
    }

    /// <summary>
    /// A list of lines the person edits a list each, compared line by line:
    /// a line can be added, removed or changed.
    /// </summary>
    /// <remarks>
    /// Compared as a whole this is one member that differs every time
    /// either list changes, which would stop the refusal to save refusing
    /// anything. A name can be listed only once, whether as a member, as
    /// <see cref="EditedRecord{TInput}.Ignore"/>d or as lines.
    /// </remarks>
    public EditedRecord<TInput> Lines<TLine>(
        string name,
        Func<TInput, IList<TLine>?> lines,
        Func<TLine, Guid> id,
        Func<TLine, TLine> copy,
        Action<LineMembers<TLine>> listed)
        where TLine : class
    {
        ArgumentNullException.ThrowIfNull(lines);
        Unlisted(name);
        // The owner is passed untyped so nested lists can share the same machinery. At the top
        // level it is always a TInput.
        lineLists.Add(LineList<TLine>.Of(name, owner => lines((TInput)owner), id, copy, listed));
        return this;
    }

    /// <summary>The lines compared, every list in the order <see cref="Lines{TLine}"/> was called for it, lists of lines after the lists that hold them.</summary>
    public IReadOnlyList<LinesListed> ListedLines
    {
        get
        {
            var listed = new List<LinesListed>();
            listed.AddRange(LineComparison.Listed(lineLists, string.Empty));
            return listed;
        }
    }

    /// <summary>Whether a line is one the person added, was already there, or is changed.</summary>
    /// <remarks>
    /// Against what was read rather than the last merge, so it does not
    /// change when the record is read again.
    /// </remarks>
    public LineChange LineState(string list, int index)
    {
        var place = LineAt(list, index);
        if (place.ReadLine is null)
        {
            return LineChange.Added;
        }
        return LineComparison.LineDiffers(place.List, place.ReadLine, place.CurrentLine)
            ? LineChange.Changed : LineChange.Unchanged;
    }

    /// <summary>
    /// The lines of a list that were read and are no longer on screen, with
    /// where each one would stand.
    /// </summary>
    public IReadOnlyList<RemovedLine> RemovedLines(string list)
    {
        var place = ListAt(list);
        // A list inside a line the person added has nothing read to compare against, so nothing
        // can have been removed from it.
        if (place.ReadOwner is null)
        {
            return [];
        }
        // The identities currently on screen are taken in screen order. PlaceAfter relies on that
        // order to return an insert index.
        var kept = place.List.Items(place.CurrentOwner).Cast<object>().Select(place.List.IdOf).ToList();
        var read = place.List.Items(place.ReadOwner).Cast<object>().ToList();
        var removed = new List<RemovedLine>();
        // Lines are matched by identity, not by position, so reordering on screen does not count
        // as removal. Each removed line reports both its read position and where it would be
        // inserted now.
        for (var at = 0; at < read.Count; at++)
        {
            var id = place.List.IdOf(read[at]);
            if (!kept.Contains(id))
            {
                removed.Add(new RemovedLine(id, read[at], at, PlaceAfter(place.List, read, at, kept)));
            }
        }
        return removed;
    }

    /// <summary>
    /// Puts a line back as it was read, or takes it away if the person added it.
    /// </summary>
    public void RevertLine(string list, int index)
    {
        var place = LineAt(list, index);
        var items = place.List.Items(place.CurrentOwner);
        // A line with no read counterpart was added by the person, so reverting it means removing
        // it. Any index after it shifts down by one.
        if (place.ReadLine is null)
        {
            items.RemoveAt(index);
            return;
        }
        // A copy is used so that later edits to the restored line do not change the read it is
        // compared against.
        items[index] = place.List.CopyLine(place.ReadLine);
    }

    /// <summary>
    /// Puts a line that was read and is no longer on screen back where it stood.
    /// </summary>
    public void RestoreLine(string list, Guid id)
    {
        // The insert place is worked out again from the screen as it is now, so earlier restores
        // in the same list shift later ones correctly. A copy is inserted so that the read line is
        // never the one being edited.
        var removed = RemovedLines(list).FirstOrDefault(each => each.Id == id)
            ?? throw new ArgumentException($"No line {id} was removed from {list}.", nameof(id));
        var place = ListAt(list);
        place.List.Items(place.CurrentOwner).Insert(removed.Place, place.List.CopyLine(removed.Line));
    }

    /// <summary>
    /// Whether <paramref name="list"/> names a list of lines compared on this record.
    /// </summary>
    public bool HasLines(string list)
    {
        var place = LinePlace.Find(lineLists, Read, Current, list);
        // A path that resolves to a line, not to a list, has an index, so it does not count as
        // naming a list.
        return place is not null && !place.Index.HasValue;
    }

    /// <summary>Where somebody saw a removed line in <paramref name="read"/>: after the nearest kept line before it that the person has seen, or at the front.</summary>
    /// <remarks>
    /// Places relative to a line the person saw, because what a line saw in
    /// its place may never have existed on this person's screen.
    /// </remarks>
    private static int PlaceAfter(ILineList list, List<object> read, int at, List<Guid> edited)
    {
        for (var before = at - 1; before >= 0; before--)
        {
            // This searches the list as it is now on screen for the nearest earlier read line
            // still kept. For example, with read lines A B C and screen lines A C, a removed B
            // goes back at index 1, right after A. If no earlier line is kept, the line goes to
            // the front at index 0.
            var index = edited.IndexOf(list.IdOf(read[before]));
            if (index >= 0)
            {
                return index + 1;
            }
        }
        return 0;
    }

    /// <summary>The list a path describes, or a mistake in writing it.</summary>
    private LinePlace ListAt(string list)
        => LinePlace.Find(lineLists, Read, Current, list) is { Index: null } place
            ? place
            : throw new ArgumentException($"{list} is not a list of lines compared on {typeof(TInput).Name}.", nameof(list));

    /// <summary>The line a path and index describe, or a mistake in writing them.</summary>
    private LinePlace LineAt(string list, int index)
        => LinePlace.Find(lineLists, Read, Current, $"{list}[{index}]") is { Index: not null, Member: null } place
            ? place
            : throw new ArgumentException($"{list} has no line {index} on {typeof(TInput).Name}.", nameof(index));

    /// <summary>
    /// <paramref name="name"/> as naming a member of a line of a list, or as
    /// naming a member compared on the record itself - the ordinary case.
    /// </summary>
    private (LinePlace Place, LineMember LineMember)? LineMemberAt(string name)
    {
        if (name.Contains('[', StringComparison.Ordinal)
            && LinePlace.Find(lineLists, Read, Current, name) is { Member: { } member } place)
        {
            if (place.List.Members.FirstOrDefault(each => each.Name == member) is { } lineMember)
            {
                return (place, lineMember);
            }
        }
        return null;
    }

    /// <summary>
    /// A member derived from what was read, listed like any other member and
    /// also kept among <see cref="DerivedMembers"/>.
    /// </summary>
    public EditedRecord<TInput> Derived<TValue>(string name, Func<TInput, TValue?> value, Action<TInput, TValue?> set)
    {
        // Through Member, so that a name already listed is refused.
        Member(name, value, set);
        derived.Add(name);
        return this;
    }

    /// <summary>
    /// The members listed through <see cref="Derived{TValue}"/>.
    /// </summary>
    public IReadOnlyList<string> DerivedMembers => derived;

    /// <summary>A member the screen has no input for, kept whole from what the record was read as.</summary>
    public EditedRecord<TInput> Ignore(string name)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        Unlisted(name);
        ignored.Add(name);
        return this;
    }

    /// <summary>Whether a member, or a member of a line, is compared here.</summary>
    public bool Compares(string name) => names.Contains(name) || LineMemberAt(name) is not null;

    /// <summary>Whether the person has changed a member since the record was read.</summary>
    public bool MemberChanged(string name)
    {
        // A name containing '[' that resolves to a line member is handled as a line path. Any
        // other name must be a member listed on the record itself, or this throws.
        if (LineMemberAt(name) is var (place, lineMember))
        {
            // A member in a line the person added has no read value, so it never counts as
            // changed.
            return place.ReadLine is { } read
                   && !ValueComparison.Same(lineMember.ValueIn(read), lineMember.ValueIn(place.CurrentLine));
        }
        var member = members.Find(each => each.Name == name)
            ?? throw new ArgumentException($"{name} is not a member compared on {typeof(TInput).Name}.", nameof(name));
        return member.Differs(Read, Current);
    }

    /// <summary>The value a member had when the record was read: for a person judging whether to keep theirs.</summary>
    public object? ReadValueOf(string name)
    {
        if (LineMemberAt(name) is var (place, lineMember))
        {
            return place.ReadLine is { } read
                ? lineMember.ValueIn(read)
                : throw new ArgumentException($"{name} is in a line the person added: nothing was read there.", nameof(name));
        }
        var member = members.Find(each => each.Name == name)
            ?? throw new ArgumentException($"{name} is not a member compared on {typeof(TInput).Name}.", nameof(name));
        return member.ValueIn(Read);
    }

    /// <summary>Whether another person changed the member while the record was being edited.</summary>
    public bool ChangedByOther(string name)
        => LineKey(name) is var (id, member) ? lineState.Meanwhile.Contains((id, member)) : meanwhile.Contains(name);

    /// <summary>Whether the member is one the person has not yet decided about, because another person has changed it.</summary>
    public bool InConflict(string name)
        => (LineKey(name) is var (id, member) ? lineState.Conflicts.Contains((id, member)) : conflicts.Contains(name))
           && MemberChanged(name);

    /// <summary>Whether another person has taken the line away from one whose lines are being compared.</summary>
    public bool LineRemovedByOther(string list, int index)
        => lineState.RemovedByOther.Contains(IdAt(list, index));

    /// <summary>
    /// Keeps a line another person has taken away, so it no longer counts as
    /// an open conflict.
    /// </summary>
    public void KeepLine(string list, int index)
        => lineState.RemovedByOther.Remove(IdAt(list, index));

    /// <summary>The identity of the line drawn at a place in a list of lines.</summary>
    private Guid IdAt(string list, int index)
    {
        var place = LineAt(list, index);
        return place.List.IdOf(place.CurrentLine);
    }

    /// <summary>
    /// The place a member of a line of a list has in the conflict and
    /// meanwhile tracking - the line's identity with the member's name.
    /// </summary>
    private (Guid Id, string Name)? LineKey(string name)
        => LineMemberAt(name) is var (place, lineMember)
               ? (place.List.IdOf(place.CurrentLine), lineMember.Name) : null;

    private bool LineConflictsOpen(IReadOnlyList<ILineList> lists, object read, object current)
    {
        // This is a fast exit. With no line conflicts and no lines removed by others, walking the
        // lists cannot find anything open.
        if (lineState.Conflicts.Count == 0 && lineState.RemovedByOther.Count == 0)
        {
            return false;
        }
        foreach (var list in lists)
        {
            foreach (var line in list.Items(current))
            {
                var id = list.IdOf(line);
                // Any line still on screen that another person removed keeps the conflict open
                // until KeepLine is called for it.
                if (lineState.RemovedByOther.Contains(id))
                {
                    return true;
                }
                var readLine = LineComparison.Find(list, read, id);
                if (readLine is not null
                    && list.Members.Any(member => lineState.Conflicts.Contains((id, member.Name))
                                                  && !ValueComparison.Same(member.ValueIn(readLine), member.ValueIn(line))))
                {
                    return true;
                }
                if (LineConflictsOpen(list.Lists, readLine, line))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Members that have no way to be set, and so could be neither retained
    /// nor taken from the record that is saved.
    /// </summary>
    /// <remarks>
    /// A form checks this when it can save, rather than leaving the conflict
    /// to be found when it fails.
    /// </remarks>
    public IReadOnlyList<string> WithoutSetter
        => [.. members.Where(member => member.Set is null).Select(member => member.Name)];

    /// <summary>
    /// A record another person saved while the person was looking at it: the
    /// new base, the new copy of the record on screen, and which of the
    /// member's the person had changed that they must now choose between.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A member the person has not changed takes the new record's value, since
    /// what they are looking at was meant to show a record that no longer
    /// exists: what they see should be what is saved.
    /// </para>
    /// <para>
    /// A line the person has not changed takes the new record's values, and
    /// one another person changed a member of takes that member only - what the
    /// person said about the rest is not the other person's to take. One
    /// another person removed comes away: a person who has not changed what it
    /// showed is someone who was not deciding about it.
    /// </para>
    /// </remarks>
    public void StoredMeanwhile(TInput stored, string? changedBy = null)
    {
        ArgumentNullException.ThrowIfNull(stored);
        // Read and Current are captured into locals because the assignments at the end replace
        // both properties. Every comparison in the loop must use the values from before the merge.
        var read = Read;
        var current = Current;
        // The copy is taken before the loop so that the setters below write into it, never into
        // the stored record the caller passed in. That record becomes Read and has to stay as it
        // was stored.
        var fresh = Copy(stored);
        var withinConflict = new List<string>();
        var withinMeanwhile = new List<string>();
        foreach (var member in members)
        {
            // Both sides are compared against the old read, not against each other. Read, Current
            // and stored must therefore still be the values from before this merge, which is why
            // they are captured above and only replaced at the end.
            var changed = member.Differs(read, current);
            var otherChanged = member.Differs(read, stored);
            if (otherChanged)
            {
                // This is recorded whether or not the person changed the member too, so
                // ChangedByOther can mark fields the other person touched even when there is
                // nothing to decide.
                withinMeanwhile.Add(member.Name);
            }
            if (!changed)
            {
                continue;
            }
            if (member.Set is null)
            {
                // A member with no way to be set could not be retained when
                // the stored record arrived. Refused now, where the page can
                // still explain it, rather than discarding the person's answer
                // or failing at save.
                throw new InvalidOperationException(
                    $"{member.Name} on {typeof(TInput).Name} was changed, and a record read again keeps the person's changes by "
                    + $"setting them: list it with Member(nameof(...), input => input.{member.Name}, (input, value) => input.{member.Name} = value).");
            }
            // The person's value is written onto the fresh copy of the stored record, so every
            // member they did not change keeps the other person's value, while this one keeps
            // theirs. For example, if the person changed a price from 10 to 12 and the other
            // person changed only the title, the fresh copy ends up with the new title and a price
            // of 12.
            member.Set(fresh, member.ValueIn(current));
            // Changed by the person on top of a conflict the other person has
            // not touched again: what the person last chose between still holds.
            var stillInConflict = conflicts.Contains(member.Name) && !otherChanged;
            // Changed by the person, and by the other person too, to the same
            // value: there is nothing to tell between, and the refusal to save
            // passes.
            if ((otherChanged || stillInConflict) && member.Differs(stored, current))
            {
                withinConflict.Add(member.Name);
            }
        }
        // The line state is built fresh for each merge. The previous state is only passed in as
        // input, so line conflicts that were settled do not carry forward unless the merge puts
        // them back.
        var merged = new LineMergeState();
        foreach (var list in lineLists)
        {
            LineMerge.Merge(list, read, current, stored, fresh, lineState, merged);
        }
        // Before the assignment below replaces it: what another person changed
        // on a line before stays known as changed by them.
        merged.Meanwhile.UnionWith(lineState.Meanwhile);
        lineState = merged;
        // The stored record becomes the new base. From here on, "changed by the person" means
        // different from what the other person saved, and the earlier read is no longer reachable
        // for reverts.
        Read = stored;
        Current = fresh;
        // The conflict set is replaced, not added to. A member that both people ended at the same
        // value drops out, and so does one settled by KeepMine before this merge.
        conflicts.Clear();
        conflicts.UnionWith(withinConflict);
        meanwhile.UnionWith(withinMeanwhile);
        // Names are compared by exact ordinal match. A null or empty name is not recorded, but the
        // merge itself still happens.
        if (changedBy is { Length: > 0 } && !others.Contains(changedBy, StringComparer.Ordinal))
        {
            others.Add(changedBy);
        }
    }

    /// <summary>
    /// Keeps what the person has chosen over the record another person changed:
    /// still shown, and what the record is saved against - so changing it again
    /// is an ordinary change, saved like any other, with nothing left to stop it.
    /// </summary>
    public void KeepMine(string name)
    {
        if (LineKey(name) is var (id, member))
        {
            // Keeping the person's value only removes the mark. The value already on screen is
            // what will be saved.
            lineState.Conflicts.Remove((id, member));
            return;
        }
        conflicts.Remove(name);
    }

    /// <summary>
    /// Takes the other person's record for a member of a record on this
    /// screen: shows it, and becomes what the person is editing.
    /// </summary>
    public void TakeTheirs(string name)
    {
        if (LineMemberAt(name) is var (place, lineMember))
        {
            // Taking theirs is allowed only on an open conflict. Otherwise it would overwrite the
            // person's own change with the base, which after a merge holds the other person's
            // value.
            if (!InConflict(name))
            {
                throw new ArgumentException(
                    $"{name} is not in conflict: taking theirs would undo the person's own change.", nameof(name));
            }
            (lineMember.Set ?? throw new InvalidOperationException(name + " on " + typeof(TInput).Name + " was listed without a setter."))
                (place.CurrentLine, lineMember.ValueIn(place.ReadLine!));
            lineState.Conflicts.Remove(LineKey(name)!.Value);
            return;
        }
        var member = members.Find(each => each.Name == name)
            ?? throw new ArgumentException($"{name} is not a member compared on {typeof(TInput).Name}.", nameof(name));
        if (!InConflict(name))
        {
            // Writing the stored value into the screen is how a conflict is
            // settled, and would otherwise quietly throw away the person's
            // own change.
            throw new ArgumentException(
                $"{name} is not in conflict: taking theirs would undo the person's own change.", nameof(name));
        }
        (member.Set ?? throw new InvalidOperationException(
            name + " on " + typeof(TInput).Name + " was listed without a setter."))(Current, member.ValueIn(Read));
        conflicts.Remove(name);
    }

    /// <summary>
    /// Reads what is stored again before a save asks, when asking now and
    /// asking then could be asking two different records apart.
    /// </summary>
    /// <remarks>
    /// A form that uses this must hold its save onto what
    /// <see cref="RefreshAsync"/> reports.
    /// </remarks>
    public EditedRecord<TInput> ReadsStored(
        Func<CancellationToken, Task<long?>> version,
        Func<CancellationToken, Task<TInput?>> read,
        Func<TInput, long> versionOf)
    {
        ArgumentNullException.ThrowIfNull(version);
        ArgumentNullException.ThrowIfNull(read);
        ArgumentNullException.ThrowIfNull(versionOf);
        stored = new StoredReader(version, read, versionOf);
        return this;
    }

    /// <summary>Whether this record refreshes from what is stored, rather than standing on what it was read as.</summary>
    public bool ReadsWhatIsStored => stored is not null;

    /// <summary>
    /// Reads what is stored if it is not what the record was read as, settling
    /// one person's record being saved out from under another's rather than
    /// leaving the saving to decide it at the store.
    /// </summary>
    /// <returns>
    /// What is stored now, so a form that is saving acts on the same record as
    /// this. <see cref="StoredNow.Unchanged"/> when nothing was read first, and
    /// <see cref="StoredNow.Gone"/> when there is nothing left to save: what
    /// the person was shown has been deleted underneath them, and saving it again
    /// would either find nothing or put it back.
    /// </returns>
    public async Task<StoredNow> RefreshAsync(CancellationToken cancellationToken = default)
    {
        // A form that never called ReadsStored always gets Unchanged here, and nothing is read
        // from the store.
        if (stored is not { } read)
        {
            return StoredNow.Unchanged;
        }
        // Reading again would throw away what the person has changed, so it
        // is refused while there are changes.
        NotChanged();
        // A null version means the record no longer exists. The version is checked first so that
        // an unchanged record costs only one small read.
        if (await read.Version(cancellationToken) is not { } version)
        {
            return StoredNow.Gone;
        }
        // If the stored version matches the one the record was read as, nothing is read again and
        // the screen stays as it is.
        if (version == read.VersionOf(Read))
        {
            return StoredNow.Unchanged;
        }
        if (await read.Read(cancellationToken) is not { } record)
        {
            return StoredNow.Gone;
        }
        // Again: the person may have changed something while the read was
        // awaited.
        NotChanged();
        ReadAgain(record);
        return StoredNow.Refreshed;
    }

    /// <summary>Refuses to read again while there are changes, which reading again would throw away.</summary>
    private void NotChanged()
    {
        if (Changed)
        {
            throw new InvalidOperationException(
                typeof(TInput).Name
                + " has changes, which reading it again would throw away: read again before the person edits.");
        }
    }

    /// <summary>Throws away what the person has changed, back to what was read.</summary>
    public void Revert()
    {
        Current = Copy(Read);
        Settled();
    }

    /// <summary>Keeps what the person has changed, as what was read from now.</summary>
    /// <remarks>
    /// What a successful save does: what the person has changed is what is
    /// stored now, so a revert should go back to that rather than to what the
    /// record was read as before.
    /// </remarks>
    public void Accept()
    {
        // A copy is stored so that Read and Current stay separate objects. Editing after a save
        // would otherwise change the base along with the screen.
        Read = Copy(Current);
        Settled();
    }

    /// <summary>Accepts the record as freshly read, throwing away what was changed.</summary>
    public void ReadAgain(TInput read)
    {
        ArgumentNullException.ThrowIfNull(read);
        // The given record becomes the base itself, not a copy. The caller should not go on
        // changing it.
        Read = read;
        Current = Copy(read);
        Settled();
    }

    /// <summary>
    /// Nothing about a conflict survives the record being read again: what it
    /// now shows is one record, and each group of its members is in either a
    /// state that was never disagreed or a state the person has accepted.
    /// </summary>
    private void Settled()
    {
        // All conflict, meanwhile and changed-by tracking is cleared together, so after a revert,
        // save or reload nothing is reported from before.
        lineState = new LineMergeState();
        conflicts.Clear();
        meanwhile.Clear();
        others.Clear();
    }

    private TInput Copy(TInput input)
    {
        var copied = copy(input);
        // A copy is taken so that the read still works after the person has
        // changed the copy. One that returns the record itself makes the read
        // the same object, which Changed reads as "has not changed" for ever.
        return ReferenceEquals(copied, input)
            ? throw new InvalidOperationException(
                "The copy of " + typeof(TInput).Name + " returned the input itself, so what was read would change with every field. Copy it, typically with input => input with { }.")
            : copied;
    }

    private void Unlisted(string name)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        // A name may appear once across members, ignored names and line lists together. Because
        // Derived goes through Member, it is covered by the same rule.
        if (members.Exists(member => member.Name == name) || ignored.Contains(name)
            || lineLists.Exists(list => list.Name == name))
        {
            throw new ArgumentException(name + " is listed twice on " + typeof(TInput).Name + ".", nameof(name));
        }
    }

    /// <summary>Whether two values compare the same, by <see cref="ValueComparison"/> rather than object identity.</summary>
    private static bool Same<TValue>(TValue? read, TValue? current)
        => ValueComparison.Same(read, current);

    /// <summary>A member of the record: how its value is read from the copy, and compared by it and from its value.</summary>
    private sealed record Compared(
        string Name,
        Func<TInput, TInput, bool> SameIn,
        Func<TInput, object?> ValueIn,
        Action<TInput, object?>? Set)
    {
        public bool Differs(TInput read, TInput current) => !SameIn(read, current);
    }

    /// <summary>Where and how the record the person was shown is stored again.</summary>
    private sealed record StoredReader(
        Func<CancellationToken, Task<long?>> Version,
        Func<CancellationToken, Task<TInput?>> Read,
        Func<TInput, long> VersionOf);
}
