using Microsoft.AspNetCore.Components;

namespace Misadex.Web.Components.Tables;

/// <summary>
/// Where a list inside it places its filter, such as a <see cref="Controls.Panel"/>'s header: cascaded
/// to the list, which places its filter there and withdraws it when it goes.
/// </summary>
internal interface IListFilterPlace
{
    /// <summary>The list places its filter here; a later placing replaces it.</summary>
    void Place(object list, RenderFragment content);

    /// <summary>The list is gone: its filter leaves, if it is still the one placed.</summary>
    void Withdraw(object list);
}
