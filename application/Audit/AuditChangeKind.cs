namespace Misadex.Application.Audit;

/// <summary>What a change did to its subject.</summary>
public enum AuditChangeKind
{
    /// <summary>The subject came to be.</summary>
    Created,

    /// <summary>The subject was changed.</summary>
    Changed,

    /// <summary>The subject was deleted, into the trash can or for good.</summary>
    Deleted,

    /// <summary>The subject was brought back from the trash can.</summary>
    Restored,

    /// <summary>The subject was taken out of the trash can for good.</summary>
    Purged,
}
