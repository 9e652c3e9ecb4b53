using System.Collections;

namespace Misadex.Application.Audit;

/// <summary>A value a change moved from or to, with the kind that says how it reads.</summary>
/// <param name="Kind">What <paramref name="Value"/> holds.</param>
/// <param name="Value">The value, of the type its kind names.</param>
public sealed record AuditValue(AuditValueKind Kind, object Value)
{
    /// <summary>The value of <paramref name="value"/>'s own kind; null for null. A collection is a set of its items, and
    /// null where it holds none, as a member that holds nothing.</summary>
    internal static AuditValue? Of(object? value) => value switch
    {
        null => null,
        string text => new(AuditValueKind.Text, text),
        decimal figure => new(AuditValueKind.Decimal, figure),
        bool flag => new(AuditValueKind.Flag, flag),
        DateOnly day => new(AuditValueKind.Calendar, day),
        TimeOnly time => new(AuditValueKind.TimeOfDay, time),
        DateTimeOffset instant => new(AuditValueKind.Instant, instant),
        TimeSpan span => new(AuditValueKind.Span, span),
        IEnumerable items => items.Cast<object?>().Select(Of).OfType<AuditValue>().ToList() is { Count: > 0 } set
            ? new(AuditValueKind.Set, set)
            : null,
        _ => new(AuditValueKind.Text, value.ToString() ?? string.Empty),
    };
}
