using System.Security.Claims;
using Misadex.Application.Audit;

namespace Misadex.Application.People;

/// <summary>Makes the people who sign in known to the application, with when they were first and last seen.</summary>
public sealed class SignInRecorder(PeopleRecords people, AuditWriter audit, TimeProvider time)
{
    /// <summary>Records that the person <paramref name="principal"/> names was seen just now.</summary>
    public Task SeenAsync(ClaimsPrincipal principal, CancellationToken cancellationToken = default)
    {
        if (KnownPerson.Of(principal) is { } person)
        {
            people.Seen(person, time.GetUtcNow());
        }
        return Task.CompletedTask;
    }

    /// <summary>Records that the person <paramref name="principal"/> names has just signed in, in the audit trail too.</summary>
    public Task SignedInAsync(ClaimsPrincipal principal, CancellationToken cancellationToken = default)
    {
        if (KnownPerson.Of(principal) is { } person)
        {
            bool first = people.Seen(person, time.GetUtcNow());
            audit.Performed("SignIn", AuditSubject.Of(person.Identity),
                first ? AuditChangeKind.Created : AuditChangeKind.Changed, [], person);
        }

        return Task.CompletedTask;
    }
}
