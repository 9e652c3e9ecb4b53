namespace Misadex.Application.Audit;

/// <summary>What an <see cref="AuditValue"/> holds, and so how it reads.</summary>
public enum AuditValueKind
{
    /// <summary>A <see cref="string"/>, or anything else as its text.</summary>
    Text,

    /// <summary>A <see cref="decimal"/>.</summary>
    Decimal,

    /// <summary>A <see cref="bool"/>.</summary>
    Flag,

    /// <summary>A <see cref="DateOnly"/>.</summary>
    Calendar,

    /// <summary>A <see cref="TimeOnly"/>.</summary>
    TimeOfDay,

    /// <summary>A <see cref="DateTimeOffset"/>.</summary>
    Instant,

    /// <summary>A <see cref="TimeSpan"/>.</summary>
    Span,

    /// <summary>An <see cref="IReadOnlyList{T}"/> of <see cref="AuditValue"/>.</summary>
    Set,
}
