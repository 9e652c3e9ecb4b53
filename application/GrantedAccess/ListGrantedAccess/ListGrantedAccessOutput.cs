using Misadex.Application.Security;

namespace Misadex.Application.GrantedAccess.ListGrantedAccess;

/// <summary>Who holds what, and what there is to hold.</summary>
/// <param name="Entries">Everybody who holds access, by name.</param>
/// <param name="Areas">The host's areas, in the order declared.</param>
/// <param name="DeclaredProfiles">Every profile declared, the administration profiles first.</param>
public sealed record ListGrantedAccessOutput(
    IReadOnlyList<GrantedAccessEntry> Entries,
    IReadOnlyList<GrantedAccessArea> Areas,
    IReadOnlyList<AccessProfile> DeclaredProfiles);
