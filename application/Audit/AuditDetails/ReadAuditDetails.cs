using Misadex.Application.Results;
using Misadex.Application.Security;

namespace Misadex.Application.Audit.AuditDetails;

/// <summary>Reads what one audit record's change moved, member by member; for those who may read the audit trail.</summary>
public sealed class ReadAuditDetails(AuditTrail trail, ICurrentUser user)
{
    /// <summary>Whether the current user may read details at all.</summary>
    public bool MayRead => user.HasPermission(AccessProfile.ReadAudit);

    public Task<Result<IReadOnlyList<AuditDetail>>> ExecuteAsync(ReadAuditDetailsInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        if (!MayRead)
        {
            return Task.FromResult(Result.Failure<IReadOnlyList<AuditDetail>>(ReadAuditTrail.ReadAuditTrail.Refusal));
        }

        return Task.FromResult(trail.DetailsOf(input.Id) is { } details
            ? Result.Success(details)
            : Result.Failure<IReadOnlyList<AuditDetail>>(
                new ResultError("AuditTrail.NoSuchRecord", "There is no such audit record.", ResultErrorKind.NotFound)));
    }
}
