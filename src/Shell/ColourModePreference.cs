namespace Misadex.Web.Components.Shell;

/// <summary>
///     The colour mode a person has chosen.
/// </summary>
public enum ColourModePreference
{
    /// <summary>
    ///     Light colours.
    /// </summary>
    Light,

    /// <summary>
    ///     Dark colours.
    /// </summary>
    Dark,

    /// <summary>
    ///     The colours follow the operating system's choice.
    /// </summary>
    System
}
