using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;

namespace Misadex.Web.Components.Authorization;

/// <summary>
/// Answers the policy names of <see cref="PagePolicies"/>, and every other name as the default
/// provider does.
/// </summary>
/// <remarks>
/// The default policy, which a plain <see cref="AuthorizeAttribute"/> asks for, carries the
/// default user kind.
/// </remarks>
internal sealed class PagePolicyProvider(IOptions<AuthorizationOptions> options) : IAuthorizationPolicyProvider
{
    private readonly DefaultAuthorizationPolicyProvider fallback = new(options);

    public async Task<AuthorizationPolicy?> GetPolicyAsync(string policyName) =>
        PagePolicies.Named(policyName) ?? await fallback.GetPolicyAsync(policyName);

    public async Task<AuthorizationPolicy> GetDefaultPolicyAsync() =>
        PagePolicies.WithTheDefaultUserKind(await fallback.GetDefaultPolicyAsync());

    public Task<AuthorizationPolicy?> GetFallbackPolicyAsync() => fallback.GetFallbackPolicyAsync();
}
