/*
 * Checks the audit trail through the use cases of people signed in by SignedInPeople. Changes made
 * through ChangeAccess and a refused DeactivatePerson are read back by ReadAuditTrail page by
 * page, newest first, and ReadAuditDetails gives the before and after values of one record. A
 * person without the right to read the trail gets a refusal.
 */
using Microsoft.Extensions.DependencyInjection;
using Misadex.Application.Audit;
using Misadex.Application.Audit.AuditDetails;
using Misadex.Application.Audit.ReadAuditTrail;
using Misadex.Application.GrantedAccess.ChangeAccess;
using Misadex.Application.People.DeactivatePerson;
using Misadex.Application.Results;
using Misadex.Tests.People;

namespace Misadex.Tests.Audit;

public sealed class AuditTrailTests : IDisposable
{
    /// <summary>
    /// A new set per test, since xUnit makes an instance for each test and disposes it after.
    /// </summary>
    private readonly SignedInPeople people = new();

    public void Dispose() => people.Dispose();

    [Fact]
    public async Task The_trail_is_read_newest_first_page_by_page_with_the_details_of_each_change()
    {
        IServiceProvider owner = people.As("owner");
        // Signing the second person in also writes a sign-in record.
        people.As("ada");
        // The first change adds one profile; the next replaces it with another, so the trail holds
        // a creation and then a change.
        await owner.GetRequiredService<ChangeAccess>().ExecuteAsync(new(new("ada"), null, ["Clerk"], []));
        await owner.GetRequiredService<ChangeAccess>().ExecuteAsync(new(new("ada"), null, ["Manager"], ["Clerk"]));
        ReadAuditTrail read = owner.GetRequiredService<ReadAuditTrail>();

        // Pages are asked for by how many to skip and how many to take: records 0 to 2, then 3 to
        // 5.
        ReadAuditTrailOutput first = (await read.ExecuteAsync(new(0, 3))).Value;
        ReadAuditTrailOutput second = (await read.ExecuteAsync(new(3, 3))).Value;

        Assert.Equal(["ChangeAccess", "ChangeAccess", "SignIn"], first.Records.Select(record => record.Operation));
        Assert.Equal([AuditChangeKind.Changed, AuditChangeKind.Created], first.Records.Take(2).Select(record => record.Change));
        Assert.Equal("owner name", first.Records[0].Actor.ActingName);
        // A full page says more may remain; the short second page, with one record, says none do.
        Assert.True(first.MoreMayRemain);
        Assert.Equal(new AuditSubject("Person", "owner"), Assert.Single(second.Records).Subject);
        Assert.False(second.MoreMayRemain);
        // The newest record is the profile change, whose one detail holds the profiles before and
        // after.
        AuditDetail profiles = Assert.Single((await owner.GetRequiredService<ReadAuditDetails>().ExecuteAsync(new(first.Records[0].Id))).Value);
        Assert.Equal(["Clerk"], ((IReadOnlyList<AuditValue>)profiles.Before!.Value).Select(value => value.Value));
        Assert.Equal(["Manager"], ((IReadOnlyList<AuditValue>)profiles.After!.Value).Select(value => value.Value));
        // The first grant had nothing before, so its detail has no Before.
        Assert.Null(Assert.Single((await owner.GetRequiredService<ReadAuditDetails>().ExecuteAsync(new(first.Records[1].Id))).Value).Before);
    }

    [Fact]
    public async Task A_refusal_is_written_with_its_reason_and_the_trail_is_kept_from_those_who_may_not_read_it()
    {
        IServiceProvider owner = people.As("owner");
        IServiceProvider ada = people.As("ada");

        // This person may not deactivate anyone, so the attempt is refused, yet still written to
        // the trail.
        await ada.GetRequiredService<DeactivatePerson>().ExecuteAsync(new(new("owner"), "owner name"));

        AuditRecord refused = (await owner.GetRequiredService<ReadAuditTrail>().ExecuteAsync(new(0, 1))).Value.Records[0];
        Assert.Equal((AuditOutcome.Refused, "DeactivatePerson", "ada"), (refused.Outcome, refused.Operation, refused.Actor.EffectiveIdentity.Value));
        Assert.Equal("You may not deactivate or activate people.", refused.Reason);
        // Reading the trail without leave returns a Refused error instead of throwing.
        Assert.Equal(ResultErrorKind.Refused, (await ada.GetRequiredService<ReadAuditTrail>().ExecuteAsync(new(0, 25))).Error?.Kind);
        // MayRead tells ahead of time, without a call, that details may not be read.
        Assert.False(ada.GetRequiredService<ReadAuditDetails>().MayRead);
    }
}
