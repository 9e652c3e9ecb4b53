using Misadex.Application.Audit;
using Misadex.Application.GrantedAccess;
using Misadex.Application.Results;

namespace Misadex.Application.People.DeactivatePerson;

/// <summary>Deactivates a person, so that the access granted to them counts for nothing until they are activated again;
/// for those who administer access, and never for themselves.</summary>
public sealed class DeactivatePerson(GrantingRules rules, PeopleRecords people, AuditWriter audit, TimeProvider time)
{
    public Task<Result> ExecuteAsync(DeactivatePersonInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        AuditSubject subject = AuditSubject.Of(input.Person);
        AuditDetail[] details = [AuditDetail.Of("Deactivated", people.Find(input.Person)?.Deactivation is not null, true)];
        if (!rules.Administers)
        {
            return Task.FromResult(Result.Failure(audit.Refused(nameof(DeactivatePerson), subject, MayNotDeactivate, details)));
        }
        if (input.Person == rules.Me)
        {
            return Task.FromResult(Result.Failure(audit.Refused(nameof(DeactivatePerson), subject, GrantingRules.Refusal(
                "People.DeactivateSelf", "You may not deactivate yourself."), details)));
        }

        // Given to the record as it stands now, which a sign-in in another circuit may have moved since it was read; a person
        // not known yet becomes known by the name given.
        Deactivation deactivation = new(time.GetUtcNow(), rules.Me, people.NameOf(rules.Me));
        PersonRecord? before = people.Change(input.Person, known => known?.Deactivation is not null ? null
            : (known ?? new PersonRecord(new KnownPerson(input.Person, input.Name))) with { Deactivation = deactivation });
        if (before?.Deactivation is null)
        {
            audit.Performed(nameof(DeactivatePerson), subject, AuditChangeKind.Changed, details);
        }

        return Task.FromResult(Result.Success());
    }

    /// <summary>The refusal of a reader who does not administer access, and so may neither deactivate nor activate.</summary>
    internal static ResultError MayNotDeactivate { get; } =
        GrantingRules.Refusal("People.MayNotDeactivate", "You may not deactivate or activate people.");
}
