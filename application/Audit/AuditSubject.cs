using Misadex.Application.Security;

namespace Misadex.Application.Audit;

/// <summary>What a record tells of: a kind of record, and the one concerned where it is one.</summary>
/// <param name="Kind">The kind, such as "Person".</param>
/// <param name="Identifier">The one concerned; null where the record concerns the kind as a whole.</param>
public sealed record AuditSubject(string Kind, string? Identifier)
{
    /// <summary>The subject of a record that tells of <paramref name="person"/>: their sign-in, access, deactivation or
    /// preferences.</summary>
    internal static AuditSubject Of(UserIdentity person) => new("Person", person.Value);
}
