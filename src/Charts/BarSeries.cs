/*
 * Registers itself with the enclosing chart, received as a cascading value, when initialised and
 * removes itself on disposal, supplying a name, a per-item value selector, an optional in-progress
 * test and an emphasis flag.
 */
using Microsoft.AspNetCore.Components;

namespace Misadex.Web.Components.Charts;

public sealed class BarSeries<TItem> : ComponentBase, IDisposable
{
    [CascadingParameter]
    private BarChart<TItem> Chart { get; set; } = default!;

    [Parameter]
    [EditorRequired]
    public string Name { get; set; } = string.Empty;

    [Parameter]
    [EditorRequired]
    public Func<TItem, decimal?> Value { get; set; } = default!;

    [Parameter]
    public Func<TItem, bool> InProgress { get; set; }

    [Parameter]
    public bool Emphasised { get; set; }

    protected override void OnInitialized()
    {
        // Fails at setup when the series is not placed inside a chart, since there is nothing to
        // register with.
        if(Chart == null)
            throw new System.InvalidOperationException("A BarSeries is declared inside a BarChart, which is what draws it.");
        Chart.Add(this);
    }

    public void Dispose() => Chart?.Remove(this);
}
