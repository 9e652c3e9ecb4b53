using System.Collections.ObjectModel;

namespace Misadex.Web.Components.Authorization;

/// <summary>
/// What a place requires, copied from the list it was read into so that the list can change
/// without changing what the place requires.
/// </summary>
public sealed class TheseAreRequired<T>(List<T> required) : ReadOnlyCollection<T>([.. required]);
