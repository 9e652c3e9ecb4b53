namespace Misadex.Web.Components.Shell;

/// <summary>Whether work on a page is likely to start at an element, which takes the class <see cref="WorkStartClass"/> gives.</summary>
public enum WorkStart
{
    /// <summary>Work does not start here.</summary>
    None,

    /// <summary>Work is likely to start here.</summary>
    Likely,

    /// <summary>Here is the only way work starts.</summary>
    OnlyWay,
}
