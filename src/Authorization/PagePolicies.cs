using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Infrastructure;

namespace Misadex.Web.Components.Authorization;

/// <summary>
/// The authorization policies a page is checked under, named by the 
/// well-known declarations the way a controller path is.
/// </summary>
/// <remarks>
/// <para>
/// A named permission policy and the grant-access policy ask for sign-in, 
/// the default user kind and their own requirement.
/// </para>
/// <para>
/// A named user kind policy asks for sign-in and that user kind, and not 
/// for the default user kind.
/// </para>
/// <para>
/// A policy name that is none of these is answered with <c>null</c>.
/// </para>
/// </remarks>
internal static class PagePolicies
{
    private const string PermissionPrefix = "Misadex.Permission:";

    private const string UserKindPrefix = "Misadex.UserKind:";

    /// <summary>The policy <see cref="GrantsAccessRequirement"/> is met by.</summary>
    internal const string GrantsAccess = "Misadex.GrantsAccess";

    /// <summary>Names the policy for one declared permission.</summary>
    internal static string ForPermission(string permission)
    {
        // A blank name would give just the prefix, which Named does not treat as a permission
        // policy.
        ArgumentException.ThrowIfNullOrWhiteSpace(permission);
        return PermissionPrefix + permission;
    }

    /// <summary>Names the policy for the observers of one user kind.</summary>
    internal static string ForUserKind(string userKind)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(userKind);
        return UserKindPrefix + userKind;
    }

    /// <summary>The policy a policy name describes, or <c>null</c> if it is 
    /// not one of the theme's: "Misadex.Permission:&lt;verb-noun&gt;", 
    /// "Misadex.GrantsAccess" or "Misadex.UserKind:&lt;name&gt;".</summary>
    /// <remarks>
    /// A permission and the grant-access policy carry the default user kind 
    /// too; a user kind policy names its own.
    /// </remarks>
    internal static AuthorizationPolicy? Named(string policyName)
    {
        string? permission = NameAfter(PermissionPrefix, policyName);
        if (permission is not null)
        {
            // Sign-in is required first, then the default user kind, then the permission; all must
            // succeed.
            return SignedIn()
                .AddRequirements([new DefaultUserKindRequirement(), new PermissionRequirement(new(permission))])
                .Build();
        }

        if (policyName == GrantsAccess)
        {
            return SignedIn()
                .AddRequirements([new DefaultUserKindRequirement(), new GrantsAccessRequirement()])
                .Build();
        }

        // A user kind policy carries no DefaultUserKindRequirement, since its own kind replaces
        // the default.
        return NameAfter(UserKindPrefix, policyName) is { } _
            ? SignedIn().AddRequirements([new UserKindRequirement(policyName[UserKindPrefix.Length..])]).Build()
            : null;
    }

    /// <summary>
    /// The policy with the default user kind complemented on it (a user kind
    /// already present still says more).
    /// </summary>
    internal static AuthorizationPolicy WithTheDefaultUserKind(AuthorizationPolicy policy) =>
        new AuthorizationPolicyBuilder(policy)
            .AddRequirements([new DefaultUserKindRequirement()])
            .Build();

    private static AuthorizationPolicyBuilder SignedIn() =>
        new AuthorizationPolicyBuilder([])
            .AddRequirements([new DenyAnonymousAuthorizationRequirement()]);

    /// <summary>
    /// A name equal to the bare prefix is not a match, so "Misadex.Permission:" alone returns null.
    /// </summary>
    private static string? NameAfter(string prefix, string policyName) =>
        policyName.StartsWith(prefix, StringComparison.Ordinal) && policyName.Length > prefix.Length
            ? policyName[prefix.Length..]
            : null;
}
