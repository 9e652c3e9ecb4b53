namespace Misadex.Application.TrashCan.ReadTrashCanEntry;

/// <summary>An entry of the trash can to read.</summary>
/// <param name="Id">The entry's id.</param>
public sealed record ReadTrashCanEntryInput(string Id);
