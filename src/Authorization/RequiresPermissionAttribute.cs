using Misadex.Application.Security;

using Microsoft.AspNetCore.Authorization;

namespace Misadex.Web.Components.Authorization;

/// <summary>
/// Limits a page to the observers who hold one permission.
/// </summary>
/// <param name="permission">The name of the permission.</param>
[AttributeUsage(
    AttributeTargets.Class | AttributeTargets.Method,
    AllowMultiple = true,
    Inherited = true)]
public class RequiresPermissionAttribute(string permission)
    : AuthorizeAttribute(PagePolicies.ForPermission(permission))
{
    /// <summary>The permission the observer has to hold.</summary>
    public Permission Permission { get; } = new(permission);
}
