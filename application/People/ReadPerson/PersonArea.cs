using Misadex.Application.Security;

namespace Misadex.Application.People.ReadPerson;

/// <summary>What a person holds in one area, or in administration.</summary>
/// <param name="Key">The area's key; empty for administration.</param>
/// <param name="Held">The names of the profiles they hold in it; in administration, those declared no more too.</param>
/// <param name="All">Every profile declared in it.</param>
public sealed record PersonArea(string Key, IReadOnlyList<string> Held, IReadOnlyList<AccessProfile> All);
