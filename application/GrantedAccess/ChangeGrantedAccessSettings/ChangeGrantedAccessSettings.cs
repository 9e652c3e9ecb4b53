/*
 * Sets whether holders of super admin may grant it, for the bootstrap people alone. A refusal and
 * each real change go into the audit trail, with the setting's value before and after.
 */
using Misadex.Application.Audit;
using Misadex.Application.Results;

namespace Misadex.Application.GrantedAccess.ChangeGrantedAccessSettings;

/// <summary>Changes the settings of granting; for the bootstrap people alone (<see cref="GrantedAccessOptions.Bootstrap"/>).</summary>
public sealed class ChangeGrantedAccessSettings(GrantingRules rules, GrantedAccessRecords records, AuditWriter audit)
{
    public Task<Result<GrantedAccessSettings>> ExecuteAsync(ChangeGrantedAccessSettingsInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        GrantedAccessSettings before = records.Settings;
        AuditSubject subject = new(nameof(GrantedAccessSettings), null);
        // The detail is built before the check, so a refused attempt is audited with the value it
        // asked for.
        AuditDetail[] details = [AuditDetail.Of(nameof(input.SupersMayGrantSuper), before.SupersMayGrantSuper, input.SupersMayGrantSuper)];
        if (!rules.Bootstraps)
        {
            return Task.FromResult(Result.Failure<GrantedAccessSettings>(audit.Refused(nameof(ChangeGrantedAccessSettings), subject,
                GrantingRules.Refusal("GrantedAccess.MayNotChangeSettings", "Only the bootstrap people may change the settings of granted access."),
                details)));
        }

        GrantedAccessSettings after = new(input.SupersMayGrantSuper);
        // Asking for the setting as it stands keeps nothing and audits nothing, yet succeeds with
        // it.
        if (after != before)
        {
            records.Settings = after;
            audit.Performed(nameof(ChangeGrantedAccessSettings), subject, AuditChangeKind.Changed, details);
        }

        return Task.FromResult(Result.Success(after));
    }
}
