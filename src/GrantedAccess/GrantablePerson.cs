/*
 * Immutable record pairing a UserIdentity with a name and optional detail; records compare by
 * value.
 */
using Misadex.Application.Security;

namespace Misadex.Web.Components.GrantedAccess;




/// <summary>
/// Detail is null when the caller omits it.
/// </summary>
public sealed record GrantablePerson( UserIdentity Identity, string Name, string? Detail = null );
