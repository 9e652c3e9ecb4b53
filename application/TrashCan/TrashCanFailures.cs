using Misadex.Application.Results;

namespace Misadex.Application.TrashCan;

/// <summary>The ways the trash can fails; each names the kind and the id of the record it is about, for its words.</summary>
internal static class TrashCanFailures
{
    /// <summary>The entry is not in the trash can (any more): restored or purged meanwhile.</summary>
    public static ResultError EntryGone(string entryId) =>
        new("TrashCan.EntryGone", "This entry is no longer in the trash can.", ResultErrorKind.NotFound,
            Arguments: new Dictionary<string, object> { ["id"] = entryId });

    /// <summary>A record of the kind holds the id of <paramref name="record"/> now, so it can't come back under it.</summary>
    public static ResultError IdTaken(TrashCanReference record) =>
        Of("TrashCan.IdTaken", $"Another {record.Kind} holds the id {record.Id} now.", ResultErrorKind.Conflict, record);

    /// <summary>The kind's restore can't read what the trash can kept of <paramref name="record"/>.</summary>
    public static ResultError Unreadable(TrashCanReference record) =>
        Of("TrashCan.Unreadable", $"What was kept of {record.Kind} {record.Id} can't be read.", ResultErrorKind.Failed, record);

    /// <summary>No restore is registered for the kind of <paramref name="record"/>.</summary>
    public static ResultError KindNotRegistered(TrashCanReference record) =>
        Of("TrashCan.KindNotRegistered", $"Deleted records of the kind {record.Kind} can't be brought back here.", ResultErrorKind.Failed, record);

    /// <summary><paramref name="owner"/>, the record the entry was deleted from, is not there any more.</summary>
    public static ResultError NotRestorable(TrashCanReference owner) =>
        Of("TrashCan.NotRestorable", $"The {owner.Kind} {owner.Id} it belongs to is gone.", ResultErrorKind.Conflict, owner);

    private static ResultError Of(string code, string message, ResultErrorKind kind, TrashCanReference record) =>
        new(code, message, kind, Arguments: new Dictionary<string, object> { ["kind"] = record.Kind, ["id"] = record.Id });
}
