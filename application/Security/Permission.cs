namespace Misadex.Application.Security;

/// <summary>Something a person may be allowed to do, by its name; a user kind is held as a permission of its own name.</summary>
/// <param name="Name">The permission's name, such as "read-people".</param>
public sealed record Permission(string Name);
