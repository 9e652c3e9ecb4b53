namespace Misadex.Application.Audit.ReadAuditTrail;

/// <summary>A page of the audit trail.</summary>
/// <param name="Records">The records of the page, newest first.</param>
/// <param name="MoreMayRemain">Whether older records remain after the page.</param>
public sealed record ReadAuditTrailOutput(IReadOnlyList<AuditRecord> Records, bool MoreMayRemain);
