namespace Misadex.Web.Components.Controls;

/// <summary>
/// A marker for a part that draws no change mark of its own but reports to whichever tab or page
/// holds it.
/// </summary>
internal sealed class SubordinatePart
{
    /// <summary>
    /// Only the one instance is made.
    /// </summary>
    private SubordinatePart()
    {
    }

    /// <summary>
    /// The one instance.
    /// </summary>
    public static SubordinatePart Instance { get; } = new();
}
