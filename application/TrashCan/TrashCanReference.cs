namespace Misadex.Application.TrashCan;

/// <summary>A record as the trash can names it: its kind and its id within that kind.</summary>
/// <param name="Kind">The kind of record, as the host's deletes name it, such as "customer".</param>
/// <param name="Id">The record's id within its kind.</param>
public sealed record TrashCanReference(string Kind, string Id);
