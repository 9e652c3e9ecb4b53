/*
 * Succeeds an authorization policy's requirements for a signed-in observer by checking the current
 * user's permissions. A user kind is checked as a permission of the same name. The default user
 * kind is met when the policy already names a kind, when none is configured, or when the user is
 * of it.
 */
using Misadex.Application.GrantedAccess;
using Misadex.Application.Security;

using System.Security.Claims;

using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;

namespace Misadex.Web.Components.Authorization;

/// <summary>
/// Answers the components' requirements against the permissions of the 
/// signed-in observer.
/// </summary>
internal sealed class PageAuthorizationHandler : IAuthorizationHandler
{
    private readonly ICurrentUser currentUser;
    private readonly IOptions<PageAuthorizationOptions> options;
    private readonly IEnumerable<GrantedAccessRegistration> grantedAccess;

    public PageAuthorizationHandler(
        ICurrentUser currentUser,
        IOptions<PageAuthorizationOptions> options,
        IEnumerable<GrantedAccessRegistration> grantedAccess)
    {
        this.currentUser = currentUser;
        this.options = options;
        this.grantedAccess = grantedAccess;
    }

    public Task HandleAsync(AuthorizationHandlerContext context)
    {
        // Anonymous users get nothing succeeded here, so their requirements stay pending.
        if (context.User.Identity?.IsAuthenticated != true)
        {
            return Task.CompletedTask;
        }

        // Taken from all requirements, not only pending ones, so a user kind requirement that is
        // already met still stops the default from applying.
        bool pageStatesItsKind = context.Requirements.OfType<UserKindRequirement>().Any();
        // The pending set is copied first because Succeed removes from it during the loop.
        foreach (IAuthorizationRequirement requirement in context.PendingRequirements.ToList())
        {
            bool held = requirement switch
            {
                PermissionRequirement permission => currentUser.HasPermission(permission.Permission),
                UserKindRequirement userKind => IsOf(userKind.UserKind),
                GrantsAccessRequirement => grantedAccess.Any(registration =>
                    registration.MayGrantSomewhere(currentUser)),
                DefaultUserKindRequirement => pageStatesItsKind ||
                    options.Value.DefaultUserKind is not { } kind || IsOf(kind),
                _ => false,
            };

            // Requirements that are not held are left pending.
            if (held)
            {
                context.Succeed(requirement);
            }
        }

        return Task.CompletedTask;
    }

    private bool IsOf(string userKind) =>
        currentUser.HasPermission(new Permission(userKind));
}
