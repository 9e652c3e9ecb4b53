namespace Misadex.Application.Results;

/// <summary>What a use case that gives a value answers: the value, or the errors that stopped it.</summary>
public sealed class Result<T> : Result
{
    private readonly T value;

    internal Result(T value, IReadOnlyList<ResultError> errors)
        : base(errors)
    {
        this.value = value;
    }

    /// <summary>The value given; only a success has one.</summary>
    /// <exception cref="InvalidOperationException">The use case failed.</exception>
    public T Value => IsSuccess
        ? value
        : throw new InvalidOperationException($"A failed result has no value: {Error.Code}.");
}
