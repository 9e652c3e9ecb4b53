namespace Misadex.Application.Audit;

/// <summary>One member a change moved, with what it held before and after.</summary>
/// <param name="Member">The member's name, such as "Profiles".</param>
/// <param name="Secret">Whether the values are kept from readers; then both are null.</param>
/// <param name="Before">What it held before; null where it held nothing.</param>
/// <param name="After">What it holds after; null where it holds nothing.</param>
public sealed record AuditDetail(string Member, bool Secret, AuditValue? Before, AuditValue? After)
{
    /// <summary>The detail of a member that held <paramref name="before"/> and holds <paramref name="after"/>.</summary>
    internal static AuditDetail Of(string member, object? before, object? after) =>
        new(member, false, AuditValue.Of(before), AuditValue.Of(after));
}
