using Misadex.Application.Security;

namespace Misadex.Application.People.ListPeople;

/// <summary>An area of the host, with its profiles.</summary>
/// <param name="Key">The area's key.</param>
/// <param name="All">Every profile declared in it.</param>
public sealed record ListedArea(string Key, IReadOnlyList<AccessProfile> All);
