/*
 * Builds the table of who holds which profiles for a reader who may grant somewhere. Each grant
 * record becomes an entry, its profile names split by GrantingRules into those still declared and
 * those declared no more. Each area comes with the profiles this reader may grant. Nothing is
 * changed here.
 */
using Misadex.Application.People;
using Misadex.Application.Results;
using Misadex.Application.Security;

namespace Misadex.Application.GrantedAccess.ListGrantedAccess;

/// <summary>Lists who holds which profiles, area by area; for those who may grant somewhere.</summary>
public sealed class ListGrantedAccess(GrantingRules rules, GrantedAccessRecords records, PeopleRecords people)
{
    public Task<Result<ListGrantedAccessOutput>> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        if (!rules.GrantsSomewhere)
        {
            return Task.FromResult(Result.Failure<ListGrantedAccessOutput>(GrantingRules.GrantsNothing));
        }

        List<GrantedAccessEntry> entries = [];
        foreach ((UserIdentity person, GrantRecord grant) in records.All())
        {
            PersonRecord? known = people.Find(person);
            // A grant for a person with no people record is still listed, with a null name and not
            // deactivated.
            entries.Add(new GrantedAccessEntry(person, known?.Person.Name, grant.ChangedAt, grant.ChangedBy, grant.ChangedByName,
                rules.DeclaredAmong(grant.Profiles), rules.Undeclared(grant.Profiles),
                known?.Deactivation is not null));
        }

        // Sorted case-insensitively in the current culture, falling back to the identity value
        // where the name is null.
        return Task.FromResult(Result.Success(new ListGrantedAccessOutput(
            [.. entries.OrderBy(entry => entry.Name ?? entry.Person.Value, StringComparer.CurrentCultureIgnoreCase)],
            [.. rules.Areas.Select(area => new GrantedAccessArea(new AreaKey(area.Area), area.Profiles,
                [.. area.Profiles.Where(profile => rules.MayGrant(profile.Name))]))],
            rules.Declared)));
    }
}
