namespace Misadex.Web.Components.Shell;

/// <summary>
///     How a host finds the records whose words a person has typed into the record search.
/// </summary>
/// <param name="query">What the person typed.</param>
/// <param name="cancellation">Cancelled when a newer query takes this one's place.</param>
/// <returns>The records found, or null where there are none.</returns>
public delegate Task<IReadOnlyList<RecordSearchResult>?> RecordSearcher(string query, CancellationToken cancellation);
