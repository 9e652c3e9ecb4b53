namespace Misadex.Application.Security;

/// <summary>
/// A set of permissions granted to a person under one name. A host declares its own through
/// <see cref="GrantedAccess.GrantedAccessRegistration"/>; the administration profiles of every host are in <see cref="All"/>.
/// </summary>
/// <param name="Name">The name the profile is granted and kept under.</param>
/// <param name="Permissions">What holding the profile allows.</param>
public sealed record AccessProfile(string Name, params IReadOnlyList<Permission> Permissions)
{
    /// <summary>To grant and revoke any profile, to deactivate people, and to read everybody's access.</summary>
    internal static readonly Permission AdministerAccess = new("administer-access");

    /// <summary>To read the audit trail and the details of its records.</summary>
    internal static readonly Permission ReadAudit = new("read-audit");

    /// <summary>The profile of those who administer everybody's access; granting it is itself held back (see
    /// <see cref="GrantedAccess.GrantedAccessSettings.SupersMayGrantSuper"/>).</summary>
    public static AccessProfile SuperAdmin { get; } = new("SuperAdmin", AdministerAccess, ReadAudit);

    /// <summary>The administration profiles, which belong to no area.</summary>
    public static IReadOnlyList<AccessProfile> All { get; } = [SuperAdmin];

    /// <summary>A profile is the same profile as another of its name.</summary>
    public bool Equals(AccessProfile? other) => other is not null && other.Name == Name;

    public override int GetHashCode() => Name.GetHashCode(StringComparison.Ordinal);
}
