namespace Misadex.Application.Audit;

/// <summary>How what a record tells of ended.</summary>
public enum AuditOutcome
{
    /// <summary>It was done.</summary>
    Performed,

    /// <summary>It was refused, and nothing changed.</summary>
    Refused,
}
