/*
 * Exercises the people use cases of the application layer through SignedInPeople, whose As gives
 * the service provider of one signed-in person and whose Clock is shared by all of them. Each test
 * signs people in, acts through one person's services and reads the outcome through the same or
 * another person's, covering the recording of sign-ins, deactivation and activation, the bootstrap
 * owner's profile, who may deactivate, and a person's own preferences.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Misadex.Application.GrantedAccess.ChangeAccess;
using Misadex.Application.GrantedAccess.ListGrantablePeople;
using Misadex.Application.People;
using Misadex.Application.People.ActivatePerson;
using Misadex.Application.People.ChangePreferences;
using Misadex.Application.People.DeactivatePerson;
using Misadex.Application.People.ListPeople;
using Misadex.Application.People.ReadPerson;
using Misadex.Application.Results;
using Misadex.Application.Security;
using Misadex.Web.Components.People;

namespace Misadex.Tests.People;

public sealed class PeopleTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so no test sees
    /// another's people.
    /// </summary>
    private readonly SignedInPeople people = new();

    public void Dispose() => people.Dispose();

    [Fact]
    public async Task A_signed_in_request_makes_the_person_known_and_a_later_one_moves_when_they_were_last_seen()
    {
        IServiceProvider owner = people.As("owner");
        // A pipeline of the sign-in recording alone, built on the owner's services.
        RequestDelegate pipeline = new ApplicationBuilder(owner).UseSignInRecording().Build();

        // The request is served by the owner's services but signed in as ada, so ada is the one
        // recorded.
        await pipeline(new DefaultHttpContext { RequestServices = owner, User = SignedInPeople.Principal("ada") });
        people.Clock.Advance(TimeSpan.FromMinutes(1));
        await pipeline(new DefaultHttpContext { RequestServices = owner, User = SignedInPeople.Principal("ada") });

        PersonOutput ada = (await owner.GetRequiredService<ReadPerson>().ExecuteAsync(new UserIdentity("ada"))).Value;
        Assert.Equal(new KnownPerson(new UserIdentity("ada"), "ada name"), ada.Person);
        // FirstSeen stays at the first request, while LastSeen moves by exactly the minute the
        // clock advanced.
        Assert.Equal(ada.FirstSeen + TimeSpan.FromMinutes(1), ada.LastSeen);
    }

    [Fact]
    public async Task A_deactivated_person_is_flagged_in_the_list_left_out_of_those_to_grant_and_holds_no_permission_until_activated()
    {
        IServiceProvider owner = people.As("owner");
        IServiceProvider bob = people.As("bob");
        // Bob is granted Clerk first, so the permission checked later is expected to come from
        // this grant and to be withheld only by the deactivation.
        await owner.GetRequiredService<ChangeAccess>().ExecuteAsync(new(new("bob"), null, ["Clerk"], []));

        // The name is passed along with the identity to deactivate.
        Assert.True((await owner.GetRequiredService<DeactivatePerson>().ExecuteAsync(new(new("bob"), "bob name"))).IsSuccess);

        ListedPerson listed = (await owner.GetRequiredService<ListPeople>().ExecuteAsync()).Value.People.Single(person => person.Person.Name == "bob name");
        Assert.True(listed.Deactivated);
        Assert.DoesNotContain((await owner.GetRequiredService<ListGrantablePeople>().ExecuteAsync()).Value, person => person.Name == "bob name");
        Assert.False(bob.GetRequiredService<ICurrentUser>().HasPermission(new Permission("read-orders")));

        await owner.GetRequiredService<ActivatePerson>().ExecuteAsync(new(new("bob")));
        // Activation restores the permission with no new grant.
        Assert.True(bob.GetRequiredService<ICurrentUser>().HasPermission(new Permission("read-orders")));
        Assert.Null((await owner.GetRequiredService<ReadPerson>().ExecuteAsync(new UserIdentity("bob"))).Value.Deactivation);
    }

    [Fact]
    public async Task A_bootstrap_person_is_listed_and_read_holding_super_administrator_without_a_grant()
    {
        IServiceProvider owner = people.As("owner");

        ListedPerson listed = (await owner.GetRequiredService<ListPeople>().ExecuteAsync()).Value.People.Single(person => person.Person.Name == "owner name");
        // The owner holds SuperAdmin with no ChangeAccess call having been made.
        Assert.Equal([AccessProfile.SuperAdmin], listed.Profiles);
        Assert.Equal(["SuperAdmin"], (await owner.GetRequiredService<ReadPerson>().ExecuteAsync(new UserIdentity("owner"))).Value.Administration!.Held);
    }

    [Fact]
    public async Task Only_those_who_administer_access_deactivate_and_never_themselves()
    {
        IServiceProvider owner = people.As("owner");
        IServiceProvider bob = people.As("bob");

        // Bob lacks the right to deactivate anyone; the owner has it but may not deactivate
        // himself, and each refusal carries its own code.
        Assert.Equal("People.MayNotDeactivate", (await bob.GetRequiredService<DeactivatePerson>().ExecuteAsync(new(new("owner"), "owner name"))).Error?.Code);
        Assert.Equal("People.DeactivateSelf", (await owner.GetRequiredService<DeactivatePerson>().ExecuteAsync(new(new("owner"), "owner name"))).Error?.Code);
        Assert.Equal(ResultErrorKind.Refused, (await bob.GetRequiredService<ListPeople>().ExecuteAsync()).Error?.Kind);
        Assert.Equal(ResultErrorKind.Refused, (await bob.GetRequiredService<ReadPerson>().ExecuteAsync(new UserIdentity("owner"))).Error?.Kind);
    }

    [Fact]
    public async Task A_person_changes_their_own_preferences_kept_for_their_next_browser()
    {
        IServiceProvider ada = people.As("ada");
        ChangePreferences change = ada.GetRequiredService<ChangePreferences>();

        await change.ExecuteAsync(new(new("ada"), "fr", "dark", true));
        // With the last flag false, the null language keeps "fr" while only the colour changes to
        // "light".
        Result<PersonPreferences> onlyColours = await change.ExecuteAsync(new(new("ada"), null, "light", false));

        Assert.Equal(new PersonPreferences("fr", "light"), onlyColours.Value);
        // The store holds exactly what the change returned, which is what a later browser is
        // given.
        Assert.Equal(onlyColours.Value, await ada.GetRequiredService<IPersonPreferencesStore>().ReadAsync(new UserIdentity("ada")));
        // With the flag true, the nulls clear both preferences.
        Assert.Equal(new PersonPreferences(null, null), (await change.ExecuteAsync(new(new("ada"), null, null, true))).Value);
        // An unknown colour mode is refused and names the field it concerns.
        Assert.Equal("ColourMode", (await change.ExecuteAsync(new(new("ada"), null, "purple", true))).Error?.Field);
        people.As("bob");
        // Bob is known by now, yet ada's service still refuses to change his preferences.
        Assert.Equal(ResultErrorKind.Refused, (await change.ExecuteAsync(new(new("bob"), "fr", null, true))).Error?.Kind);
    }
}
