namespace Misadex.Application.TrashCan;

/// <summary>Everything an entry of the trash can holds.</summary>
/// <param name="Entry">The entry.</param>
/// <param name="Documents">The snapshot of its record first, then those of the records deleted with it.</param>
public sealed record TrashCanContents(TrashCanEntry Entry, IReadOnlyList<DeletedDocument> Documents);
