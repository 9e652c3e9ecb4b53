namespace Misadex.Application.TrashCan.RestoreFromTrashCan;

/// <summary>An entry of the trash can to bring back.</summary>
/// <param name="Id">The entry's id.</param>
public sealed record RestoreFromTrashCanInput(string Id);
