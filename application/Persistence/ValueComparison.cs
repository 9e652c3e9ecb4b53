using System.Collections;

namespace Misadex.Application.Persistence;

/// <summary>Whether a value is still the one that was read: what counts as changed when a record is edited and saved.</summary>
public static class ValueComparison
{
    /// <summary>
    /// Whether <paramref name="first"/> and <paramref name="second"/> are the same value: equal by their own rule, or, for
    /// two sequences other than text, the same values in the same order, so that a copied list is not a change.
    /// </summary>
    public static bool Same(object? first, object? second)
    {
        if (ReferenceEquals(first, second))
        {
            return true;
        }
        if (first is null || second is null)
        {
            return false;
        }
        if (first is string || second is string || first is not IEnumerable firstItems || second is not IEnumerable secondItems)
        {
            return first.Equals(second);
        }

        IEnumerator others = secondItems.GetEnumerator();
        foreach (object? item in firstItems)
        {
            if (!others.MoveNext() || !Same(item, others.Current))
            {
                return false;
            }
        }

        return !others.MoveNext();
    }
}
