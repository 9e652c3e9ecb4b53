namespace Misadex.Web.Components.Controls;

/// <summary>How <see cref="DocumentPages"/> draws the shown page.</summary>
public enum PageZoom
{
    FitWidth,
    ActualSize,
}
