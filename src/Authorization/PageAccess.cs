using System.Collections.Concurrent;

using Misadex.Application.Security;

using Microsoft.AspNetCore.Authorization;

namespace Misadex.Web.Components.Authorization;

/// <summary>
/// What it takes to reach one place in the application: the permissions an 
/// observer has to hold and the user kind the observer has to be of, and 
/// nothing else.
/// </summary>
/// <remarks>
/// <see cref="PageAdmission"/> answers whether an observer meets it.
/// </remarks>
public sealed class PageAccess
{
    /// <summary>
    /// Attributes of a type do not change at run time, so each page type is read once and shared
    /// across threads.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, PageAccess> Pages = new();

    private PageAccess(
        IReadOnlyList<IAuthorizeData> authorizeData,
        string? userKind)
    {
        AuthorizeData = authorizeData;
        UserKind = userKind;

        // Only permission attributes count here; other authorization data still reaches the policy
        // through AuthorizeData.
        List<Permission> permissions =
        [
            ..authorizeData.OfType<RequiresPermissionAttribute>().Select(a => a.Permission),
        ];
        // Copied into its own list so later changes to the source cannot alter what a cached
        // PageAccess requires.
        RequiredPermissions = new TheseAreRequired<Permission>(permissions);
    }

    /// <summary>
    /// Every permission the observer has to hold. Empty when a page says 
    /// none.
    /// </summary>
    public IReadOnlyList<Permission> RequiredPermissions { get; }

    /// <summary>
    /// The name of the user kind the observer has to be of, if the page is 
    /// for one.
    /// </summary>
    public string? UserKind { get; }

    /// <summary>Whether the page declares nothing about who may reach it.</summary>
    public bool IsOpen => AuthorizeData.Count == 0;

    internal IReadOnlyList<IAuthorizeData> AuthorizeData { get; }

    /// <summary>Reads what a page of the kind <typeparamref name="TPage"/> says.</summary>
    public static PageAccess Of<TPage>() => Of(typeof(TPage));

    /// <summary>Reads what a page of the kind <paramref name="page"/> says.</summary>
    public static PageAccess Of(Type page)
    {
        ArgumentNullException.ThrowIfNull(page);
        // Read may run more than once for one type under contention; only one result is kept,
        // which is harmless because reading has no side effects.
        return Pages.GetOrAdd(page, Read);
    }

    /// <summary>
    /// What it takes to reach a place, written down where the place is 
    /// made, without a type to carry an attribute.
    /// </summary>
    /// <remarks>
    /// The attribute's types are recorded here rather than a second model 
    /// on top of them, so reading this and reading a declared page mean the 
    /// same thing and answer the same way at <see cref="PageAdmission"/>.
    /// </remarks>
    public static PageAccess Requiring(params Permission[] permissions) =>
        Requiring(permissions, null);

    /// <summary>
    /// What it takes to reach a place, including that it is for one kind of 
    /// user.
    /// </summary>
    public static PageAccess Requiring(
        IEnumerable<Permission> permissions,
        string? userKind)
    {
        ArgumentNullException.ThrowIfNull(permissions);

        // A plain Authorize is always present so even a place requiring no permissions is not
        // open: it still requires sign-in.
        List<IAuthorizeData> authorizeData =
        [
            new AuthorizeAttribute(),
            ..permissions.Select(permission =>
            {
                // Each element is checked as it is enumerated, so a null permission throws from
                // the list construction.
                ArgumentNullException.ThrowIfNull(permission);
                return new RequiresPermissionAttribute(permission.Name);
            }),
        ];

        if (userKind is not null)
        {
            authorizeData.Add(new ForUserKindAttribute(userKind));
        }

        return new PageAccess(authorizeData, userKind);
    }

    private static PageAccess Read(Type page)
    {
        // Inherited attributes are included, so a base page's declarations apply to pages derived
        // from it.
        object[] attributes = page.GetCustomAttributes(true);

        // Any [AllowAnonymous] on the class or its bases makes the page open.
        if (attributes.OfType<IAllowAnonymous>().Any())
        {
            // An empty list makes IsOpen true, overriding every other declaration on the type.
            return new PageAccess([], null);
        }

        List<IAuthorizeData> authorizeData = [];
        authorizeData.AddRange(attributes.OfType<IAuthorizeData>());

        return new PageAccess(new TheseAreRequired<IAuthorizeData>(authorizeData), OneUserKindOf(page, attributes));
    }

    /// <summary>
    /// The one user kind a page declares, or <c>null</c> if it declares 
    /// none; a page that declares more than one is refused.
    /// </summary>
    private static string? OneUserKindOf(Type page, object[] attributes)
    {
        // Duplicates of the same kind, such as one on a base and one on the derived page, count
        // once.
        List<string> userKinds =
        [
            ..attributes
                .OfType<ForUserKindAttribute>()
                .Select(declaration => declaration.UserKind)
                .Distinct(StringComparer.Ordinal),
        ];

        return userKinds.Count switch
        {
            0 => null,
            1 => userKinds[0],
            _ => throw new InvalidOperationException(
                $"The page {page.FullName} declares more than one user kind " +
                $"({string.Join(", ", userKinds)}). A page is for one kind of " +
                "user: name one that everybody it is open to holds."),
        };
    }
}
