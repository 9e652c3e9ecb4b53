namespace Misadex.Web.Components.Shell;

/// <summary>
/// The class a main element takes to say where attention goes first.
/// </summary>
internal static class WorkStartClass
{
    /// <summary>The class for <see cref="WorkStart.Likely" />.</summary>
    internal const string Likely = "focus";

    /// <summary>The class for <see cref="WorkStart.OnlyWay" />.</summary>
    internal const string OnlyWay = "focus-only-way";

    /// <summary>
    /// Any other value of the enum gives null, so the main element takes no focus class.
    /// </summary>
    internal static string? Of(WorkStart start) => start switch
    {
        WorkStart.Likely => Likely,
        WorkStart.OnlyWay => OnlyWay,
        _ => null
    };
}
