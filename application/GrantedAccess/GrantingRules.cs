using Microsoft.Extensions.Options;
using Misadex.Application.Results;
using Misadex.Application.Security;

namespace Misadex.Application.GrantedAccess;

/// <summary>What the current user may grant, and where.</summary>
public sealed class GrantingRules(
    ICurrentUser user,
    IEnumerable<GrantedAccessRegistration> areas,
    GrantedAccessRecords records,
    IOptions<GrantedAccessOptions> options)
{
    /// <summary>The areas the host declares, in the order declared.</summary>
    internal IReadOnlyList<GrantedAccessRegistration> Areas { get; } = [.. areas];

    /// <summary>Every profile declared.</summary>
    internal IReadOnlyList<AccessProfile> Declared { get; } = GrantedAccessRegistration.Declared(areas);

    /// <summary>The current user; null where nobody is signed in.</summary>
    internal UserIdentity? Me => user.EffectiveIdentity;

    /// <summary>Whether the current user administers everybody's access.</summary>
    internal bool Administers => user.HasPermission(AccessProfile.AdministerAccess);

    /// <summary>Whether the current user is one of the bootstrap people.</summary>
    internal bool Bootstraps => Administers && options.Value.Bootstraps(Me);

    /// <summary>Whether the current user may grant anything anywhere.</summary>
    internal bool GrantsSomewhere => Administers || Areas.Any(MayGrantIn);

    /// <summary>Whether the current user may grant the profiles of <paramref name="area"/>.</summary>
    internal bool MayGrantIn(GrantedAccessRegistration area) => area.MayGrantSomewhere(user);

    /// <summary>Whether the current user may grant the profile named <paramref name="profile"/>: one of an area's where they
    /// may grant in that area; <see cref="AccessProfile.SuperAdmin"/> as its setting says; no undeclared one.</summary>
    internal bool MayGrant(string profile)
    {
        if (profile == AccessProfile.SuperAdmin.Name)
        {
            return Bootstraps || (Administers && records.Settings.SupersMayGrantSuper);
        }
        if (AccessProfile.All.Any(administration => administration.Name == profile))
        {
            return Administers;
        }
        return AreaOf(profile) is { } inArea && MayGrantIn(inArea);
    }

    /// <summary>Whether the current user may take the profile named <paramref name="profile"/> away: one they may grant, or
    /// an undeclared one where they administer access.</summary>
    internal bool MayRevoke(string profile) => MayGrant(profile) || (Administers && !IsDeclared(profile));

    /// <summary>The area that declares the profile named <paramref name="profile"/>; null where none does.</summary>
    internal GrantedAccessRegistration? AreaOf(string profile) =>
        Areas.FirstOrDefault(area => area.Profiles.Any(declared => declared.Name == profile));

    /// <summary>The names of the profiles <paramref name="person"/> holds, the bootstrap setting's included.</summary>
    internal IReadOnlySet<string> Held(UserIdentity person) => options.Value.Held(person, records);

    /// <summary>Whether the setting gives <paramref name="person"/> <see cref="AccessProfile.SuperAdmin"/>, which no revoke
    /// takes away.</summary>
    internal bool Bootstrapped(UserIdentity person) => options.Value.Bootstraps(person);

    /// <summary>The declared profiles among those named in <paramref name="held"/>, in the order declared.</summary>
    internal IReadOnlyList<AccessProfile> DeclaredAmong(IReadOnlySet<string> held) =>
        [.. Declared.Where(profile => held.Contains(profile.Name))];

    /// <summary>The names in <paramref name="held"/> that no profile declared bears (any more), in order.</summary>
    internal IReadOnlyList<string> Undeclared(IEnumerable<string> held) =>
        [.. held.Where(name => !IsDeclared(name)).Order(StringComparer.Ordinal)];

    private bool IsDeclared(string profile) => Declared.Any(declared => declared.Name == profile);

    /// <summary>The refusal of something the current user may not do.</summary>
    internal static ResultError Refusal(string code, string message, IReadOnlyDictionary<string, object>? arguments = null) =>
        new(code, message, ResultErrorKind.Refused, null, arguments);

    /// <summary>The refusal of a reader who may grant nothing.</summary>
    internal static ResultError GrantsNothing { get; } =
        Refusal("GrantedAccess.GrantsNothing", "You may not grant access to anybody.");
}
