namespace Misadex.Application.TrashCan;

/// <summary>The snapshot of one deleted record: what a restore puts back, and what a reader of the trash can sees.</summary>
/// <param name="Record">The record.</param>
/// <param name="Fields">Its fields, in the order they are shown.</param>
public sealed record DeletedDocument(TrashCanReference Record, IReadOnlyList<DeletedField> Fields);
