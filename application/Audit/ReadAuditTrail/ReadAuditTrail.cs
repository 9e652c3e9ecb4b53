using Misadex.Application.Results;
using Misadex.Application.Security;

namespace Misadex.Application.Audit.ReadAuditTrail;

/// <summary>Reads the audit trail page by page, newest first; for those who may read it.</summary>
public sealed class ReadAuditTrail(AuditTrail trail, ICurrentUser user)
{
    public Task<Result<ReadAuditTrailOutput>> ExecuteAsync(ReadAuditTrailInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        if (!user.HasPermission(AccessProfile.ReadAudit))
        {
            return Task.FromResult(Result.Failure<ReadAuditTrailOutput>(Refusal));
        }
        if (input.Offset < 0 || input.Count < 1)
        {
            return Task.FromResult(Result.Failure<ReadAuditTrailOutput>(
                ResultError.Validation("AuditTrail.NoSuchPage", "There is no such page of the audit trail.", null)));
        }

        (IReadOnlyList<AuditRecord> records, bool moreRemain) = trail.Page(input.Offset, input.Count);
        return Task.FromResult(Result.Success(new ReadAuditTrailOutput(records, moreRemain)));
    }

    /// <summary>The refusal of a reader who may not read the audit trail.</summary>
    internal static ResultError Refusal { get; } =
        new("AuditTrail.MayNotRead", "You may not read the audit trail.", ResultErrorKind.Refused);
}
