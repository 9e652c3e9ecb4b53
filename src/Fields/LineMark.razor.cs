using System;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// A mark at a repeated row's start. A new row shows a new mark and a removed one a strikethrough; a
/// changed row shows a control that takes the change back. A row in conflict shows a warning that it
/// was removed meanwhile instead, and reports the conflict to the cascading watch.
/// </summary>
public partial class LineMark : IDisposable
{
    /// <summary>
    /// Holds what was reported on setup, so Forget on disposal gets the same flag even if Conflict
    /// changes later.
    /// </summary>
    private bool reported;

    [CascadingParameter]
    private IChangeWatch? Watch { get; set; }

    /// <summary>The row's name, said in the undo control's accessible name.</summary>
    [Parameter] public string RowName { get; set; } = string.Empty;

    /// <summary>What has happened to the row.</summary>
    [Parameter] public LineChange Kind { get; set; }

    /// <summary>
    /// True where the row was removed meanwhile: the mark then warns rather than showing the change, and
    /// the conflict is reported to the watch when the mark is first set up.
    /// </summary>
    [Parameter] public bool Conflict { get; set; }

    /// <summary>True where the row is removed rather than new.</summary>
    [Parameter] public bool Removed { get; set; }

    /// <summary>True while the undo control cannot be pressed.</summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// Asks for this row's change to be taken back. The control is offered only on a changed row.
    /// </summary>
    [Parameter] public EventCallback OnUndo { get; set; }

    private string Word =>
        Text[Removed ? "RepeatedRows.LineRemoved" : "RepeatedRows.LineNew"];

    /// <summary>
    /// The undo control's accessible name: the change word and the row, so a screen reader meets what the
    /// press does.
    /// </summary>
    private string Name => Text["RepeatedRows.LineUndo", Text["RepeatedRows.LineChanged"].Value, RowName];

    protected override void OnInitialized()
    {
        // Conflict is read only once, at setup; a later change of the parameter reaches neither
        // the watch nor the count it keeps.
        reported = Conflict;
        // Reported even when false, so the watch learns of every mark and not only the conflicting
        // ones. Without a cascading watch nothing is reported.
        Watch?.Report(this, reported);
    }

    public void Dispose()
    {
        // Forget carries the flag given at setup so the watch can undo exactly what Report added.
        Watch?.Forget(this, reported);
    }
}
