namespace Misadex.Web.Components.Tables;

/// <summary>
/// The box a table's filter is typed into — and, when <see cref="RowList{TItem}.SharedFilter"/>
/// names one instance, the box of every table that shares it: every list it is given narrows
/// by the same words.
/// </summary>
public sealed class SharedListFilter
{
    /// <summary>What is typed, anywhere.</summary>
    public string Typed { get; private set; } = string.Empty;

    /// <summary>Whether any table is narrowed by it.</summary>
    public bool IsActive => Words.Length > 0;

    /// <summary>How many rows the tables still show, in all.</summary>
    public int RowsShown => lists.Sum(list => list.RowsShown);

    /// <summary>How many rows the tables begin with, in all.</summary>
    public int RowsInAll => lists.Sum(list => list.RowsInAll);

    /// <summary>
    /// The words are recomputed from Typed on every read. An empty or blank Typed gives none, which
    /// makes IsActive false.
    /// </summary>
    internal string[] Words => RowFilter.WordsOf(Typed);

    /// <summary>Whether the filter is leaving no row where there are some to show.</summary>
    internal bool MatchesNothing => IsActive && RowsInAll > 0 && RowsShown == 0;

    /// <summary>
    /// Changed is raised when the typed words change, when a list is attached or detached, or when
    /// rows change. Any of these can move the counts.
    /// </summary>
    internal event Action? Changed;
    internal event Action? FocusAsked;

    /// <summary>Takes the words. Every table narrows to what they match, and the shared box
    /// reads them: two places the same words are shown, so the two cannot disagree.</summary>
    internal void Type(string typed)
    {
        // Typing the same text again does not raise Changed or make the lists filter again.
        if (typed == Typed) return;
        Typed = typed;
        // A copy is looped over because a list may detach itself while it reacts, which would
        // change the collection during the loop.
        foreach (var list in lists.ToList()) list.FilterChanged();
        Changed?.Invoke();
    }

    /// <summary>Empties the box. Every table that had rows put aside by it shows them again.</summary>
    /// <param name="announce">Whether the clearing is announced: the box is asked to take the focus afterwards.</param>
    internal void Clear(bool announce)
    {
        // Clearing goes through Type. If the box is already empty, nothing is raised, but focus
        // may still be asked for.
        Type(string.Empty);
        if (announce) FocusAsked?.Invoke();
    }

    /// <summary>Takes a table into the box's count and into the words the filter reads.</summary>
    internal void Attach(IFilteredList list)
    {
        // Attaching the same list twice is ignored, so it is never counted twice in RowsShown or
        // RowsInAll.
        if (!lists.Contains(list)) { lists.Add(list); Changed?.Invoke(); }
    }

    internal void Detach(IFilteredList list)
    {
        // Changed is raised only where the list was attached.
        if (lists.Remove(list)) Changed?.Invoke();
    }

    /// <summary>Takes the rows that changed: this tells the count under the box that the count
    /// behind it moved.</summary>
    internal void RowsChanged() => Changed?.Invoke();

    private readonly List<IFilteredList> lists = [];
}
