using Misadex.Application.Security;

namespace Misadex.Application.People;

/// <summary>The people the application knows, kept in memory for the life of the process.</summary>
public sealed class PeopleRecords : IPersonPreferencesStore
{
    private readonly Lock gate = new();
    private readonly Dictionary<UserIdentity, PersonRecord> people = [];

    /// <summary>The record of <paramref name="person"/>; null where they are not known.</summary>
    internal PersonRecord? Find(UserIdentity person)
    {
        lock (gate)
        {
            return people.GetValueOrDefault(person);
        }
    }

    /// <summary>Everybody known, by name.</summary>
    internal IReadOnlyList<PersonRecord> All()
    {
        lock (gate)
        {
            return [.. people.Values.OrderBy(record => record.Person.Name, StringComparer.CurrentCultureIgnoreCase)];
        }
    }

    /// <summary>Records that <paramref name="person"/> was seen at <paramref name="at"/>, under the name and detail their
    /// sign-in gives now; answers whether they were not known before.</summary>
    internal bool Seen(KnownPerson person, DateTimeOffset at) =>
        Change(person.Identity, known => known is null
            ? new PersonRecord(person, at, at)
            : known with { Person = person, FirstSeen = known.FirstSeen ?? at, LastSeen = at }) is null;

    /// <summary>The name <paramref name="person"/> is known by; null where they are nobody or not known.</summary>
    internal string? NameOf(UserIdentity? person) => person is null ? null : Find(person)?.Person.Name;

    /// <summary>
    /// Keeps what <paramref name="change"/> makes of the record of <paramref name="person"/> as it stands, null where they
    /// are not known, with no other change between: so a sign-in and a change of another part of the record, in two
    /// circuits at once, both stay. Where it makes null, nothing is kept. Answers the record as it stood.
    /// </summary>
    internal PersonRecord? Change(UserIdentity person, Func<PersonRecord?, PersonRecord?> change)
    {
        lock (gate)
        {
            PersonRecord? before = people.GetValueOrDefault(person);
            if (change(before) is { } after)
            {
                people[person] = after;
            }
            return before;
        }
    }

    public Task<PersonPreferences?> ReadAsync(UserIdentity person, CancellationToken cancellationToken = default) =>
        Task.FromResult(Find(person)?.Preferences);
}
