/*
 * A single shared instance with no state; the private constructor allows no other.
 */
namespace Misadex.Web.Components.Shell;

using Misadex.Web.Components.Shortcuts;

internal sealed class ActionDrawerPlacement
{
    private ActionDrawerPlacement() { }

    public static ActionDrawerPlacement Instance { get; } = new();
}
