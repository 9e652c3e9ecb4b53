using Microsoft.AspNetCore.Authorization;

namespace Misadex.Web.Components.Authorization;

/// <summary>
/// Limits a page to the observers of one user kind.
/// </summary>
/// <param name="userKind">The name of the user kind.</param>
[AttributeUsage(
    AttributeTargets.Class | AttributeTargets.Method,
    AllowMultiple = false,
    Inherited = true)]
public class ForUserKindAttribute : AuthorizeAttribute
{
    /// <summary>
    /// Limits a page to the observers of <paramref name="userKind"/>.
    /// </summary>
    public ForUserKindAttribute(string userKind)
        : base(PagePolicies.ForUserKind(userKind))
    {
        // Kept so PageAccess can read the user kind from the attribute without parsing the policy
        // name back.
        UserKind = userKind;
    }

    /// <summary>The name of the user kind.</summary>
    public string UserKind { get; }
}
