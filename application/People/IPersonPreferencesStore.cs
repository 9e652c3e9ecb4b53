using Misadex.Application.Security;

namespace Misadex.Application.People;

/// <summary>Where the preferences people chose are kept, to be brought to every browser they sign in with.</summary>
public interface IPersonPreferencesStore
{
    /// <summary>The preferences <paramref name="person"/> chose; null where they chose none.</summary>
    Task<PersonPreferences?> ReadAsync(UserIdentity person, CancellationToken cancellationToken = default);
}
