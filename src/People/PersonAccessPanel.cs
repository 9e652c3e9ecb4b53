/*
 * Shows a person's access as one row per area, plus a leading administration row when the output
 * carries administration, and lets each row be changed through a dialogue or revoked outright.
 * OnParametersSet rebuilds the rows from Output on every parameter set, so held names, grantable
 * profiles and display text follow the latest output. Both actions report success by raising
 * Changed and showing a toast, while a failed revoke is kept in failure and rendered above the
 * panel. The busy flag, set during a revoke, disables the buttons of every row until it finishes.
 */
using Misadex.Application.Results;
using Misadex.Application.People.ReadPerson;
using Misadex.Application.Security;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Dialogues;
using Misadex.Web.Components.Failures;
using Misadex.Web.Components.GrantedAccess;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Messages;
using Misadex.Web.Components.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.People;

/// <summary>A person's access by area, each row opening the shared change form.</summary>
public sealed class PersonAccessPanel : ComponentBase
{
    /// <summary>The person's access and areas.</summary>
    [Parameter, EditorRequired]
    public PersonOutput Output { get; set; } = null!;

    /// <summary>Names a profile.</summary>
    [Parameter]
    public Func<string, string> ProfileName { get; set; } = name => name;

    /// <summary>The description of a profile.</summary>
    [Parameter]
    public Func<string, string>? ProfileDescription { get; set; }

    /// <summary>Names an area.</summary>
    [Parameter]
    public Func<string, string> AreaName { get; set; } = name => name;

    /// <summary>The panel's heading level.</summary>
    [Parameter]
    public int Level { get; set; } = 2;

    /// <summary>The panel's glyph.</summary>
    [Parameter]
    public Glyph? PanelGlyph { get; set; } = Glyph.Access;

    /// <summary>Raised once access has changed.</summary>
    [Parameter]
    public EventCallback Changed { get; set; }

    /// <summary>
    /// Row key of the administration row, handed to the row list as RowKey alongside the area keys.
    /// </summary>
    private const string AdministrationKey = "\0administration";

    /// <summary>
    /// Rows rendered by RenderAreas; replaced wholesale by OnParametersSet, never edited in place.
    /// </summary>
    private List<AreaRow> areas = [];
    /// <summary>
    /// Last revoke error, passed to OperationFailure; both actions clear it before starting.
    /// </summary>
    private ResultError? failure;
    /// <summary>
    /// True only while RevokeAsync is running; feeds the Disabled parameter of both row actions.
    /// </summary>
    private bool busy;

    /// <summary>
    /// Materialized into a list because RowsOf is a lazy iterator and RenderAreas hands the rows on
    /// as an IReadOnlyList.
    /// </summary>
    protected override void OnParametersSet() =>
        areas = RowsOf(Output).ToList();

    private IEnumerable<AreaRow> RowsOf(PersonOutput person)
    {
        // The administration row may grant only profiles that no area grants: with all profiles
        // P1, P2 and P3 and areas granting P1 and P2, it offers P3 alone.
        if (person.Administration != null)
            yield return Row(AdministrationKey, Text["Person.Administration"].Value, person.Administration.Held,
                AccessProfile.All.Where(profile => !person.Areas.Any(area => area.All.Contains(profile))).ToList());

        // Area rows follow in the output's order, each grantable set being exactly that area's
        // All.
        foreach (var area in person.Areas)
            yield return Row(area.Key, AreaName(area.Key), area.Held, area.All.ToList());

        yield break;

        // Formats held names for display: none gives a dash; held a and b, with b among
        // UnknownProfiles, give ProfileName(a), a comma and space, then the Undeclared text naming
        // b.
        AreaRow Row(string key, string title, IReadOnlyList<string> held, IReadOnlyList<AccessProfile> grantable) =>
            new(key, title, held, grantable, held.Count == 0 ? "–" : string.Join(", ",
                held.Select(name => person.UnknownProfiles.Contains(name) ? Text["Person.Undeclared", name].Value
                    : ProfileName(name))));
    }

    /// <summary>
    /// Opens the shared change form for one row; only a saved result raises Changed and shows the
    /// toast, while a cancelled one leaves rows and failure untouched.
    /// </summary>
    private async Task ChangeAsync(AreaRow row)
    {
        failure = null;

        // HeldBy ignores the identity it is given and returns this row's held names, so the form
        // starts from what the person holds in this area.
        var result = await Dialogues.OpenAsync<ChangeAccessForm, UserIdentity>(new()
        {
            ["Person"] = Output.Person,
            ["Profiles"] = row.Grantable,
            ["HeldBy"] = (Func<UserIdentity, IReadOnlyList<string>>)(_ => row.Held),
            ["ProfileName"] = ProfileName,
            ["ProfileDescription"] = ProfileDescription,
            ["Title"] = Text["GrantedAccess.ChangeIn", row.Title].Value,
        });

        if (!result.IsSaved)
            return;

        // The name is read before Changed, whose handler may reread the person and replace Output,
        // so the toast names the person as shown when the change was made.
        var name = Output.Person.Name;
        await Changed.InvokeAsync();
        Toasts.Show(ToastKind.Success, Text["GrantedAccess.AccessChanged", name].Value);
    }

    /// <summary>
    /// Revokes the profiles a row holds outright. Reached only through the confirming dialogue.
    /// </summary>
    private async Task RevokeAsync(AreaRow row)
    {
        failure = null;
        busy = true;

        try
        {
            var name = Output.Person.Name;
            // ChangeAccess is resolved from the service provider on each revoke; the request
            // carries the person's identity, null, an empty list and the row's held names.
            var changed = await Services.GetRequiredService<Application.GrantedAccess.ChangeAccess.ChangeAccess>()
                .ExecuteAsync(new(Output.Person.Identity, null, [], row.Held), default);

            // On failure Changed is not raised, so the rows stay as they were and the error is
            // rendered above the panel.
            if (!changed.IsSuccess)
            {
                failure = changed.Error;
                return;
            }

            await Changed.InvokeAsync();
            Toasts.Show(ToastKind.Success, Text["Person.Revoked", name, row.Title].Value);
        }
        finally
        {
            // Cleared in finally so that a thrown exception does not leave every button disabled.
            busy = false;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Rendered on every pass, with failure passed even when it is null.
        builder.OpenComponent<OperationFailure>(0);
        builder.AddComponentParameter(1, "Error", failure);
        builder.CloseComponent();

        builder.OpenComponent<Panel>(2);
        builder.AddComponentParameter(3, "Title", Text["Person.Access"].Value);
        builder.AddComponentParameter(4, "Glyph", PanelGlyph);
        builder.AddComponentParameter(5, "Level", Level);
        // The note is set only when the person output carries a Deactivation.
        builder.AddComponentParameter(6, "Note",
            Output.Deactivation == null ? null : Text["Person.AccessCountsForNothing"].Value);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)RenderAreas);
        builder.CloseComponent();
    }

    private void RenderAreas(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RowList<AreaRow>>(0);
        builder.AddComponentParameter(1, "Items", (IReadOnlyList<AreaRow>)areas);
        builder.AddComponentParameter(2, "Caption", Text["Person.Access"].Value);
        // Rows are keyed by area key or the administration key, so the list can match rows across
        // the rebuilds in OnParametersSet.
        builder.AddComponentParameter(4, "RowKey", (Func<AreaRow, object>)(row => row.Key));
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)RenderColumns);
        builder.AddComponentParameter(6, "Empty", (RenderFragment)RenderEmpty);
        builder.CloseComponent();
    }

    private void RenderColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<LeadColumn<AreaRow>>(0);
        builder.AddComponentParameter(1, "Heading", Text["Person.Area"].Value);
        builder.AddComponentParameter(2, "Title", (Func<AreaRow, string>)(row => row.Title));
        builder.CloseComponent();

        builder.OpenComponent<TextColumn<AreaRow>>(3);
        builder.AddComponentParameter(4, "Heading", Text["Person.Profiles"].Value);
        builder.AddComponentParameter(5, "Value", (Func<AreaRow, string>)(row => row.HeldText));
        builder.AddComponentParameter(6, "Share", 1);
        builder.CloseComponent();

        builder.OpenComponent<ActionsColumn<AreaRow>>(7);
        builder.AddComponentParameter(8, "Heading", Text["GrantedAccess.Actions"].Value);
        builder.AddAttribute(9, "ChildContent", (RenderFragment<AreaRow>)RenderActions);
        builder.CloseComponent();
    }

    private RenderFragment RenderActions(AreaRow row) => builder =>
    {
        // Change is offered only when the row has at least one profile to grant.
        if (row.Grantable.Count > 0)
        {
            builder.OpenComponent<Button>(0);
            builder.AddComponentParameter(1, "Kind", (ButtonKind?)ButtonKind.Neutral);
            builder.AddComponentParameter(2, "Glyph", (Glyph?)Glyph.Edit);
            builder.AddComponentParameter(3, "type", "button");
            builder.AddComponentParameter(4, "aria-haspopup", "dialog");
            builder.AddComponentParameter(5, "Disabled", busy);
            builder.AddComponentParameter(6, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeAsync(row)));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
                content.AddContent(0, Text["GrantedAccess.Change"].Value)));
            builder.CloseComponent();
        }

        // Revoke is offered only when the row holds a profile; a row with neither shows no action.
        if (row.Held.Count > 0)
        {
            // Sequence numbers continue from the change button because both actions can render in
            // the same fragment.
            builder.OpenComponent<ConfirmedActionDialogue>(8);
            builder.AddComponentParameter(9, "Kind", (ButtonKind?)ButtonKind.Destructive);
            builder.AddComponentParameter(10, "Glyph", (Glyph?)Glyph.Delete);
            builder.AddComponentParameter(11, "Disabled", busy);
            builder.AddComponentParameter(12, "Question",
                Text["Person.RevokeQuestion", Output.Person.Name, row.Title].Value);
            builder.AddComponentParameter(13, "Label", Text["GrantedAccess.Revoke"].Value);
            builder.AddComponentParameter(14, "ConfirmLabel", Text["GrantedAccess.RevokeConfirm"].Value);
            builder.AddComponentParameter(15, "CloseLabel", Text["GrantedAccess.Keep"].Value);
            // RevokeAsync is reached only here, after the question naming the person and the row's
            // title is confirmed.
            builder.AddComponentParameter(16, "OnConfirm", EventCallback.Factory.Create(this, () => RevokeAsync(row)));
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(0, "p");
                content.AddContent(1, Text["Person.RevokeExplained", row.HeldText].Value);
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    };

    /// <summary>
    /// Passed as the row list's Empty content, for an output with no administration and no areas.
    /// </summary>
    private void RenderEmpty(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "empty-state");
        builder.OpenElement(2, "p");
        builder.AddContent(3, Text["GrantedAccess.AreaEmpty"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    [Inject]
    private ToastService Toasts { get; set; } = null!;

    [Inject]
    private DialogueService Dialogues { get; set; } = null!;

    [Inject]
    private IServiceProvider Services { get; set; } = null!;

    /// <summary>
    /// Held keeps the raw profile names for the form and the revoke request; HeldText is the
    /// formatted form shown in the profiles column and the revoke explanation.
    /// </summary>
    private sealed record AreaRow(string Key, string Title, IReadOnlyList<string> Held,
        IReadOnlyList<AccessProfile> Grantable, string HeldText);
}
