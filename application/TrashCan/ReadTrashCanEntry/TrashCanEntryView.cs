using Misadex.Application.Results;

namespace Misadex.Application.TrashCan.ReadTrashCanEntry;

/// <summary>An entry of the trash can as its reader sees it.</summary>
/// <param name="Contents">The entry and the snapshots of its records.</param>
/// <param name="Obstacles">What stands in the way of a restore now; empty where nothing does.</param>
/// <param name="MayRestore">Whether the entry can be restored at all: every kind of its records has a restore.</param>
/// <param name="MayPurge">Whether the entry may be purged; every entry in the trash can may.</param>
public sealed record TrashCanEntryView(TrashCanContents Contents, IReadOnlyList<ResultError> Obstacles, bool MayRestore, bool MayPurge);
