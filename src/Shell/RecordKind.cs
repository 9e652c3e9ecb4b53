using Misadex.Web.Components.Icons;

namespace Misadex.Web.Components.Shell;

/// <summary>
/// A kind of record the record search can offer.
/// </summary>
/// <param name="Words">What the kind is called.</param>
/// <param name="Glyph">The glyph a result of this kind is shown with.</param>
public sealed record RecordKind(string Words, Glyph Glyph);
