namespace Misadex.Web.Components.Tables;

/// <summary>
/// What chooses a row of the list inside it, such as <see cref="MasterDetail{TItem}"/>: cascaded to
/// that list, which attaches to it and hands it the row a person chooses.
/// </summary>
internal interface IRowChooser
{
    /// <summary>The key of the row chosen; null while none is.</summary>
    object? ChosenKey { get; }

    /// <summary>The list to choose from has been drawn.</summary>
    void Attach(IChoosableList list);

    /// <summary>The list is gone.</summary>
    void Detach(IChoosableList list);

    /// <summary>The list's rows, or its busy, changed.</summary>
    void ListChanged();

    /// <summary>Whether the row under this key is the one chosen.</summary>
    bool IsChosen(object key);

    /// <summary>A row is chosen.</summary>
    Task ChooseAsync(object item);
}
