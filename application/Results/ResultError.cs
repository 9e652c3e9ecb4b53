namespace Misadex.Application.Results;

/// <summary>One reason a use case did not do what it was asked.</summary>
/// <param name="Code">The machine name of the failure, such as "TrashCan.EntryGone", by which its words are found.</param>
/// <param name="Message">The failure in plain words, for where no words are found by <see cref="Code"/>.</param>
/// <param name="Kind">What kind of failure it is.</param>
/// <param name="Field">The field an input error concerns, by its name; null where it concerns the whole.</param>
/// <param name="Arguments">The values the words of the failure name, by their names.</param>
public sealed record ResultError(
    string Code,
    string Message,
    ResultErrorKind Kind,
    string? Field = null,
    IReadOnlyDictionary<string, object>? Arguments = null)
{
    /// <summary>An entry that is not acceptable, in the field named.</summary>
    public static ResultError Validation(string code, string message, string? field) =>
        new(code, message, ResultErrorKind.Input, field);
}
