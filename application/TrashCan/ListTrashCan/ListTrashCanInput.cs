namespace Misadex.Application.TrashCan.ListTrashCan;

/// <summary>Which entries of the trash can to list; with neither, all of them.</summary>
/// <param name="Kind">Only those whose record is of this kind; null for every kind.</param>
/// <param name="BelongsTo">Only those deleted from this record; null for all.</param>
public sealed record ListTrashCanInput(string? Kind, TrashCanReference? BelongsTo);
