namespace Misadex.Web.Components.Controls;

/// <summary>What a <see cref="Marker"/> says, in rising strength: where marks meet, the greatest value wins.</summary>
public enum MarkerTone
{
    Neutral,
    Positive,
    Attention,
    Urgent,
}
