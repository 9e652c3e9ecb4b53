using Misadex.Application.Security;

namespace Misadex.Application.GrantedAccess;

/// <summary>The profiles granted to people, and the settings of granting; kept in memory for the life of the process.</summary>
public sealed class GrantedAccessRecords
{
    private readonly Lock gate = new();
    private readonly Lock changing = new();
    private readonly Dictionary<UserIdentity, GrantRecord> grants = [];
    private GrantedAccessSettings settings = new(false);

    /// <summary>The settings of granting; nobody but the bootstrap people may grant <see cref="AccessProfile.SuperAdmin"/>
    /// until they are changed.</summary>
    internal GrantedAccessSettings Settings
    {
        get { lock (gate) return settings; }
        set { lock (gate) settings = value; }
    }

    /// <summary>What <paramref name="person"/> holds; null where nothing.</summary>
    internal GrantRecord? Find(UserIdentity person)
    {
        lock (gate)
        {
            return grants.GetValueOrDefault(person);
        }
    }

    /// <summary>The names of the profiles <paramref name="person"/> holds; empty where none.</summary>
    internal IReadOnlySet<string> Held(UserIdentity person) => Find(person)?.Profiles ?? new HashSet<string>();

    /// <summary>Everybody who holds anything.</summary>
    internal IReadOnlyList<KeyValuePair<UserIdentity, GrantRecord>> All()
    {
        lock (gate)
        {
            return [.. grants];
        }
    }

    /// <summary>
    /// Runs <paramref name="change"/>, which reads what a person holds and keeps what they are to hold, with no other such
    /// change between its reading and its keeping: so two circuits changing one person's access at once both count.
    /// </summary>
    internal T InTurn<T>(Func<T> change)
    {
        lock (changing)
        {
            return change();
        }
    }

    /// <summary>Keeps <paramref name="grant"/> for <paramref name="person"/>; null takes all they held away.</summary>
    internal void Put(UserIdentity person, GrantRecord? grant)
    {
        lock (gate)
        {
            if (grant is null)
            {
                grants.Remove(person);
            }
            else
            {
                grants[person] = grant;
            }
        }
    }
}
