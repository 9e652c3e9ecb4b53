namespace Misadex.Web.Components.Controls;

/// <summary>How a <see cref="Button"/> looks, and so how much it asks to be pressed.</summary>
public enum ButtonKind
{
    Primary,
    Secondary,
    Cancel,
    Neutral,
    Destructive,
    Inverse,
}
