namespace Misadex.Web.Components.Fields;

/// <summary>
/// What <see cref="IEditedRecord.RefreshAsync"/> found when it read what is stored again.
/// </summary>
public enum StoredNow
{
    /// <summary>Nothing was read, or what is stored is what was read before.</summary>
    Unchanged,

    /// <summary>What is stored had changed, and the record now holds it under the person's own changes.</summary>
    Refreshed,

    /// <summary>What is stored is gone, so there is nothing left to save.</summary>
    Gone,
}
