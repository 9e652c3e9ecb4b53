namespace Misadex.Web.Components.Dialogues;

/// <summary>
/// A <see cref="DialogueOutcome"/> and what, for <see cref="DialogueOutcome.Saved"/>, the body gave back with
/// it. Cancelled and deleted carry no value: <c>Value</c> is the default in either case, so use
/// <see cref="IsSaved"/>, <see cref="IsDeleted"/>, or <see cref="IsCancelled"/>, not a comparison against
/// <c>null</c>, to ask which happened.
/// </summary>
public sealed record DialogueResult<TResult>
{
    /// <summary>What the person did with the dialogue.</summary>
    public DialogueOutcome Outcome { get; }

    /// <summary>Present only when <see cref="Outcome"/> is <see cref="DialogueOutcome.Saved"/>.</summary>
    public TResult? Value { get; }

    /// <summary>True when the dialogue was left saved (see <see cref="DialogueOutcome.Saved"/>).</summary>
    public bool IsSaved => Outcome == DialogueOutcome.Saved;

    /// <summary>True when the dialogue was left having removed the selected record (see <see cref="DialogueOutcome.Deleted"/>).</summary>
    public bool IsDeleted => Outcome == DialogueOutcome.Deleted;

    /// <summary>True when the dialogue was left without going through anything (see <see cref="DialogueOutcome.Cancelled"/>).</summary>
    public bool IsCancelled => Outcome == DialogueOutcome.Cancelled;

    private DialogueResult(DialogueOutcome outcome, TResult? value)
    {
        Outcome = outcome;
        Value = value;
    }

    /// <summary>
    /// Cancelled and Deleted carry no value, so a single shared instance per TResult serves every
    /// caller.
    /// </summary>
    internal static DialogueResult<TResult> Cancelled { get; } =
        new(DialogueOutcome.Cancelled, default);

    internal static DialogueResult<TResult> Deleted { get; } =
        new(DialogueOutcome.Deleted, default);

    /// <summary>
    /// Only Saved carries a value. A saved null is still Saved, which is why callers test IsSaved
    /// rather than comparing Value to null.
    /// </summary>
    internal static DialogueResult<TResult> Saved(TResult value) => new(DialogueOutcome.Saved, value);
}
