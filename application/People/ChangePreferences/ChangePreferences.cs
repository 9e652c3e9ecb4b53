/*
 * Changes the language and colour mode kept for a person, merging the input into what is kept
 * unless the input is whole. The refusals, in order, are: another person's preferences for one who
 * does not administer access, an unknown person, then a colour mode not listed. Each refusal is
 * written to the audit with the values before and after. A change is kept and audited only where
 * the result differs from what was kept.
 */
using Misadex.Application.Audit;
using Misadex.Application.GrantedAccess;
using Misadex.Application.Results;

namespace Misadex.Application.People.ChangePreferences;

/// <summary>Changes a person's preferences: for themselves, and for those who administer access.</summary>
public sealed class ChangePreferences(GrantingRules rules, PeopleRecords people, AuditWriter audit)
{
    /// <summary>The colour modes a person may choose, as they are kept.</summary>
    public static IReadOnlyList<string> ColourModes { get; } = ["light", "dark", "system"];

    public Task<Result<PersonPreferences>> ExecuteAsync(ChangePreferencesInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        PersonRecord? record = people.Find(input.Person);
        PersonPreferences before = record?.Preferences ?? new PersonPreferences(null, null);
        // Example: with ("en", "dark") kept and (null, "light") given, a partial input gives
        // ("en", "light"); a whole one gives (null, "light").
        PersonPreferences after = input.Whole
            ? new PersonPreferences(input.Language, input.ColourMode)
            : new PersonPreferences(input.Language ?? before.Language, input.ColourMode ?? before.ColourMode);
        AuditSubject subject = AuditSubject.Of(input.Person);
        AuditDetail[] details =
        [
            AuditDetail.Of(nameof(after.Language), before.Language, after.Language),
            AuditDetail.Of(nameof(after.ColourMode), before.ColourMode, after.ColourMode),
        ];
        if (input.Person != rules.Me && !rules.Administers)
        {
            return Refused(GrantingRules.Refusal("People.MayNotChangePreferences", "You may not change this person's preferences."));
        }
        if (record is null)
        {
            return Refused(ReadPerson.ReadPerson.Unknown);
        }
        // A null colour mode passes this check, so clearing the mode is allowed.
        if (after.ColourMode is { } mode && !ColourModes.Contains(mode))
        {
            return Refused(ResultError.Validation("People.NoSuchColourMode", "There is no such colour mode.", "ColourMode"));
        }

        // Records compare by value, so sending the same preferences again keeps nothing and writes
        // no audit.
        if (after != before)
        {
            // Kept in the record as it stands now, which a sign-in or a deactivation in another circuit may have moved since
            // it was read.
            people.Change(input.Person, known => known is null ? null : known with { Preferences = after });
            audit.Performed(nameof(ChangePreferences), subject, AuditChangeKind.Changed, details);
        }

        return Task.FromResult(Result.Success(after));

        // A local function over subject and details, so that every refusal is audited with the
        // same detail.
        Task<Result<PersonPreferences>> Refused(ResultError error) =>
            Task.FromResult(Result.Failure<PersonPreferences>(audit.Refused(nameof(ChangePreferences), subject, error, details)));
    }
}
