namespace Misadex.Web.Components.Fields;

/// <summary>
/// What a repeated body knows when it asks what to show of one of what it stands for: the thing
/// itself, and where it stands in the sequence.
/// </summary>
/// <typeparam name="TItem">The thing the body stands for.</typeparam>
/// <param name="Item">The thing itself.</param>
/// <param name="Index">Where it stands in the sequence, counted from 0, or -1 where it no longer stands in it.</param>
/// <param name="Count">How many things stand in it.</param>
/// <param name="Id">A stable reference to the thing itself, where it has one.</param>
public sealed record RepeatedRow<TItem>(TItem Item, int Index, int Count, string? Id = null)
{
    /// <summary>Whether this is the first of them.</summary>
    public bool IsFirst => Index == 0;

    /// <summary>Whether this is the last of them.</summary>
    public bool IsLast => Index == Count - 1;

    /// <summary>Whether this stands for a thing the sequence no longer holds at all.</summary>
    public bool Removed => Index < 0;
}
