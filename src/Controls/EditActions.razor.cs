using Misadex.Web.Components.Fields;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Messages;
using Misadex.Web.Components.Shortcuts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Controls;

/// <summary>
/// The buttons that switch a record between reading and editing, and that save the change or put
/// it back: the ones a detail panel carries, so that no page writes them again.
/// </summary>
/// <remarks>
/// <para>
/// In reading there is the switch, if <see cref="CanEdit"/>; while editing there is the one that
/// puts the draft back, the confirmation for leaving (<see cref="UnsavedChanges"/>) where it is
/// known whether something changed, and the save, which says why it is dimmed when nothing has
/// changed or a conflict is still to be chosen.
/// </para>
/// <para>
/// Where the record reads what is stored, the switch asks for the stored copy first, and says
/// when it was read again or found deleted. Values still behind (<see cref="Pending"/>) are
/// settled before a save or a putting back.
/// </para>
/// <para>
/// The focus follows the switch: to the first field when editing begins, back to the edit button
/// when it ends.
/// </para>
/// </remarks>
public class EditActions : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Whether the record may be edited at all.
    /// </summary>
    /// <remarks>
    /// The switch then is not drawn, rather than being drawn and refused.
    /// </remarks>
    [Parameter]
    public bool CanEdit { get; set; } = true;

    /// <summary>
    /// Whether it may be asked of somebody who has switched and changed something, whether they
    /// mean to leave without a decision.
    /// </summary>
    [Parameter]
    public bool WarnOnLeave { get; set; } = true;

    /// <summary>
    /// Invoked when switching to editing finds that the stored record has changed: this is where
    /// it is read again.
    /// </summary>
    [Parameter]
    public EventCallback OnReadAgain { get; set; }

    /// <summary>Whether it is switched for editing.</summary>
    [Parameter]
    public bool Editing { get; set; }

    /// <summary>Hears of the switch.</summary>
    [Parameter]
    public EventCallback<bool> EditingChanged { get; set; }

    /// <summary>Why the record may not be edited, when it may not.</summary>
    [Parameter]
    public string? EditDisabledReason { get; set; }

    /// <summary>While a question goes to the service.</summary>
    [Parameter]
    public bool Busy { get; set; }

    /// <summary>Save.</summary>
    [Parameter]
    public EventCallback OnSave { get; set; }

    /// <summary>Put it back.</summary>
    [Parameter]
    public EventCallback OnCancel { get; set; }

    /// <summary>Whether the record has changed, taken together with what <see cref="Edited"/> says.</summary>
    [Parameter]
    public bool? Changed { get; set; }

    /// <summary>The record being edited.</summary>
    [Parameter]
    public IEditedRecord? Edited { get; set; }

    /// <summary>The field area whose first field takes the focus when editing begins.</summary>
    [Parameter]
    public Func<FieldArea?>? FocusOnEdit { get; set; }

    /// <summary>The values still on their way to the record.</summary>
    [CascadingParameter]
    private PendingValues? Pending { get; set; }

    private const string Module = "./_content/Misadex.Web.Components/misadex.js";

    private readonly CancellationTokenSource gone = new();
    private Button? editButton;
    private Button? saveButton;
    private bool wasEditing;
    private Func<Task>? pendingFocus;
    private IJSObjectReference? script;

    /// <summary>Set while the stored record is being read before editing.</summary>
    private bool reading;

    /// <summary>Set while pending values are settled before a save.</summary>
    private bool settling;

    /// <summary>
    /// Null when neither Changed nor Edited is given, which means it is unknown whether anything
    /// changed; then the leave confirmation is not drawn and the save is not dimmed for want of a
    /// change. Otherwise any one of the three saying changed counts.
    /// </summary>
    private bool? EffectiveChanged =>
        Changed is not null || Edited is not null
            ? Changed == true || Edited?.Changed == true || Pending?.IsAnyBehind == true
            : null;

    [Inject]
    private ILogger<EditActions> Log { get; set; } = null!;

    [Inject]
    private IServiceProvider Services { get; set; } = null!;

    [Inject]
    private IJSRuntime JavaScript { get; set; } = null!;

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Editing)
        {
            builder.OpenComponent<Button>(0);
            builder.AddComponentParameter(1, "Kind", (ButtonKind?)ButtonKind.Cancel);
            builder.AddComponentParameter(2, "Glyph", (Glyph?)Glyph.Cancel);
            builder.AddComponentParameter(3, "type", "button");
            builder.AddComponentParameter(4, "Disabled", Busy);
            builder.AddComponentParameter(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(content => content.AddContent(7, Text["Fields.Cancel"].Value)));
            builder.CloseComponent();
            // The confirmation for leaving is drawn only where it is known whether something
            // changed.
            if (EffectiveChanged is bool changed)
            {
                builder.OpenComponent<UnsavedChanges>(8);
                builder.AddComponentParameter(9, "Changed", changed);
                builder.AddComponentParameter(10, "WarnOnLeave", WarnOnLeave);
                builder.CloseComponent();
            }
            builder.OpenComponent<Button>(11);
            builder.AddComponentParameter(12, "Kind", (ButtonKind?)ButtonKind.Primary);
            builder.AddComponentParameter(13, "Glyph", (Glyph?)(settling ? Glyph.Busy : Glyph.Save));
            builder.AddComponentParameter(14, "type", "button");
            builder.AddComponentParameter(15, "Disabled", Busy || settling);
            builder.AddComponentParameter(16, "aria-busy", settling ? "true" : null);
            // Marks the button the save shortcut acts on.
            builder.AddComponentParameter(17, "data-misadex-saves", true);
            builder.AddComponentParameter(18, "aria-keyshortcuts", SaveKeys);
            // A conflict still to be chosen goes before nothing having changed as the reason the
            // save is dimmed.
            builder.AddComponentParameter(19, "DisabledReason", Edited?.HasConflicts == true
                ? Text["Fields.ChooseFirst"].Value
                : EffectiveChanged == false ? Text["Fields.NothingChanged"].Value : null);
            builder.AddComponentParameter(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            builder.AddComponentParameter(21, "ChildContent", (RenderFragment)(content =>
                content.AddContent(22, settling ? Text["Fields.Saving"].Value : Text["Fields.Save"].Value)));
            builder.AddComponentReferenceCapture(23, value => saveButton = (Button)value);
            builder.CloseComponent();
            return;
        }
        if (CanEdit)
        {
            builder.OpenComponent<Button>(24);
            builder.AddComponentParameter(25, "Kind", (ButtonKind?)ButtonKind.Primary);
            builder.AddComponentParameter(26, "Glyph", (Glyph?)(reading ? Glyph.Busy : Glyph.Edit));
            builder.AddComponentParameter(27, "type", "button");
            builder.AddComponentParameter(28, "Disabled", reading);
            builder.AddComponentParameter(29, "aria-busy", reading ? "true" : null);
            builder.AddComponentParameter(30, "DisabledReason", EditDisabledReason);
            builder.AddComponentParameter(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditAsync));
            builder.AddComponentParameter(32, "ChildContent", (RenderFragment)(content =>
                content.AddContent(33, reading ? Text["Fields.Reading"].Value : Text["Fields.Edit"].Value)));
            builder.AddComponentReferenceCapture(34, value => editButton = (Button)value);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Settles the values still behind, showing that it is working meanwhile, and then saves.
    /// </summary>
    private async Task SaveAsync()
    {
        // A second click while values settle is dropped, so the save runs once.
        if (settling)
        {
            return;
        }
        if (Pending?.IsAnyBehind == true)
        {
            settling = true;
            // Shows the save as busy while the values settle.
            StateHasChanged();
            try
            {
                // If settling throws, settling is cleared and the save is not called.
                await Pending.SettleAsync();
            }
            finally
            {
                settling = false;
            }
        }
        await OnSave.InvokeAsync();
    }

    /// <summary>
    /// Draws again when <see cref="Pending"/> changes, so that whether something changed is said
    /// right.
    /// </summary>
    private void PendingChanged() => InvokeAsync(StateHasChanged);

    /// <summary>Cancels what is still under way, stops listening and lets the script go.</summary>
    public async ValueTask DisposeAsync()
    {
        // Cancelling first stops a read of the stored copy that is still under way, so it returns
        // without switching.
        await gone.CancelAsync();
        gone.Dispose();
        if (subscribed is not null)
        {
            subscribed.Changed -= PendingChanged;
        }
        if (script is null)
        {
            return;
        }
        try
        {
            await script.DisposeAsync();
        }
        // The circuit is already gone.
        catch (JSDisconnectedException)
        {
        }
    }

    /// <summary>
    /// The pending values listened to, so that a change of the cascade moves the listening.
    /// </summary>
    private PendingValues? subscribed;

    protected override void OnParametersSet()
    {
        // Fails early where the messages an edit of a stored record may need are not registered.
        if (Edited?.ReadsWhatIsStored == true)
        {
            // Both services are looked up here only to throw early if one is missing, before a
            // click needs them.
            Messages<ToastService>();
            Messages<FailureMessageService>();
        }
        // A different cascaded object moves the listening from the old one to the new, so no
        // handler stays on an object no longer cascaded.
        if (!ReferenceEquals(subscribed, Pending))
        {
            if (subscribed is not null)
            {
                subscribed.Changed -= PendingChanged;
            }
            subscribed = Pending;
            if (subscribed is not null)
            {
                subscribed.Changed += PendingChanged;
            }
        }
        // Switched back to reading from outside: the edit button takes the focus once it is drawn.
        if (wasEditing && !Editing && pendingFocus is null)
        {
            pendingFocus = FocusEditAsync;
        }
        // Remembered after the check above, so the next pass can tell that editing was switched
        // off from outside.
        wasEditing = Editing;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (pendingFocus is null)
        {
            return;
        }
        // Cleared before it runs, so a draw the focus call causes does not run it again.
        Func<Task> take = pendingFocus;
        pendingFocus = null;
        await take();
    }

    /// <summary>Switches to editing, unless somebody has said it may not be.</summary>
    /// <remarks>
    /// Asks what is stored first, where the record reads what is stored and has not been changed
    /// yet.
    /// </remarks>
    private async Task EditAsync()
    {
        if (!string.IsNullOrWhiteSpace(EditDisabledReason) || reading)
        {
            return;
        }
        // The stored copy is asked for only while nothing has been changed, so a draft is never
        // replaced by a read.
        if (Edited is { ReadsWhatIsStored: true, Changed: false } && !await StoredNowAsync())
        {
            return;
        }
        // Checked again after the read, because during it the component may have gone, or editing
        // may have been forbidden.
        if (gone.IsCancellationRequested || !CanEdit || !string.IsNullOrWhiteSpace(EditDisabledReason))
        {
            return;
        }
        Editing = true;
        // Set so that OnParametersSet does not take the parent's next pass for a switch back from
        // outside.
        wasEditing = true;
        // The first field takes the focus once the editing form is drawn.
        pendingFocus = FocusFirstFieldAsync;
        await EditingChanged.InvokeAsync(true);
    }

    /// <summary>
    /// Asks what the record reads now, says what that found, and reports whether the switch may
    /// go across.
    /// </summary>
    /// <remarks>
    /// A record read again goes on to editing with a notice; a deleted one stays at reading with a
    /// failure message. A read that failed is logged, and editing begins on what was last read.
    /// </remarks>
    private async Task<bool> StoredNowAsync()
    {
        reading = true;
        StoredNow outcome;
        try
        {
            // If the component goes away, the token cancels the read.
            outcome = await Edited!.RefreshAsync(gone.Token);
        }
        // The component went away while reading.
        catch (OperationCanceledException) when (gone.IsCancellationRequested)
        {
            return false;
        }
        catch (Exception failed)
        {
            Log.LogWarning(failed, "Edit could not read what is stored, and begins on what was read.");
            // A failed read counts as unchanged, so editing still begins on what was last read.
            outcome = StoredNow.Unchanged;
        }
        finally
        {
            reading = false;
        }
        if (gone.IsCancellationRequested)
        {
            return false;
        }
        switch (outcome)
        {
            case StoredNow.Refreshed:
                await OnReadAgain.InvokeAsync();
                Messages<ToastService>().Show(ToastKind.Notice,
                    Text["Record.ReadAgainBeforeEdit"]);
                return true;
            case StoredNow.Gone:
                FailureMessageService failures = Messages<FailureMessageService>();
                string words = Text["Record.DeletedBeforeEdit"].Value;
                // The deleted message is not shown again while the same words are still standing,
                // so repeated clicks do not pile them up.
                if (!failures.Standing().Any(standing => standing.Message == words))
                {
                    failures.Show(words);
                }
                // The switch stays at reading, so the focus goes back to the edit button after
                // this draw.
                pendingFocus = FocusEditAsync;
                StateHasChanged();
                return false;
            default:
                return true;
        }
    }

    /// <summary>The message service of the given kind, which has to be registered.</summary>
    private T Messages<T>()
    {
        T? service = Services.GetService<T>();
        if (service is null)
        {
            throw new InvalidOperationException(
                "The record edited reads what is stored, and Edit may say what it found, but "
                    + $"{typeof(T).Name} is not registered: call AddMessages().");
        }
        return service;
    }

    /// <summary>
    /// Puts the draft back: nothing is saved, and the record's own values come up behind this
    /// form.
    /// </summary>
    private async Task CancelAsync()
    {
        // Values still behind are settled first, so that none arrives after the draft is put back.
        if (Edited is not null && Pending?.IsAnyBehind == true)
        {
            // Settled only when there is a record to put back; otherwise pending values are left
            // alone.
            await Pending.SettleAsync();
        }
        Edited?.Revert();
        await OnCancel.InvokeAsync();
        Editing = false;
        wasEditing = false;
        // The edit button takes the focus once reading is drawn again.
        pendingFocus = FocusEditAsync;
        await EditingChanged.InvokeAsync(false);
    }

    /// <summary>The first field of the open panel, which is where an edit begins; the save button when there is none.</summary>
    private async Task FocusFirstFieldAsync()
    {
        FieldArea? area = FocusOnEdit?.Invoke();
        if (area is not null)
        {
            // The script module is imported once and kept until disposal.
            script ??= await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
            if (await script.InvokeAsync<bool>("focusFirstField", area.Element))
            {
                return;
            }
        }
        // Falls back to the save button only while still editing; if editing ended meanwhile
        // nothing is focused.
        await FocusAsync(Editing ? saveButton : null);
    }

    /// <summary>The edit button, which is where reading puts the focus again once the edit is put back.</summary>
    private Task FocusEditAsync()
    {
        // Nothing is focused while editing or when the edit button is not drawn.
        return Editing || !CanEdit ? Task.CompletedTask : FocusAsync(editButton);
    }

    private static async Task FocusAsync(Button? control)
    {
        if (control is not null)
        {
            await control.FocusAsync();
        }
    }

    /// <summary>The chord the save works with, from <see cref="KeyboardShortcuts"/>.</summary>
    internal static string SaveKeys { get; } =
        string.Concat(KeyboardShortcuts.SaveForm.AriaKeyShortcuts, " ", KeyboardShortcuts.SaveFormOnApple.AriaKeyShortcuts);
}
