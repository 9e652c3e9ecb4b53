using Misadex.Application.Audit;
using Misadex.Application.GrantedAccess;
using Misadex.Application.Results;

namespace Misadex.Application.People.ActivatePerson;

/// <summary>Activates a deactivated person again, so that the access granted to them counts once more; for those who
/// administer access.</summary>
public sealed class ActivatePerson(GrantingRules rules, PeopleRecords people, AuditWriter audit)
{
    public Task<Result> ExecuteAsync(ActivatePersonInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        PersonRecord? record = people.Find(input.Person);
        AuditSubject subject = AuditSubject.Of(input.Person);
        AuditDetail[] details = [AuditDetail.Of("Deactivated", record?.Deactivation is not null, false)];
        if (!rules.Administers)
        {
            return Task.FromResult(Result.Failure(audit.Refused(nameof(ActivatePerson), subject,
                DeactivatePerson.DeactivatePerson.MayNotDeactivate, details)));
        }
        if (record is null)
        {
            return Task.FromResult(Result.Failure(audit.Refused(nameof(ActivatePerson), subject, ReadPerson.ReadPerson.Unknown, details)));
        }

        // Taken from the record as it stands now, which a sign-in in another circuit may have moved since it was read.
        PersonRecord? before = people.Change(input.Person,
            known => known is { Deactivation: not null } ? known with { Deactivation = null } : null);
        if (before?.Deactivation is not null)
        {
            audit.Performed(nameof(ActivatePerson), subject, AuditChangeKind.Changed, details);
        }

        return Task.FromResult(Result.Success());
    }
}
