/*
 * Tests run the access use cases as different signed-in people, each taken from a shared
 * SignedInPeople through As. The first two cover granting and revoking, checking the listing, the
 * permissions a profile gives, the audit details of a revoke and the "holds nothing" flag. The
 * last covers who may grant which profile, refusal codes, an audited refusal and the
 * SupersMayGrantSuper setting. Each use case returns a result that is read through IsSuccess,
 * Value or Error.
 */
using Microsoft.Extensions.DependencyInjection;
using Misadex.Application.Audit;
using Misadex.Application.Audit.AuditDetails;
using Misadex.Application.Audit.ReadAuditTrail;
using Misadex.Application.GrantedAccess;
using Misadex.Application.GrantedAccess.ChangeAccess;
using Misadex.Application.GrantedAccess.ChangeGrantedAccessSettings;
using Misadex.Application.GrantedAccess.GrantAccess;
using Misadex.Application.GrantedAccess.ListGrantedAccess;
using Misadex.Application.GrantedAccess.ReadGrantedAccessSettings;
using Misadex.Application.GrantedAccess.RevokeAccess;
using Misadex.Application.People.ListPeople;
using Misadex.Application.Security;
using Misadex.Tests.People;

namespace Misadex.Tests.GrantedAccess;

public sealed class GrantedAccessTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own SignedInPeople, released in
    /// Dispose.
    /// </summary>
    private readonly SignedInPeople people = new();

    public void Dispose() => people.Dispose();

    [Fact]
    public async Task A_profile_granted_is_listed_in_its_area_and_gives_its_permissions()
    {
        IServiceProvider owner = people.As("owner");
        IServiceProvider ada = people.As("ada");

        // ChangeAccess takes the person's id, a display name, and profile names. Here the owner
        // sets ada's profiles to Manager.
        Assert.True((await owner.GetRequiredService<ChangeAccess>().ExecuteAsync(new(new("ada"), "ada name", new HashSet<string> { "Manager" }, []))).IsSuccess);

        ListGrantedAccessOutput listed = (await owner.GetRequiredService<ListGrantedAccess>().ExecuteAsync()).Value;
        GrantedAccessEntry entry = Assert.Single(listed.Entries);
        // The entry names both the person and who made the change.
        Assert.Equal(("ada name", "owner name"), (entry.Name, entry.ChangedByName));
        Assert.Equal([SignedInPeople.Manager], entry.Profiles);
        Assert.Equal("orders", Assert.Single(listed.Areas).App.Value);
        // Checked on ada's own current user: Manager gives grant-orders but not read-audit.
        Assert.True(ada.GetRequiredService<ICurrentUser>().HasPermission(new Permission("grant-orders")));
        Assert.False(ada.GetRequiredService<ICurrentUser>().HasPermission(new Permission("read-audit")));
    }

    [Fact]
    public async Task One_profile_is_granted_and_revoked_and_the_last_one_revoked_leaves_the_person_holding_nothing()
    {
        IServiceProvider owner = people.As("owner");
        // The provider returned here is not kept. Only the call's effect on the shared people is
        // used.
        people.As("ada");

        // GrantAccess adds a single profile and returns the resulting grant.
        AccessGrant grant = (await owner.GetRequiredService<GrantAccess>().ExecuteAsync(new(new("ada"), "ada name", "Clerk"))).Value;
        Assert.Equal(new AccessGrant(new("ada"), "Clerk"), grant);
        Assert.True((await owner.GetRequiredService<RevokeAccess>().ExecuteAsync(new(new("ada"), "Clerk"))).IsSuccess);

        Assert.Empty((await owner.GetRequiredService<ListGrantedAccess>().ExecuteAsync()).Value.Entries);
        // The first record the trail returns for (0, 1) is the revoke. Its single detail has no
        // After state.
        AuditRecord revoked = (await owner.GetRequiredService<ReadAuditTrail>().ExecuteAsync(new(0, 1))).Value.Records[0];
        Assert.Null(Assert.Single((await owner.GetRequiredService<ReadAuditDetails>().ExecuteAsync(new(revoked.Id))).Value).After);
        // With no profile left, ada is listed as holding nothing.
        Assert.True((await owner.GetRequiredService<ListPeople>().ExecuteAsync()).Value.People.Single(person => person.Person.Name == "ada name").HoldsNothingShown);
    }

    [Fact]
    public async Task An_area_is_granted_in_by_its_permission_and_super_admin_only_as_the_setting_says()
    {
        IServiceProvider owner = people.As("owner");
        IServiceProvider manager = people.As("manager");
        IServiceProvider super = people.As("super");
        people.As("ada");
        ChangeAccess byOwner = owner.GetRequiredService<ChangeAccess>();
        // The owner makes manager a Manager and super a SuperAdmin, passing no display name.
        await byOwner.ExecuteAsync(new(new("manager"), null, ["Manager"], []));
        await byOwner.ExecuteAsync(new(new("super"), null, ["SuperAdmin"], []));

        Assert.True((await manager.GetRequiredService<ChangeAccess>().ExecuteAsync(new(new("ada"), null, ["Clerk"], []))).IsSuccess);
        // A Manager may grant Clerk but not SuperAdmin.
        Assert.Equal("GrantedAccess.MayNotGrant", (await manager.GetRequiredService<ChangeAccess>().ExecuteAsync(new(new("ada"), null, ["SuperAdmin"], []))).Error?.Code);
        // The manager's first area offers only Clerk and Manager as grantable profiles.
        Assert.Equal([SignedInPeople.Clerk, SignedInPeople.Manager], (await manager.GetRequiredService<ListGrantedAccess>().ExecuteAsync()).Value.Areas[0].Grantable);
        // With the setting off, even a SuperAdmin may not grant SuperAdmin.
        Assert.Equal("GrantedAccess.MayNotGrant", (await super.GetRequiredService<GrantAccess>().ExecuteAsync(new(new("ada"), "ada name", "SuperAdmin"))).Error?.Code);
        // The owner's SuperAdmin comes from settings, so it cannot be revoked. The refusal is
        // still written to the audit trail, as the next line checks.
        Assert.Equal("GrantedAccess.GivenBySetting", (await owner.GetRequiredService<RevokeAccess>().ExecuteAsync(new(new("owner"), "SuperAdmin"))).Error?.Code);
        Assert.Equal(AuditOutcome.Refused, (await owner.GetRequiredService<ReadAuditTrail>().ExecuteAsync(new(0, 1))).Value.Records[0].Outcome);
        // A manager may not read the settings, and a super admin may not change them.
        Assert.Equal("GrantedAccess.MayNotReadSettings", (await manager.GetRequiredService<ReadGrantedAccessSettings>().ExecuteAsync()).Error?.Code);
        Assert.Equal("GrantedAccess.MayNotChangeSettings", (await super.GetRequiredService<ChangeGrantedAccessSettings>().ExecuteAsync(new(true))).Error?.Code);

        // Once the owner turns SupersMayGrantSuper on, the super admin can read the setting and
        // grant SuperAdmin to ada.
        Assert.True((await owner.GetRequiredService<ChangeGrantedAccessSettings>().ExecuteAsync(new(true))).Value.SupersMayGrantSuper);
        Assert.True((await super.GetRequiredService<ReadGrantedAccessSettings>().ExecuteAsync()).Value.SupersMayGrantSuper);
        Assert.True((await super.GetRequiredService<GrantAccess>().ExecuteAsync(new(new("ada"), "ada name", "SuperAdmin"))).IsSuccess);
    }
}
