using Misadex.Application.People;
using Misadex.Application.Results;

namespace Misadex.Application.GrantedAccess.ListGrantablePeople;

/// <summary>Lists the people access may be granted to: everybody known who is not deactivated, by name; for those who may
/// grant somewhere.</summary>
public sealed class ListGrantablePeople(GrantingRules rules, PeopleRecords people)
{
    public Task<Result<IReadOnlyList<KnownPerson>>> ExecuteAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(rules.GrantsSomewhere
            ? Result.Success<IReadOnlyList<KnownPerson>>(
                [.. people.All().Where(record => record.Deactivation is null).Select(record => record.Person)])
            : Result.Failure<IReadOnlyList<KnownPerson>>(GrantingRules.GrantsNothing));
}
