using Misadex.Application.Audit;
using Misadex.Application.People;
using Misadex.Application.Results;
using Misadex.Application.Security;

namespace Misadex.Application.GrantedAccess.ChangeAccess;

/// <summary>Grants a person profiles and takes others away, where the current user may grant each; a person left holding
/// nothing has no access any more.</summary>
public sealed class ChangeAccess(GrantingRules rules, GrantedAccessRecords records, PeopleRecords people, AuditWriter audit, TimeProvider time)
{
    public Task<Result> ExecuteAsync(ChangeAccessInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        return Task.FromResult(Change(nameof(ChangeAccess), input));
    }

    /// <summary>Makes the change, written in the audit trail as <paramref name="operation"/>; in turn with the others, so
    /// that it reads what the one before it kept.</summary>
    internal Result Change(string operation, ChangeAccessInput input) => records.InTurn(() => Changed(operation, input));

    private Result Changed(string operation, ChangeAccessInput input)
    {
        IReadOnlySet<string> held = records.Held(input.Person);
        List<string> after = [.. held.Union(input.Grant).Except(input.Revoke).Order(StringComparer.Ordinal)];
        AuditSubject subject = AuditSubject.Of(input.Person);
        AuditDetail[] details = [AuditDetail.Of("Profiles", held.Order(StringComparer.Ordinal), after)];

        // Only what would change is asked about: a profile held already, or not held at all, is left as it is.
        string? refused = input.Grant.Where(profile => !held.Contains(profile) && !input.Revoke.Contains(profile))
                .FirstOrDefault(profile => !rules.MayGrant(profile))
            ?? input.Revoke.Where(held.Contains).FirstOrDefault(profile => !rules.MayRevoke(profile));
        if (!rules.GrantsSomewhere || rules.Me is not { } me)
        {
            return Result.Failure(audit.Refused(operation, subject, GrantingRules.GrantsNothing, details));
        }
        if (refused is not null)
        {
            return Result.Failure(audit.Refused(operation, subject, GrantingRules.Refusal("GrantedAccess.MayNotGrant",
                $"You may not grant or revoke the profile {refused}.", new Dictionary<string, object> { ["profile"] = refused }), details));
        }
        if (input.Revoke.Contains(AccessProfile.SuperAdmin.Name) && rules.Bootstrapped(input.Person))
        {
            return Result.Failure(audit.Refused(operation, subject, GrantingRules.Refusal("GrantedAccess.GivenBySetting",
                $"The setting gives {input.Person.Value} the profile {AccessProfile.SuperAdmin.Name}, so it may not be revoked.",
                new Dictionary<string, object> { ["profile"] = AccessProfile.SuperAdmin.Name }), details));
        }
        if (held.SetEquals(after))
        {
            return Result.Success();
        }

        // A person not known yet becomes known by the name given; one who is, or who signs in meanwhile, stays as they are.
        if (input.Name is { } name)
        {
            people.Change(input.Person, known => known is null ? new PersonRecord(new KnownPerson(input.Person, name)) : null);
        }
        records.Put(input.Person, after.Count == 0 ? null
            : new GrantRecord(after.ToHashSet(StringComparer.Ordinal), time.GetUtcNow(), me, people.NameOf(me)));
        audit.Performed(operation, subject,
            held.Count == 0 ? AuditChangeKind.Created : after.Count == 0 ? AuditChangeKind.Deleted : AuditChangeKind.Changed, details);
        return Result.Success();
    }
}
