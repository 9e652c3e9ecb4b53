namespace Misadex.Web.Components.Fields;

/// <summary>
/// Counts the change marks and conflict choices shown inside it (a <c>Tab</c> marks
/// itself while any is up), cascaded to the marks that report to it.
/// </summary>
public interface IChangeWatch
{
    /// <summary>Records <paramref name="reporter"/> as showing a change, or a conflict.</summary>
    void Report(object reporter, bool conflict);

    /// <summary>Forgets what <paramref name="reporter"/> reported.</summary>
    void Forget(object reporter, bool conflict);
}
