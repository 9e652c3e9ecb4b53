namespace Misadex.Web.Components.Charts;

/// <summary>What a <see cref="DonutChart{TItem}"/> does with a part whose value is below zero.</summary>
public enum DonutNegatives
{
    /// <summary>The chart refuses such a part: a share cannot be below zero.</summary>
    Refuse,

    /// <summary>Such parts are left out of the ring and the table, and named in a note beneath.</summary>
    LeftOut,
}
