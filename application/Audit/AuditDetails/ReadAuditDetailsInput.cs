namespace Misadex.Application.Audit.AuditDetails;

/// <summary>The audit record whose details to read.</summary>
/// <param name="Id">The record's id.</param>
public sealed record ReadAuditDetailsInput(Guid Id);
