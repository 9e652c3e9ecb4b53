using System.Diagnostics.CodeAnalysis;

namespace Misadex.Application.Results;

/// <summary>
/// What a use case answers: done, or the errors that stopped it. A use case that gives no value answers this; one that
/// does answers <see cref="Result{T}"/>.
/// </summary>
public class Result
{
    private protected Result(IReadOnlyList<ResultError> errors)
    {
        Errors = errors;
        Error = errors.Count == 0 ? null : errors[0];
    }

    /// <summary>Whether the use case did what it was asked.</summary>
    [MemberNotNullWhen(false, nameof(Error))]
    public bool IsSuccess => Error is null;

    /// <summary>The first of the <see cref="Errors"/>; null on success.</summary>
    public ResultError? Error { get; }

    /// <summary>Every error that stopped the use case, the first one first; empty on success.</summary>
    public IReadOnlyList<ResultError> Errors { get; }

    /// <summary>Done, with no value to give.</summary>
    public static Result Success() => new([]);

    /// <summary>Done, giving <paramref name="value"/>.</summary>
    public static Result<T> Success<T>(T value) => new(value, []);

    /// <summary>Not done, for the errors given; there is at least one.</summary>
    public static Result Failure(params IReadOnlyList<ResultError> errors) => new(errors);

    /// <summary>Not done, for the errors given, where a value was asked for; there is at least one.</summary>
    public static Result<T> Failure<T>(params IReadOnlyList<ResultError> errors) => new(default!, errors);
}
