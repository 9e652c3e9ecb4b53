using Misadex.Web.Components.Icons;

namespace Misadex.Web.Components.Shell;

/// <summary>
/// One record an application can offer in the record search.
/// </summary>
/// <param name="Kind">What kind of record this is.</param>
/// <param name="Text">The record's label.</param>
/// <param name="Href">Where choosing it takes the page.</param>
public sealed record RecordSearchResult(RecordKind Kind, string Text, string Href)
{
    /// <summary>
    /// Something saying <em>which</em> record this is, where the <see cref="Text">label</see> alone
    /// may not.
    /// </summary>
    /// <remarks>
    /// Null where the label is the whole of what there is to say.
    /// </remarks>
    public string? Detail { get; init; }

    /// <summary>
    /// The record's identity, for the <see cref="RecordSearchAction">actions</see> that are offered
    /// with it.
    /// </summary>
    /// <remarks>
    /// Null where there is nothing more to say about it than its kind and its label.
    /// </remarks>
    public string? Id { get; init; }
}
