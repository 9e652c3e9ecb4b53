namespace Misadex.Application.Audit;

/// <summary>What a record tells of: a kind of record, and the one concerned where it is one.</summary>
/// <param name="Kind">The kind, such as "Person".</param>
/// <param name="Identifier">The one concerned; null where the record concerns the kind as a whole.</param>
public sealed record AuditSubject(string Kind, string? Identifier);
