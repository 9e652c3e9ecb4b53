using System.Collections.Generic;

namespace Misadex.Web.Components.Controls;

/// <summary>
/// Merges a component's own class into the attributes its caller supplied.
/// </summary>
/// <remarks>
/// A caller's <c>class</c> attribute is captured by <c>CaptureUnmatchedValues</c> rather than matched as a parameter,
/// so it arrives in <c>Attributes</c> with no knowledge of any class the component sets. Splatted onto the
/// root element it lands after the component's explicit <c>class</c> attribute and displaces it — the caller's
/// class wins and the component's own class is dropped from the output.
/// </remarks>
internal static class ClassAttributes
{
    /// <summary>
    /// The caller's attributes, carrying <paramref name="own"/> ahead of any <c>class</c> they supplied.
    /// </summary>
    public static IReadOnlyDictionary<string, object> With(this IReadOnlyDictionary<string, object>? added, string own)
    {
        // A copy, so the caller's captured attributes are never changed.
        var attributes = added is null ? new Dictionary<string, object>() : new Dictionary<string, object>(added);
        // The component's class goes first and the caller's is kept after it; for example own
        // "misadex-x" and caller "wide" give "misadex-x wide".
        attributes["class"] = attributes.TryGetValue("class", out var existing) ? $"{own} {existing}" : own;
        return attributes;
    }
}
