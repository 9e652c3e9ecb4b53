using Misadex.Application.Security;

using Microsoft.AspNetCore.Authorization;

namespace Misadex.Web.Components.Authorization;

/// <summary>A requirement that a permission is held.</summary>
internal sealed class PermissionRequirement(Permission permission) : IAuthorizationRequirement
{
    /// <summary>
    /// Held as given; the handler compares it through the current user's permission check.
    /// </summary>
    internal Permission Permission { get; } = permission;
}

/// <summary>
/// A requirement that the signed-in observer may grant something somewhere.
/// </summary>
/// <remarks>
/// Asked with no subject and no resource
/// (<see cref="GrantedAccessRegistration.MayGrantSomewhere"/>).
/// </remarks>
internal sealed class GrantsAccessRequirement : IAuthorizationRequirement;

/// <summary>
/// A requirement that the observer is of a named user kind: only
/// <see cref="PagePolicies.ForUserKind(string)"/> ever names one.
/// </summary>
/// <param name="userKind">The name of the user kind.</param>
internal sealed class UserKindRequirement(string userKind) : IAuthorizationRequirement
{
    /// <summary>
    /// The name is matched as a permission of the same name by the handler.
    /// </summary>
    internal string UserKind { get; } = userKind;
}

/// <summary>
/// The default user kind, met when the observer is of the theme's one
/// configured kind.
/// </summary>
/// <remarks>
/// It is met without asking where the policy already states a user kind,
/// or where no default user kind is configured.
/// </remarks>
internal sealed class DefaultUserKindRequirement : IAuthorizationRequirement;
