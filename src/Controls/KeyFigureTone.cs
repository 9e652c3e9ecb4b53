namespace Misadex.Web.Components.Controls;

/// <summary>What a <see cref="KeyFigure"/>'s colour and mark say about its figure.</summary>
public enum KeyFigureTone
{
    Neutral,
    Info,
    Ok,
    Warning,
    Danger,
}
