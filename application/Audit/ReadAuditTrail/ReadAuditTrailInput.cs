namespace Misadex.Application.Audit.ReadAuditTrail;

/// <summary>Which page of the audit trail to read.</summary>
/// <param name="Offset">How many of the newest records to pass over.</param>
/// <param name="Count">How many records to read at most.</param>
public sealed record ReadAuditTrailInput(int Offset, int Count);
