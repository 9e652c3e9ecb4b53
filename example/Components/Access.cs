using Misadex.Application.GrantedAccess;
using Misadex.Application.Security;

namespace Misadex.Example.Components;

/// <summary>The example's own area of granted access, its notes, with the profiles granted in it; and the words the
/// example reads areas and profiles by.</summary>
public static class Access
{
    private static readonly Permission ReadNotes = new("read-notes");
    internal static readonly Permission ChangeNotes = new("change-notes");
    private static readonly Permission GrantNotes = new("grant-notes");

    /// <summary>The notes: read by readers, changed by writers, and granted by their keepers.</summary>
    public static GrantedAccessRegistration Notes { get; } = new("notes",
        [
            new AccessProfile("notes-reader", ReadNotes),
            new AccessProfile("notes-writer", ReadNotes, ChangeNotes),
            new AccessProfile("notes-keeper", ReadNotes, ChangeNotes, GrantNotes),
        ],
        GrantNotes);

    /// <summary>An area's name.</summary>
    public static string AreaName(string key) => key == "notes" ? "Notes" : key;

    /// <summary>A profile's name.</summary>
    public static string ProfileName(string name) => name switch
    {
        "SuperAdmin" => "Super administrator",
        "notes-reader" => "Reader",
        "notes-writer" => "Writer",
        "notes-keeper" => "Keeper",
        _ => name,
    };

    /// <summary>What a profile allows.</summary>
    public static string ProfileDescription(string name) => name switch
    {
        "SuperAdmin" => "Grants and revokes every profile, deactivates people and reads the audit trail.",
        "notes-reader" => "Reads the notes.",
        "notes-writer" => "Reads, writes and deletes the notes.",
        "notes-keeper" => "Writes the notes, and grants the notes' profiles.",
        _ => string.Empty,
    };
}
