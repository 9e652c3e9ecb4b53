using Misadex.Application.Security;

namespace Misadex.Application.GrantedAccess.ListGrantedAccess;

/// <summary>An area of the host, with its profiles.</summary>
/// <param name="App">The area's key.</param>
/// <param name="All">Every profile declared in it.</param>
/// <param name="Grantable">Those of them the current user may grant.</param>
public sealed record GrantedAccessArea(AreaKey App, IReadOnlyList<AccessProfile> All, IReadOnlyList<AccessProfile> Grantable);
