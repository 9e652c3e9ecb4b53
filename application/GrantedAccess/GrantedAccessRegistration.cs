using Misadex.Application.Security;

namespace Misadex.Application.GrantedAccess;

/// <summary>One area of a host, as the host declares it: the profiles granted in it, and the permission of those who may
/// grant them. Those who administer access (<see cref="AccessProfile.SuperAdmin"/>) may grant them too.</summary>
/// <param name="Area">The area's key, by which the host names it.</param>
/// <param name="Profiles">The profiles granted in the area.</param>
/// <param name="GrantedWith">The permission that allows granting and revoking the area's profiles.</param>
public sealed record GrantedAccessRegistration(string Area, IReadOnlyList<AccessProfile> Profiles, Permission GrantedWith)
{
    /// <summary>Whether <paramref name="user"/> may grant any of the area's profiles.</summary>
    public bool MayGrantSomewhere(ICurrentUser user)
    {
        ArgumentNullException.ThrowIfNull(user);
        return user.HasPermission(GrantedWith) || user.HasPermission(AccessProfile.AdministerAccess);
    }

    /// <summary>Every profile declared: the administration profiles, then those of each area.</summary>
    internal static IReadOnlyList<AccessProfile> Declared(IEnumerable<GrantedAccessRegistration> areas) =>
        [.. AccessProfile.All, .. areas.SelectMany(area => area.Profiles)];
}
