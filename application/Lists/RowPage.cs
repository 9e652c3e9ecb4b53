namespace Misadex.Application.Lists;

/// <summary>The rows given for a <see cref="RowRequest"/>: fewer than it asked for where the list has no more.</summary>
/// <param name="Rows">The rows, in the order asked for.</param>
/// <param name="Total">How many rows the whole list holds, where that is known.</param>
public sealed record RowPage<T>(IReadOnlyList<T> Rows, long? Total);
