/*
 * Registers a named value selector with the enclosing LineChart on initialisation and removes it
 * on disposal. It renders no markup of its own.
 */
using Microsoft.AspNetCore.Components;

namespace Misadex.Web.Components.Charts;

public sealed class LineSeries<TItem> : ComponentBase, IDisposable
{
    [EditorRequired, Parameter]
    public string Name { get; set; } = string.Empty;

    [EditorRequired, Parameter]
    public Func<TItem, decimal?>? Value { get; set; }

    [CascadingParameter]
    private LineChart<TItem>? Chart { get; set; }

    protected override void OnInitialized()
    {
        // Without a cascading chart there is nothing to register with, so initialisation throws
        // instead of failing silently.
        if (Chart is null)
        {
            throw new InvalidOperationException(
                $"A {nameof(LineSeries<>)} is declared inside a {nameof(LineChart<>)}, which is what draws it.");
        }

        Chart.Add(this);
    }

    public void Dispose() => Chart?.Remove(this);
}
