/*
 * Grants one profile by way of ChangeAccess.Change, audited as GrantAccess, and answers with the
 * grant asked for or with the change's errors.
 */
using Misadex.Application.GrantedAccess.ChangeAccess;
using Misadex.Application.Results;

namespace Misadex.Application.GrantedAccess.GrantAccess;

/// <summary>Grants a person one profile, where the current user may grant it.</summary>
public sealed class GrantAccess(ChangeAccess.ChangeAccess change)
{
    public Task<Result<AccessGrant>> ExecuteAsync(GrantAccessInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        // Where the person holds the profile already, nothing changes, but the answer is still the
        // grant.
        Result changed = change.Change(nameof(GrantAccess), new ChangeAccessInput(input.Person, input.Name, [input.Profile], []));
        return Task.FromResult(changed.IsSuccess
            ? Result.Success(new AccessGrant(input.Person, input.Profile))
            : Result.Failure<AccessGrant>(changed.Errors));
    }
}
