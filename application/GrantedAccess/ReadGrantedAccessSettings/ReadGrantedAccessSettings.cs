/*
 * Gives back the kept granting settings only to a reader who administers access; anyone else gets
 * a refusal, and nothing is audited.
 */
using Misadex.Application.Results;

namespace Misadex.Application.GrantedAccess.ReadGrantedAccessSettings;

/// <summary>Reads the settings of granting; for those who administer access.</summary>
public sealed class ReadGrantedAccessSettings(GrantingRules rules, GrantedAccessRecords records)
{
    /// <summary>
    /// Only the chosen branch runs, so the settings are never read for a refusal.
    /// </summary>
    public Task<Result<GrantedAccessSettings>> ExecuteAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(rules.Administers
            ? Result.Success(records.Settings)
            : Result.Failure<GrantedAccessSettings>(GrantingRules.Refusal("GrantedAccess.MayNotReadSettings",
                "You may not read the settings of granted access.")));
}
