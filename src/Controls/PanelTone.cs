namespace Misadex.Web.Components.Controls;

/// <summary>What a <see cref="Panel"/>'s colour and mark say about what it holds.</summary>
public enum PanelTone
{
    Neutral,
    Attention,
    Failure,
    Urgent,
}
