using System.Linq.Expressions;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// Whether one record being edited has changes it has not saved: the one contract a page's fields read
/// rather than carry their own copy. What <see cref="Changed"/> reads is the record's current values read
/// against what is stored, so undoing the last change reads false again, with nothing to re-record (§21.32).
/// </summary>
/// <remarks>
/// After <see cref="RefreshAsync"/> a conflicted name (<see cref="InConflict"/>) has no honest "what was
/// already saved": whatever was typed is still what is edited, and how far apart it is from what is
/// now stored is what <see cref="HasConflicts"/> and <see cref="ChangedByOther"/> say (§21.32.5).
/// </remarks>
public interface IEditedRecord
{
    /// <summary>Whether something has changed that is not yet applied.</summary>
    bool Changed { get; }

    /// <summary>
    /// Puts every edited value back to what is stored, and every edited collection back to what is stored
    /// (§21.32.5).
    /// </summary>
    void Revert();

    /// <summary>
    /// Yes, when <paramref name="name"/> belongs to the one record this compares: what a field uses to say
    /// whether it can show a change marked against this record, since two records may be compared on one
    /// page and a page keeps one owner per name (§10.17).
    /// </summary>
    bool Compares(string name);

    /// <summary>
    /// Whether <paramref name="name"/>'s current value differs from what is held for it.
    /// </summary>
    bool MemberChanged(string name);

    /// <summary>
    /// <paramref name="name"/>'s current value, boxed, so it may be compared against what is held for it
    /// (§21.32.5).
    /// </summary>
    object? ReadValueOf(string name);

    /// <summary>
    /// Yes, when <see cref="RefreshAsync"/> found some of what is compared here changed by someone else
    /// while there are changes made since (§21.32.5).
    /// </summary>
    bool HasConflicts { get; }

    /// <summary>
    /// Yes, when <paramref name="name"/> is in conflict after a refresh (§21.32.5).
    /// </summary>
    bool InConflict(string name);

    /// <summary>
    /// Yes, when what is stored now differs from what was at the last read for <paramref name="name"/>, and
    /// what this record holds for it differs from that: the one conflict a refresh sets apart from an
    /// unrelated change (§21.32.5).
    /// </summary>
    bool ChangedByOther(string name);

    /// <summary>
    /// The initials or names every value now in conflict was changed in the meantime by (in the order the
    /// records arrived in), so a panel or a modal naming a conflict can attribute it (§7.22). Empty where
    /// nothing changed meanwhile (§21.32.5).
    /// </summary>
    IReadOnlyList<string> ChangedMeanwhileBy { get; }

    /// <summary>
    /// Keeps this editor's value for <paramref name="name"/> over what someone else stored, so the name
    /// leaves <see cref="InConflict"/> (§21.32.5).
    /// </summary>
    void KeepMine(string name);

    /// <summary>
    /// Yes, when this record holds a list of lines under <paramref name="list"/> (an element's
    /// taglines, say, per its language, §11.13); <see langword="false"/> for a record that compares no
    /// lines.
    /// </summary>
    public bool HasLines(string list) => false;

    /// <summary>
    /// Whether the item at <paramref name="index"/> of the list behind <paramref name="list"/> differs from what is
    /// stored there: <see cref="LineChange.Added"/> where nothing is, <see cref="LineChange.Changed"/>
    /// where the text is not what was saved, otherwise <see cref="LineChange.Unchanged"/>.
    /// </summary>
    public LineChange LineState(string list, int index) => LineChange.Unchanged;

    /// <summary>
    /// Every item marked for removal from the list behind <paramref name="list"/> since it was last
    /// read, for the page to draw where each one used to sit and offer its restore;
    /// empty where nothing was removed, and for a record that compares no lines at all.
    /// </summary>
    public IReadOnlyList<RemovedLine> RemovedLines(string list) => [];

    /// <summary>
    /// Puts the item at <paramref name="index"/> back to how it was when last read: an item <i>added</i> here
    /// is taken away again, and the text of an item whose words changed is put back.
    /// </summary>
    public void RevertLine(string list, int index) => throw new NotSupportedException(GetType().Name + " compares no lines.");

    /// <summary>
    /// Takes the item <paramref name="id"/> marked for removal off that list again (§21.32.5, §21.31).
    /// </summary>
    public void RestoreLine(string list, Guid id) => throw new NotSupportedException(GetType().Name + " compares no lines.");

    /// <summary>
    /// Yes, when the stored copy lost the item that <paramref name="index"/> of the list behind
    /// <paramref name="list"/> names: a divergence the per-name conflict cannot show (§21.32.5).
    /// </summary>
    public bool LineRemovedByOther(string list, int index) => false;

    /// <summary>
    /// Keeps the item <paramref name="index"/> of the list behind <paramref name="list"/> as it is
    /// (§21.32.5).
    /// </summary>
    public void KeepLine(string list, int index) => throw new NotSupportedException(GetType().Name + " compares no lines.");

    /// <summary>
    /// Reads what is stored for everything this record reads from, picks up what another has changed, and
    /// keeps the person's own changes where that does not leave them contradicting what another has written:
    /// see <see cref="StoredNow"/>. By default, nothing is read and the record is unchanged.
    /// </summary>
    public Task<StoredNow> RefreshAsync(CancellationToken cancellationToken = default) => Task.FromResult(StoredNow.Unchanged);

    /// <summary>
    /// Yes, when refreshing reads what is stored anew, so refreshing while there are changes would throw
    /// them away.
    /// </summary>
    public bool ReadsWhatIsStored => false;
}
