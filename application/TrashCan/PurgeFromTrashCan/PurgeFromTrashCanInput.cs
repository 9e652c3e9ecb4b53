namespace Misadex.Application.TrashCan.PurgeFromTrashCan;

/// <summary>An entry of the trash can to destroy for good.</summary>
/// <param name="Id">The entry's id.</param>
public sealed record PurgeFromTrashCanInput(string Id);
