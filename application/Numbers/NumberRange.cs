namespace Misadex.Application.Numbers;

/// <summary>
/// A span of numbers, from the lowest to the highest, either of which may be open. Typed as two numbers joined as
/// <see cref="Dates.Interval"/> says, "5 – 10", each read as <see cref="TypedNumber.Read(string)"/> reads it.
/// </summary>
/// <param name="Min">The lowest number; null where there is no lower bound.</param>
/// <param name="Max">The highest number; null where there is no upper bound.</param>
public readonly record struct NumberRange(decimal? Min, decimal? Max)
{
    /// <summary>Whether an end of the range is open.</summary>
    public bool IsOpen => Min is null || Max is null;

    /// <summary>The range the text holds; null where it holds none, where an end is not a number, or where it runs backwards.</summary>
    public static NumberRange? Read(string? text)
    {
        if (Dates.Interval.Read(text, TypedNumber.Read) is not var (min, max))
        {
            return null;
        }
        return min > max ? null : new NumberRange(min, max);
    }
}
