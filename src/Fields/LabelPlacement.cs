namespace Misadex.Web.Components.Fields;

/// <summary>
/// Where the fields of an area or section put their labels.
/// </summary>
public enum LabelPlacement
{
    /// <summary>Each label over its control.</summary>
    Above,

    /// <summary>Each label on the control's leading side.</summary>
    Beside,
}
