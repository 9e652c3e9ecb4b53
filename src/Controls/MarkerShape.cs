namespace Misadex.Web.Components.Controls;

/// <summary>How a <see cref="Marker"/> is drawn: a pill, a note of words, or a mark whose words sit behind it.</summary>
public enum MarkerShape
{
    Pill,
    Note,
    Mark,
}
