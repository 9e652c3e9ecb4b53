using Misadex.Application.Security;

namespace Misadex.Application.GrantedAccess;

/// <summary>The host's settings for granted access, from its configuration section "GrantedAccess".</summary>
public sealed class GrantedAccessOptions
{
    /// <summary>The identities of the people who hold <see cref="AccessProfile.SuperAdmin"/> by this setting, with no grant
    /// needed, and who alone may grant it whatever <see cref="GrantedAccessSettings.SupersMayGrantSuper"/> says, and change
    /// that setting: so the first person gets the right to grant.</summary>
    public string[] Bootstrap { get; set; } = [];

    /// <summary>Whether <paramref name="person"/> is one of the <see cref="Bootstrap"/> people.</summary>
    internal bool Bootstraps(UserIdentity? person) => person is not null && Bootstrap.Contains(person.Value, StringComparer.Ordinal);

    /// <summary>The names of the profiles <paramref name="person"/> holds in <paramref name="records"/>, with
    /// <see cref="AccessProfile.SuperAdmin"/> where this setting bootstraps them, granted or not.</summary>
    internal IReadOnlySet<string> Held(UserIdentity person, GrantedAccessRecords records) => Bootstraps(person)
        ? new HashSet<string>(records.Held(person), StringComparer.Ordinal) { AccessProfile.SuperAdmin.Name }
        : records.Held(person);
}
