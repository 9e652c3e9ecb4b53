using Misadex.Application.People;
using Misadex.Application.Results;
using Misadex.Application.Security;

namespace Misadex.Application.Audit;

/// <summary>The one way a use case writes into the <see cref="AuditTrail"/> what it did, or refused, and for whom: the
/// actor is the current user, named as the application knows them.</summary>
public sealed class AuditWriter(AuditTrail trail, ICurrentUser user, PeopleRecords people, TimeProvider time)
{
    /// <summary>Who acts where nobody is signed in.</summary>
    private static readonly UserIdentity Nobody = new("anonymous");

    /// <summary>Writes that <paramref name="operation"/> was done to <paramref name="subject"/>, moving what
    /// <paramref name="details"/> say; by <paramref name="actor"/> where it is not the current user.</summary>
    internal void Performed(string operation, AuditSubject subject, AuditChangeKind change, IReadOnlyList<AuditDetail> details,
        KnownPerson? actor = null) =>
        Write(operation, AuditOutcome.Performed, subject, null, change, details, actor);

    /// <summary>Writes that <paramref name="operation"/> was refused for <paramref name="error"/>, with the change it would
    /// have made; answers <paramref name="error"/>, for the refusal the use case gives.</summary>
    internal ResultError Refused(string operation, AuditSubject subject, ResultError error, IReadOnlyList<AuditDetail> details)
    {
        Write(operation, AuditOutcome.Refused, subject, error.Message, null, details, null);
        return error;
    }

    private void Write(string operation, AuditOutcome outcome, AuditSubject subject, string? reason, AuditChangeKind? change,
        IReadOnlyList<AuditDetail> details, KnownPerson? actor)
    {
        trail.Append(new AuditRecord(Guid.NewGuid(), operation, outcome, Actor(actor), subject, time.GetUtcNow(), reason, change), details);
    }

    /// <summary>Who acts: <paramref name="actor"/> where given, else the current user; as a record that tells of it names
    /// them.</summary>
    internal AuditActor Actor(KnownPerson? actor = null)
    {
        UserIdentity? identity = actor?.Identity ?? user.EffectiveIdentity;
        string? name = actor?.Name ?? people.NameOf(identity);
        return identity is null
            ? new AuditActor(Nobody, Nobody, null, null, Nobody.Value)
            : new AuditActor(identity, identity, name, name);
    }
}
