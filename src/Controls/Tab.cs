using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Misadex.Web.Components.Failures;
using Misadex.Web.Components.Fields;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
namespace Misadex.Web.Components.Controls;

/// <summary>
/// One tab of a <see cref="Tabs"/>. Cascades the failure watch beneath its panel, so a failure
/// reported under the tab says the tab has one, and the change watch, so a changed part reports
/// under the tab's own panel and on to the change tracking outside it.
/// </summary>
public sealed class Tab : ComponentBase, IFailureWatch, IChangeWatch, System.IDisposable
{
    /// <summary>
    /// What a key may hold: letters, digits, - and _.
    /// </summary>
    private static readonly Regex KeyShape = new(@"^[A-Za-z0-9_-]+$", RegexOptions.CultureInvariant);

    /// <summary>
    /// The reporters that hold failures in this panel — compared by identity, with what they
    /// report them against, to say when a report changes.
    /// </summary>
    private readonly Dictionary<object, object?> failing = new(ReferenceEqualityComparer.Instance);

    /// <summary>
    /// The reporters that hold changes — held by identity, counted, and asked of
    /// for the <see cref="HasChange"/> mark.
    /// </summary>
    private readonly HashSet<object> changing = new(ReferenceEqualityComparer.Instance);

    /// <summary>
    /// The changes that clash with the record — the <see cref="HasConflict"/> mark's own count.
    /// </summary>
    private readonly HashSet<object> conflicting = new(ReferenceEqualityComparer.Instance);

    /// <summary>
    /// What the tab said when the list last drew it.
    /// </summary>
    private (string Label, Glyph? Glyph, int? Count)? drawn;

    /// <summary>
    /// What <see cref="Tabs"/> registered the tab in.
    /// </summary>
    [CascadingParameter]
    private Tabs? Set { get; set; }

    /// <summary>
    /// The change tracking above the <see cref="Tabs"/>, which the tab passes its changes on to.
    /// </summary>
    [CascadingParameter]
    private IChangeWatch? Outer { get; set; }

    /// <summary>
    /// The tab's key, which names it in the address and in its ids.
    /// </summary>
    [Parameter, EditorRequired]
    public string Key { get; set; } = string.Empty;

    /// <summary>
    /// What the tab says.
    /// </summary>
    [Parameter, EditorRequired]
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// The glyph drawn with the label.
    /// </summary>
    [Parameter]
    public Glyph? Glyph { get; set; }

    /// <summary>
    /// How many things the tab holds.
    /// </summary>
    [Parameter]
    public int? Count { get; set; }

    /// <summary>
    /// The tab's panel, drawn hidden unless the tab is the one chosen.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Whether the tab's panel holds a failure.
    /// </summary>
    internal bool HasFailure
    {
        get { return failing.Count > 0; }
    }

    /// <summary>
    /// Whether the tab's panel holds a change the operator has made and not yet put.
    /// </summary>
    internal bool HasChange
    {
        get { return changing.Count > 0; }
    }

    /// <summary>
    /// Whether the tab's panel holds a change that clashes with the record it is laid over.
    /// </summary>
    internal bool HasConflict
    {
        get { return conflicting.Count > 0; }
    }

    /// <summary>
    /// The tab's button's id, which the panel is labelled by — unique by key within
    /// one list.
    /// </summary>
    internal string TabId
    {
        get { return Set!.Id + "-tab-" + Key; }
    }

    /// <summary>
    /// The tab's panel's id, which the tab names as the panel it opens.
    /// </summary>
    internal string PanelId
    {
        get { return Set!.Id + "-panel-" + Key; }
    }

    /// <summary>
    /// Whether the tab's panel is the one shown.
    /// </summary>
    private bool Chosen
    {
        get { return Set!.IsChosen(this); }
    }

    /// <summary>
    /// Registers the tab in its list, which draws it.
    /// </summary>
    protected override void OnInitialized()
    {
        if (Set is null)
        {
            throw new System.InvalidOperationException("A Tab is declared inside a Tabs, which draws its tab.");
        }

        Validate();
        drawn = (Label, Glyph, Count);
        // The drawn triple is recorded before registering, so the first OnParametersSet sees no
        // change and does not make the list relabel a tab it has only just drawn.
        Set.Add(this);
    }

    /// <summary>
    /// Tells the list when what the tab says is not what the list drew.
    /// </summary>
    protected override void OnParametersSet()
    {
        Validate();
        // Tuple equality compares each item, so only an actual change of label, glyph or count
        // asks the list to redraw.
        if ((Label, Glyph, Count) != drawn)
        {
            drawn = (Label, Glyph, Count);
            Set!.Relabelled();
        }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<IFailureWatch>>(0);
        // Cascaded as fixed, since the tab is always the same object. Parts beneath report to it
        // without re-rendering when it changes.
        builder.AddComponentParameter(1, "Value", (IFailureWatch)this);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(failures =>
        {
            failures.OpenComponent<CascadingValue<IChangeWatch>>(4);
            failures.AddComponentParameter(5, "Value", (IChangeWatch)this);
            failures.AddComponentParameter(6, "IsFixed", true);
            failures.AddAttribute(7, "ChildContent", (RenderFragment)DrawPanel);
            failures.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws the tab's panel, hidden unless the tab is chosen.
    /// </summary>
    /// <param name="builder">Where the panel is drawn.</param>
    private void DrawPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "tabs__panel");
        builder.AddAttribute(10, "role", "tabpanel");
        builder.AddAttribute(11, "id", PanelId);
        builder.AddAttribute(12, "aria-labelledby", TabId);
        // Unchosen panels stay in the tree, only hidden, so their parts keep reporting failures
        // and changes and the tab marks stay current.
        builder.AddAttribute(13, "hidden", !Chosen);
        builder.AddContent(14, ChildContent);
        builder.CloseElement();
    }

    /// <summary>
    /// Records or clears a failure under this tab's panel, and tells the list when that changes
    /// what the panel holds.
    /// </summary>
    /// <param name="reporter">Who holds the failures.</param>
    /// <param name="shows">Whether the reporter holds failures now.</param>
    /// <param name="source">The object the reporter's failures are against.</param>
    void IFailureWatch.Report(object reporter, bool shows, object? source)
    {
        // Whether the panel held a failure before this report.
        var hadFailure = HasFailure;
        var changed = false;
        if (shows)
        {
            // A reporter already failing against the same source is not a change. A new reporter,
            // or an old one against another source, is. Sources are compared by reference.
            changed = !failing.TryGetValue(reporter, out var reported) || reported != source;
            failing[reporter] = source;
        }
        else
        {
            failing.Remove(reporter);
        }

        // The list hears of it when the set of failures changed, or when the panel gained or lost
        // its mark. For example, removing the last of one failing reporter flips HasFailure from
        // true to false without setting changed.
        if (changed || hadFailure != HasFailure) Set?.FailuresChanged(changed);
    }

    /// <summary>
    /// Clears everything the reporter held, as it leaves, and tells the list if it held any.
    /// </summary>
    /// <param name="reporter">Who held the failures.</param>
    void IFailureWatch.Forget(object reporter)
    {
        // Only a reporter that was recorded triggers a notice. Forgetting an unknown one is
        // silent.
        if (failing.Remove(reporter)) Set?.FailuresChanged(false);
    }

    /// <summary>
    /// Records a part of the panel's change, and tells the list and the tracking above when the
    /// panel first holds a change of that kind.
    /// </summary>
    /// <param name="reporter">The part reporting its change.</param>
    /// <param name="conflict">Whether the change reads as a clash with the record it is laid over.</param>
    void IChangeWatch.Report(object reporter, bool conflict)
    {
        // Conflicts and plain changes are counted apart, so one part can sit in both and each mark
        // clears on its own.
        var set = conflict ? conflicting : changing;
        // Only the move from none to one is passed up, so the tracking above sees the whole tab as
        // a single reporter of each kind. Reporting the same part twice adds nothing.
        var first = set.Add(reporter) && set.Count == 1;
        if (first)
        {
            Set?.ChangesChanged();
            Outer?.Report(this, conflict);
        }
    }

    /// <inheritdoc />
    void IChangeWatch.Forget(object reporter, bool conflict)
    {
        var set = conflict ? conflicting : changing;
        // Likewise, only the drop to zero is passed up, matching the single report made on the
        // first change.
        if (set.Remove(reporter) && set.Count == 0)
        {
            Set?.ChangesChanged();
            Outer?.Forget(this, conflict);
        }
    }

    /// <summary>
    /// Clears anything the panel still reports above, and leaves the list.
    /// </summary>
    public void Dispose()
    {
        // Both kinds are cleared above whatever this tab held, and Forget above ignores a tab it
        // never recorded.
        Outer?.Forget(this, false);
        Outer?.Forget(this, true);
        Set?.Remove(this);
    }

    /// <summary>
    /// The entry's names are checked as it is drawn.
    /// </summary>
    private void Validate()
    {
        // The key goes into element ids and the address, so it is limited to characters that need
        // no escaping there.
        if (string.IsNullOrWhiteSpace(Key) || !KeyShape.IsMatch(Key!))
        {
            throw new System.InvalidOperationException($"A tab's Key names it in the address and in its ids: letters, digits, - and _. \"{Key}\" is not one.");
        }

        if (string.IsNullOrWhiteSpace(Label))
        {
            throw new System.InvalidOperationException($"The tab \"{Key}\" says what it holds: give it a Label.");
        }
    }
}
