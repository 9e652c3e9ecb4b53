using Misadex.Application.GrantedAccess;
using Misadex.Application.GrantedAccess.ChangeGrantedAccessSettings;
using Misadex.Application.GrantedAccess.ReadGrantedAccessSettings;
using Misadex.Application.Results;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Messages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.GrantedAccess;

/// <summary> The standalone access-settings panel: it LOADS through the read use case and SAVES the editable
/// content through the change use case. The markup is the shared <c>&lt;Panel&gt;</c> shell. </summary>
public sealed partial class GrantedAccessSettingsPanel : ComponentBase
{
    private GrantedAccessSettings? kept;
    private ResultError? refusal;
    private IReadOnlyList<ResultError>? errors;
    private bool saving;
    // Editable copy of the loaded settings — kept.SupersMayGrantSuper is the ORIGINAL (it drives the
    // "changed?" mark), this bit is the working value: the gate on a super's SuperAdmin grant.
    private bool supersMayGrantSuper;

    /// <summary> The panel heading — e.g. the pack's localized "Access settings". </summary>
    [Parameter] public string? Title { get; set; }
    [Parameter] public int Level { get => field; set; } = 2;
    [Parameter] public Glyph? PanelGlyph { get => field; set; } = Glyph.AccessSettings;

    [Inject] private ReadGrantedAccessSettings Read { get; set; } = null!;
    [Inject] private ChangeGrantedAccessSettings Change { get; set; } = null!;
    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;
    [Inject] private ToastService Toasts { get; set; } = null!;

    protected override async System.Threading.Tasks.Task OnInitializedAsync()
    {
        // Load once — the change use case hands the fresh settings back, so the panel needs no reload after a save.
        var result = await Read.ExecuteAsync(default);
        // A refusal replaces the whole panel with the failure view; kept stays null, so no toggle
        // or footer is ever rendered.
        if (!result.IsSuccess) { refusal = result.Error; return; }
        kept = result.Value;
        supersMayGrantSuper = kept.SupersMayGrantSuper;
    }

    private async System.Threading.Tasks.Task SaveAsync()
    {
        // Clears the previous save's errors before retrying, so stale messages don't linger after
        // a success.
        errors = null;
        saving = true;
        try
        {
            // Sends only the working bit; on refusal, kept and the toggle stay as they were, so
            // the "changed?" mark still shows the unsaved edit.
            var result = await Change.ExecuteAsync(new(supersMayGrantSuper), default);
            if (!result.IsSuccess) { errors = result.Errors; return; }
            // Replacing kept with the returned settings makes the original equal the saved value,
            // which clears the "changed?" mark without a reload.
            kept = result.Value;
            Toasts.Show(ToastKind.Success, Text["GrantedAccess.SettingsSaved"]);
        }
        finally
        {
            // Runs on refusal and on a thrown exception too, so the checkbox and save actions are
            // never left stuck busy.
            saving = false;
        }
    }
}
