namespace Misadex.Web.Components.Tables;

/// <summary>
/// A list whose rows an <see cref="IRowChooser"/> chooses from: it hands on its rows and their keys,
/// and takes focus back to the row chosen.
/// </summary>
internal interface IChoosableList
{
    /// <summary>The type of the list's items; the chooser refuses a list of another type.</summary>
    Type ItemType { get; }

    /// <summary>The rows the list was given, before any filter.</summary>
    IEnumerable<object> ItemsGiven { get; }

    /// <summary>Whether the list was given any rows.</summary>
    bool HasRows { get; }

    /// <summary>Whether the list is still reading its rows.</summary>
    bool IsBusy { get; }

    /// <summary>The key of an item of the list.</summary>
    object KeyOf(object item);

    /// <summary>Moves focus to the row under this key once it is drawn.</summary>
    void FocusRow(object key);
}
