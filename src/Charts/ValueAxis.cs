/*
 * Builds a value axis with round bounds and evenly spaced ticks around a data range, and maps
 * values to a top offset in percent. For aims for a step near a fifth of the range, made from 1,
 * 2, 2.5 or 5 times a power of ten, then widens the range to whole steps.
 */
namespace Misadex.Web.Components.Charts;

internal sealed record ValueAxis(decimal Low, decimal High, int Decimals,
    IReadOnlyList<decimal> Ticks)
{
    private const int Wanted = 5;
    private const int NeverDecimals = 3;

    private static readonly decimal[] Factors = [1m, 2m, 2.5m, 5m];

    public static ValueAxis For(decimal lowest, decimal highest)
    {
        if (lowest > highest)
        {
            (lowest, highest) = (highest, lowest);
        }

        if (lowest == highest)
        {
            // A flat range is given room, so 0 becomes -1..1 and 50 becomes 49.5..50.5.
            var space = lowest == 0m ? 1m : Math.Abs(lowest) / 100m;
            lowest -= space;
            highest += space;
        }

        var (step, decimals) = StepFor((highest - lowest) / Wanted);
        var low = Math.Floor(lowest / step) * step;
        var high = Math.Ceiling(highest / step) * step;

        var ticks = new List<decimal>();

        for (var tick = low; tick <= high; tick += step)
        {
            ticks.Add(tick);
        }

        return new(low, high, decimals, ticks);
    }

    /// <summary>
    /// High maps to 0 and Low maps to 100, so Low 0, High 10 and value 2.5 give 75.
    /// </summary>
    public double Top(decimal value) => (double)((High - value) / (High - Low)) * 100.0;

    private static (decimal Step, int Decimals) StepFor(decimal rough)
    {
        var decade = (int)Math.Floor(Math.Log10((double)rough));

        for (; ; decade++)
        {
            var scale = PowerOfTen(decade);

            foreach (var factor in Factors)
            {
                var step = factor * scale;
                var decimals = DecimalsOf(step);

                // Steps with three decimals are skipped: rough 0.021 gives decade -2, where 0.01
                // and 0.02 are too small and 0.025 has three decimals, so the result is 0.05.
                if (step >= rough && decimals != NeverDecimals)
                {
                    return (step, decimals);
                }
            }
        }
    }

    private static int DecimalsOf(decimal step)
    {
        var decimals = 0;

        while (step != Math.Truncate(step))
        {
            step *= 10m;
            decimals++;
        }

        return decimals;
    }

    private static decimal PowerOfTen(int exponent)
    {
        var result = 1m;

        for (var i = 0; i < Math.Abs(exponent); i++)
        {
            result *= 10m;
        }

        return exponent >= 0 ? result : 1m / result;
    }
}
