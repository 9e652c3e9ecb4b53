using Misadex.Web.Components.Shell;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;

using System.Security.Claims;

namespace Misadex.Web.Components.Authorization;

/// <summary>
/// Answers whether an observer may reach a place, by what that place said 
/// about itself, and offers a group of places to a second glance.
/// </summary>
/// <remarks>
/// One answer for whether a page is shown at all and for what navigation 
/// includes.
/// </remarks>
public sealed class PageAdmission
{
    private readonly IAuthorizationPolicyProvider policies;
    private readonly IAuthorizationService authorization;

    public PageAdmission(
        IAuthorizationPolicyProvider policies,
        IAuthorizationService authorization)
    {
        this.policies = policies;
        this.authorization = authorization;
    }

    /// <summary>
    /// Whether <paramref name="user"/> may reach a place described by 
    /// <paramref name="access"/>.
    /// </summary>
    public async Task<bool> AdmitsAsync(ClaimsPrincipal user, PageAccess access)
    {
        ArgumentNullException.ThrowIfNull(user);

        // A null access and an open one both admit, so entries that declare nothing are always
        // shown.
        if (access is null || access.IsOpen)
        {
            return true;
        }

        // Combining resolves each named policy through the provider, which is where PagePolicies
        // turns names into requirements.
        AuthorizationPolicy? policy =
            await AuthorizationPolicy.CombineAsync(policies, access.AuthorizeData);

        // Null means the declarations yielded no policy to check, which admits.
        if (policy is null)
        {
            return true;
        }

        // No resource is passed: requirements here depend only on the user.
        AuthorizationResult result = await authorization.AuthorizeAsync(user, resource: null, policy);
        return result.Succeeded;
    }

    /// <summary>
    /// Offers only the entries the observer may be taken to.
    /// </summary>
    /// <remarks>
    /// A group none of whose places may be reached is not shown, and one of 
    /// which only some may is shown holding only those.
    /// </remarks>
    public Task<IReadOnlyList<NavigationEntry>> OfferedAsync(
        ClaimsPrincipal user, IReadOnlyList<NavigationEntry> entries)
    {
        ArgumentNullException.ThrowIfNull(user);
        ArgumentNullException.ThrowIfNull(entries);
        // The same check serves navigation as serves the page itself, so a tab is never offered
        // for a page that would refuse.
        return Offer(entries, access => AdmitsAsync(user, access));
    }

    /// <summary>
    /// What a component asks, where its authentication state and its 
    /// services are handed to it rather than owned.
    /// </summary>
    internal static async Task<bool> AdmitsForComponentAsync(
        IServiceProvider? services,
        Task<AuthenticationState>? authenticationState,
        PageAccess? access,
        string component)
    {
        // Unlike AdmitsAsync, only a null access short-circuits; an open one still needs
        // authentication state and the service to answer.
        if (access is null)
        {
            return true;
        }

        if (authenticationState is null)
        {
            throw new InvalidOperationException(
                $"{component} was given a place that declares who may reach it, " +
                "and there is no authentication state to ask. Call " +
                "AddCascadingAuthenticationState() where the application " +
                "registers its services.");
        }

        // Services is assumed non-null once a declared place and an authentication state are
        // present.
        PageAdmission admission =
            services!.GetService<PageAdmission>()
            ?? throw new InvalidOperationException(
                $"{component} was given a place that declares who may reach it, " +
                "and nothing answers the question. Call AddPageAuthorization() " +
                "where the application registers its services.");

        // The authentication state is awaited only after both configuration checks, so a
        // misconfiguration fails fast.
        AuthenticationState state = await authenticationState;
        return await admission.AdmitsAsync(state.User, access);
    }

    /// <inheritdoc cref="OfferedAsync"/>
    internal static Task<IReadOnlyList<NavigationEntry>> OfferedForComponentAsync(
        IReadOnlyList<NavigationEntry> entries,
        IServiceProvider? services,
        Task<AuthenticationState>? authenticationState,
        string component)
    {
        return Offer(entries, access => AdmitsForComponentAsync(services, authenticationState, access, component));
    }

    /// <summary>
    /// A group is offered when it was, a loose tab when it was, and a group 
    /// down to its places each of which may be reached.
    /// </summary>
    private static async Task<IReadOnlyList<NavigationEntry>> Offer(
        IReadOnlyList<NavigationEntry> entries,
        Func<PageAccess, Task<bool>> admits)
    {
        List<NavigationEntry> offered = [];

        foreach (NavigationEntry entry in entries)
        {
            // A group's own access is checked first; a refused group hides all its places
            // regardless of theirs.
            if (!await admits(entry.Access))
            {
                continue;
            }

            if (!entry.IsGroup)
            {
                offered.Add(entry);
                continue;
            }

            // Down to the places the observer may be taken to; a group
            // none of whose places may be is not offered.
            List<NavigationEntry> places = [];

            foreach (NavigationEntry place in entry.Entries)
            {
                if (await admits(place.Access))
                {
                    places.Add(place);
                }
            }

            if (places.Count == 0)
            {
                continue;
            }

            // The original entry is reused when nothing was removed, so an unchanged group keeps
            // its identity.
            offered.Add(places.Count == entry.Entries.Count
                ? entry
                : entry.WithOnly(places));
        }

        return offered;
    }
}
