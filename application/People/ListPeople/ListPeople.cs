/*
 * Lists every person record, deactivated ones included, for a reader who may grant somewhere. Each
 * record comes with the declared profiles that person holds, counting the bootstrap setting's, and
 * the host's areas come with their profiles.
 */
using Misadex.Application.GrantedAccess;
using Misadex.Application.Results;
using Misadex.Application.Security;

namespace Misadex.Application.People.ListPeople;

/// <summary>Lists everybody the application knows, with the profiles they hold; for those who may grant somewhere.</summary>
public sealed class ListPeople(GrantingRules rules, PeopleRecords people)
{
    public Task<Result<ListPeopleOutput>> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        if (!rules.GrantsSomewhere)
        {
            return Task.FromResult(Result.Failure<ListPeopleOutput>(GrantingRules.GrantsNothing));
        }

        List<ListedPerson> listed = [];
        foreach (PersonRecord record in people.All())
        {
            // Names that are held but no longer declared are dropped here, so a person who holds
            // only those is shown as holding nothing.
            IReadOnlyList<AccessProfile> profiles = rules.DeclaredAmong(rules.Held(record.Person.Identity));
            listed.Add(new ListedPerson(record.Person, record.Deactivation is not null, profiles.Count == 0, record.LastSeen, profiles));
        }

        return Task.FromResult(Result.Success(new ListPeopleOutput(listed, true, true, true,
            [.. rules.Areas.Select(area => new ListedArea(area.Area, area.Profiles))])));
    }
}
