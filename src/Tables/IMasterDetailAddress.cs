namespace Misadex.Web.Components.Tables;

/// <summary>
/// A MasterDetail that keeps its choice in the address, cascaded to what its detail holds, so a
/// MasterDetail inside it keeps its own choice under another name.
/// </summary>
internal interface IMasterDetailAddress
{
    /// <summary>The name of the query parameter that holds the choice; null where the address holds none.</summary>
    string? QueryName { get; }
}
