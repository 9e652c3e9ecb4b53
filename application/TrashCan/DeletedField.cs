namespace Misadex.Application.TrashCan;

/// <summary>One field of a deleted record, as it stood when the record was deleted; it holds one of its values.</summary>
/// <param name="Name">The member's name, such as "Name"; the presentation gives its local name.</param>
/// <param name="Hidden">Whether the value is kept from readers: it is kept for a restore, and never shown.</param>
/// <param name="Moment">The value where it is an instant.</param>
/// <param name="Day">The value where it is a day.</param>
/// <param name="Value">The value as text, where it is neither; null where the field held nothing.</param>
public sealed record DeletedField(string Name, bool Hidden = false, DateTimeOffset? Moment = null, DateOnly? Day = null, string? Value = null);
