namespace Misadex.Application.Audit;

/// <summary>One thing done, or refused, in the application; what it changed is read with
/// <see cref="AuditDetails.ReadAuditDetails"/>.</summary>
/// <param name="Id">The record's own id.</param>
/// <param name="Operation">What was asked, by the use case's name, such as "ChangeAccess".</param>
/// <param name="Outcome">Whether it was done.</param>
/// <param name="Actor">Who asked.</param>
/// <param name="Subject">What it concerned.</param>
/// <param name="OccurredAt">When.</param>
/// <param name="Reason">Why it was refused; null where it was done.</param>
/// <param name="Change">What it did to the subject; null where it was refused.</param>
public sealed record AuditRecord(
    Guid Id,
    string Operation,
    AuditOutcome Outcome,
    AuditActor Actor,
    AuditSubject Subject,
    DateTimeOffset OccurredAt,
    string? Reason,
    AuditChangeKind? Change);
