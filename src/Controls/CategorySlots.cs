namespace Misadex.Web.Components.Controls;

/// <summary>
/// The palette's category slots and the range check the components carrying the palette share. One
/// definition, so their parameters can never disagree about how many slots there are or what their
/// error says — they differ only in their names, which each passes.
/// </summary>
public static class CategorySlots
{
    /// <summary>
    /// How many category slots the palette declares.
    /// </summary>
    public const int Count = 8;

    /// <summary>
    /// The slot numbers a caller can name — <c>1</c> through <c>Count</c> — for a palette that draws one
    /// pip per slot.
    /// </summary>
    public static IReadOnlyList<int> All { get; } = [.. Enumerable.Range(1, Count)];

    /// <summary>
    /// Guards a slot parameter against anything outside <c>1</c> through <c>Count</c>.
    /// </summary>
    /// <param name="slot">The slot a caller asked for, or <c>null</c> for none.</param>
    /// <param name="parameter">The parameter's name, for the error.</param>
    public static void Check(int? slot, string parameter)
    {
        // A null slot matches neither bound, so "none" passes; 0 or 9 throws.
        if (slot is < 1 or > Count)
        {
            throw new ArgumentOutOfRangeException(parameter, slot, $"A category is one of the slots 1 to {Count}.");
        }
    }
}
