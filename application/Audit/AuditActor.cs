using Misadex.Application.Security;

namespace Misadex.Application.Audit;

/// <summary>Who did what a record tells of.</summary>
/// <param name="ActingIdentity">The person who acted.</param>
/// <param name="EffectiveIdentity">The person they acted as; the same where they acted as themselves.</param>
/// <param name="ActingName">The acting person's name, as it was known then.</param>
/// <param name="EffectiveName">The name of the person acted as, as it was known then.</param>
/// <param name="SystemCaller">The part of the system that acted where no person did; null where a person did.</param>
public sealed record AuditActor(
    UserIdentity ActingIdentity,
    UserIdentity EffectiveIdentity,
    string? ActingName,
    string? EffectiveName,
    string? SystemCaller = null);
