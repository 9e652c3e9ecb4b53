namespace Misadex.Web.Components.Shell;

/// <summary>
///     The colour mode chosen for the current document.
/// </summary>
public interface IChosenColourMode
{
    /// <summary>
    ///     The choice made, <see cref="ColourModePreference.System" /> where none was.
    /// </summary>
    ColourModePreference Preference { get; }
}
