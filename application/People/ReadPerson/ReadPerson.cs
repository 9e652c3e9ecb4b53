/*
 * Answers one person for the reader, refusing unless they read themselves or may grant somewhere,
 * and answering not found when PeopleRecords has no record. The profiles the person holds are
 * split into administration, for readers who administer, and the areas the reader may grant in.
 */
using Misadex.Application.GrantedAccess;
using Misadex.Application.Results;
using Misadex.Application.Security;

namespace Misadex.Application.People.ReadPerson;

/// <summary>Reads one person: for themselves, and for those who may grant somewhere.</summary>
public sealed class ReadPerson(GrantingRules rules, PeopleRecords people)
{
    public Task<Result<PersonOutput>> ExecuteAsync(UserIdentity person, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(person);
        bool isReader = person == rules.Me;
        bool showsAccess = rules.GrantsSomewhere;
        if (!isReader && !showsAccess)
        {
            return Task.FromResult(Result.Failure<PersonOutput>(GrantingRules.GrantsNothing));
        }
        if (people.Find(person) is not { } record)
        {
            return Task.FromResult(Result.Failure<PersonOutput>(Unknown));
        }

        IReadOnlySet<string> held = rules.Held(person);
        // Takes held names that belong to no area, so names declared no more show here too, in
        // ordinal order.
        PersonArea? administration = rules.Administers
            ? new PersonArea(string.Empty, [.. held.Where(name => rules.AreaOf(name) is null).Order(StringComparer.Ordinal)], AccessProfile.All)
            : null;
        // Keeps each area's declared order: with profiles A, B, C and B, C held, Held is [B, C].
        List<PersonArea> areas = [.. rules.Areas.Where(rules.MayGrantIn)
            .Select(area => new PersonArea(area.Area, [.. area.Profiles.Select(profile => profile.Name).Where(held.Contains)], area.Profiles))];

        // Deactivating follows Administers; preferences may be changed by the person themselves or
        // an administrator.
        return Task.FromResult(Result.Success(new PersonOutput(record.Person, record.Deactivation, true, rules.Administers, isReader,
            true, record.FirstSeen, record.LastSeen, showsAccess, administration, areas,
            rules.Undeclared(held),
            true, isReader || rules.Administers, record.Preferences)));
    }

    /// <summary>That the person asked for is not known.</summary>
    internal static ResultError Unknown { get; } =
        new("People.Unknown", "This person is not known here.", ResultErrorKind.NotFound);
}
