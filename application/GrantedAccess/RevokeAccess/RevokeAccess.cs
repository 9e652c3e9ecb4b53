using Misadex.Application.GrantedAccess.ChangeAccess;
using Misadex.Application.Results;

namespace Misadex.Application.GrantedAccess.RevokeAccess;

/// <summary>Takes one profile away from a person, where the current user may.</summary>
public sealed class RevokeAccess(ChangeAccess.ChangeAccess change)
{
    public Task<Result> ExecuteAsync(RevokeAccessInput input, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(input);
        return Task.FromResult(change.Change(nameof(RevokeAccess), new ChangeAccessInput(input.Person, null, [], [input.Profile])));
    }
}
