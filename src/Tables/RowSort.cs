namespace Misadex.Web.Components.Tables;

using System.Globalization;

/// <summary>
/// How a row list sorts its rows by the column the person chose. Text is compared the way a
/// person reads it: without case and, where the platform allows, with a number within a text
/// read as a number, so "Sec. 4" lands before "Sec. 13". Every other kind is compared by its
/// own value.
/// </summary>
internal static class RowSort
{
    // NumericOrdering is not supported everywhere, so it is tried once, in the type
    // initializer, and the sort falls back to ignoring case alone.
    private static readonly CompareOptions TextOptions =
        Supported(CompareOptions.IgnoreCase | CompareOptions.NumericOrdering) ? CompareOptions.IgnoreCase | CompareOptions.NumericOrdering : CompareOptions.IgnoreCase;

    /// <summary>
    /// The check compares "a 2" with "a 10" once. Whatever that call throws for an unsupported
    /// option decides the option for the whole process.
    /// </summary>
    private static bool Supported(CompareOptions options)
    {
        try { CultureInfo.InvariantCulture.CompareInfo.Compare("a 2", "a 10", options); return true; }
        catch (Exception e) when (e is PlatformNotSupportedException or ArgumentException) { return false; }
    }

    /// <summary>The rows in the order they read when sorted by the key, descending if asked.
    /// A stable sort: rows whose key is equal keep the order they came in. A row whose key is
    /// empty reads at the end in either direction. A key that does not compare is refused: a
    /// column's SortKey must be IComparable — text, a number, a date — so the sort can order it.</summary>
    internal static IReadOnlyList<TItem> Order<TItem>(IReadOnlyList<TItem> items, Func<TItem, object?> key, bool descending, CultureInfo culture)
    {
        // Each key is taken once and kept. This also lets every key be checked before any
        // comparison is made.
        var keys = new object?[items.Count];
        for (var index = 0; index < keys.Length; index++)
            keys[index] = key(items[index]);
        // This runs before sorting, so a key that cannot be ordered throws its own error here
        // rather than a cast error deep inside OrderBy.
        RefuseKeysThatDoNotCompare(keys);

        // The culture passed in decides how text compares. The options are the same for every
        // culture.
        var comparer = new KeyComparer(culture.CompareInfo, descending);

        // Indexes are sorted by the keys already taken, so the key runs once for each row.
        return [.. Enumerable.Range(0, keys.Length).OrderBy(index => keys[index], comparer).Select(index => items[index])];
    }

    /// <summary>Whether a row's value is nothing to sort by: absent, or a blank string.</summary>
    internal static bool IsEmpty(object? key) => key is null || (key is string text && string.IsNullOrWhiteSpace(text));

    // Every key in a column must be of the same type, and each must compare; a column whose
    // rows gave two types, or a type that does not compare, stops here.
    private static void RefuseKeysThatDoNotCompare(object?[] keys)
    {
        // The first key that is not empty fixes the type. Empty keys are skipped, so a column of
        // null keys and ints counts as a column of ints.
        Type? kind = null;
        foreach (var key in keys)
        {
            // A null or blank key passes the check; the comparer sends it to the end.
            if (IsEmpty(key)) continue;
            if (key is not IComparable)
                throw new InvalidOperationException(
                    "A row list sorts by a key that compares — text, a number, a date, anything IComparable — and a column's SortKey gave a " + key.GetType().Name + ", which does not.");
            if (kind is null)
                kind = key.GetType();
            if (key.GetType() != kind)
                throw new InvalidOperationException(
                    $"A row list sorts by keys of one type in a column, and a column's SortKey gave a {kind.Name} for one " +
                    $"row and a {key.GetType().Name} for another. Give every row's key as the same type.");
        }
    }

    /// <summary>The order the sort reads by: keys compared the way a person reads them (TextOptions),
    /// rows whose key is empty at the end, and descending the reverse.</summary>
    private sealed class KeyComparer(CompareInfo culture, bool descending) : IComparer<object?>
    {
        /// <summary>
        /// Every key here has passed RefuseKeysThatDoNotCompare, so any two keys that are not empty
        /// are of one type that implements IComparable.
        /// </summary>
        public int Compare(object? first, object? second)
        {
            // An empty key sorts last, ascending and descending alike: the reverse sort must
            // not lift it to the top.
            var firstEmpty = IsEmpty(first);
            var secondEmpty = IsEmpty(second);
            // false compares before true, so the empty key comes after. When both keys are empty
            // the result is 0, which keeps their order from the stable sort.
            if (firstEmpty || secondEmpty) return firstEmpty.CompareTo(secondEmpty);

            // Only this result is negated. The empty-last rule above stays the same in both
            // directions.
            var result = CompareValues(first, second);
            return descending ? -result : result;
        }

        // Where both keys are text, the text way; every other kind is its own ordering.
        private int CompareValues(object? first, object? second) =>
            first is string firstText && second is string secondText
                ? culture.Compare(firstText, secondText, TextOptions)
                : ((IComparable)first!).CompareTo(second);
    }
}
