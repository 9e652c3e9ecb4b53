/*
 * Checks page authorisation: the policy provider that answers the library's policy names, and
 * PageAdmission, which decides whether a user may open a page from its attributes. Each check
 * builds its own services with a chosen default user kind and a Holding user who holds the named
 * permissions.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Misadex.Application.GrantedAccess;
using Misadex.Application.Security;
using Misadex.Web.Components;
using Misadex.Web.Components.Authorization;

namespace Misadex.Tests.Authorization;

public sealed class PageAuthorizationTests
{
    /// <summary>
    /// Giving an authentication type makes this identity authenticated; Anonymous has none and is
    /// not.
    /// </summary>
    private static readonly ClaimsPrincipal SignedIn = new(new ClaimsIdentity([new Claim(ClaimTypes.Name, "Ann")], "test"));

    private static readonly ClaimsPrincipal Anonymous = new(new ClaimsIdentity());

    [Fact]
    public async Task Only_the_library_s_names_are_answered_with_its_policies()
    {
        // Only names under the library's prefixes get a policy; an empty permission name or a bare
        // name gets null.
        IAuthorizationPolicyProvider policies = Services(null).GetRequiredService<IAuthorizationPolicyProvider>();

        Assert.NotNull(await policies.GetPolicyAsync("Misadex.Permission:read-people"));
        Assert.NotNull(await policies.GetPolicyAsync("Misadex.GrantsAccess"));
        Assert.NotNull(await policies.GetPolicyAsync("Misadex.UserKind:staff"));
        Assert.Null(await policies.GetPolicyAsync("Misadex.Permission:"));
        Assert.Null(await policies.GetPolicyAsync("read-people"));
    }

    [Fact]
    public async Task A_page_is_admitted_by_the_permission_it_requires_and_refused_without_it()
    {
        Assert.True(await Admits<PeoplePage>(null, "read-people"));
        Assert.False(await Admits<PeoplePage>(null, "read-audit"));
        // Holding the permission is not enough for an unauthenticated user.
        Assert.False(await Admits(PageAccess.Of<PeoplePage>(), Anonymous, null, "read-people"));
        // AllowAnonymous admits even though the page also asks for a permission.
        Assert.True(await Admits(PageAccess.Of<OpenPage>(), Anonymous, null));
    }

    [Fact]
    public async Task A_page_is_admitted_by_its_user_kind_which_stands_in_for_the_default_one()
    {
        // The user kind is held as a permission of that name; the page's own kind replaces the
        // default one.
        Assert.True(await Admits<StaffPage>("member", "staff"));
        Assert.False(await Admits<StaffPage>(null, "member"));
        // Without its own kind a page needs the default kind too, so the permission alone is
        // refused.
        Assert.False(await Admits<PeoplePage>("member", "read-people"));
        Assert.True(await Admits<PeoplePage>("member", "read-people", "member"));
        // A plain Authorize page still needs the default kind.
        Assert.False(await Admits<SignedInPage>("member"));
    }

    [Fact]
    public async Task A_person_who_may_grant_somewhere_passes_the_grant_access_policy()
    {
        // Holding the grant permission of any registered granted access passes the policy.
        Assert.True(await Admits<GrantingPage>(null, "grant-people"));
        Assert.False(await Admits<GrantingPage>(null, "read-people"));
    }

    private static Task<bool> Admits<TPage>(string? defaultUserKind, params string[] held) =>
        Admits(PageAccess.Of<TPage>(), SignedIn, defaultUserKind, held);

    private static Task<bool> Admits(PageAccess access, ClaimsPrincipal user, string? defaultUserKind, params string[] held) =>
        Services(defaultUserKind, held).GetRequiredService<PageAdmission>().AdmitsAsync(user, access);

    /// <summary>
    /// Each call builds fresh services, so no state passes between checks.
    /// </summary>
    private static IServiceProvider Services(string? defaultUserKind, params string[] held)
    {
        ServiceCollection services = new();
        services.AddLogging();
        services.AddPageAuthorization(options => options.DefaultUserKind = defaultUserKind);
        services.AddScoped<ICurrentUser>(_ => new Holding(held));
        services.AddSingleton(new GrantedAccessRegistration("people", [], new Permission("grant-people")));
        // Resolved from a scope, since the current user is registered as scoped.
        return services.BuildServiceProvider().CreateScope().ServiceProvider;
    }

    [RequiresPermission("read-people")]
    private sealed class PeoplePage;

    [ForUserKind("staff")]
    private sealed class StaffPage;

    [Authorize]
    private sealed class SignedInPage;

    [AllowAnonymous, RequiresPermission("read-people")]
    private sealed class OpenPage;

    [Authorize(Policy = "Misadex.GrantsAccess")]
    private sealed class GrantingPage;
}
