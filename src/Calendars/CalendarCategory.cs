using Misadex.Web.Components.Icons;

namespace Misadex.Web.Components.Calendars;

/// <summary>Information about a grouping of events.</summary>
/// <param name="Name">The category's name.</param>
/// <param name="Colour">
/// The colour used to indicate the category: see <see cref="CalendarColouring.Foreground"/> and <see
/// cref="CalendarColouring.Background"/>.
/// </param>
/// <param name="Glyph">The glyph, if any, used to indicate the category.</param>
public sealed record CalendarCategory(string Name, int Colour)
{
  /// <summary>
  /// Init-only rather than positional, so it is set with an object initialiser; null means the
  /// category shows no glyph.
  /// </summary>
  public Glyph? Glyph
  {
    get;
    init;
  }
}
