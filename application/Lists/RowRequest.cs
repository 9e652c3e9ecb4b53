namespace Misadex.Application.Lists;

/// <summary>Which rows of a list a screen asks for: a page of them, in the order it shows.</summary>
/// <param name="Skip">How many rows, in that order, come before the first one asked for.</param>
/// <param name="Take">How many rows are asked for at most.</param>
/// <param name="SortName">The name of what the rows are ordered by; null for the list's own order.</param>
/// <param name="Descending">Whether that order runs from the highest down.</param>
public sealed record RowRequest(int Skip, int Take, string? SortName, bool Descending);
