/*
 * Reads a person through ReadPerson whenever the Person parameter changes and hands the output to
 * PersonAccessPanel, whose Changed callback rereads the same person so the panel rebuilds its rows
 * from fresh output. Read failures replace the output and are shown through OperationFailure.
 */
using Misadex.Application.People.ReadPerson;
using Misadex.Application.Results;
using Misadex.Application.Security;
using Misadex.Web.Components.Failures;
using Misadex.Web.Components.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.People;

/// <summary>A person's access, read where it is shown, with the panel that changes it.</summary>
public sealed class PersonAccessView : ComponentBase
{
    /// <summary>The person whose access is shown.</summary>
    [Parameter, EditorRequired]
    public UserIdentity Person { get; set; } = null!;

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

    /// <summary>
    /// Null until a read succeeds and again after a failed one, which hides the panel.
    /// </summary>
    private PersonOutput? output;
    private ResultError? failure;
    /// <summary>
    /// Identity last asked for; set before the read is awaited so that a read for an earlier person
    /// can tell it was superseded.
    /// </summary>
    private UserIdentity? read;

    protected override async Task OnParametersSetAsync()
    {
        // Rereads only when Person differs from the last one read, so parent re-renders with the
        // same person do not reload.
        if (Person != read)
        {
            read = Person;
            failure = null;
            await LoadAsync();
        }
    }

    private async Task LoadAsync()
    {
        // Captured before the await so the stale check compares the identity this particular read
        // was for.
        var person = Person;
        var result = await Read.ExecuteAsync(person, default);

        // A read for a person who is no longer shown is dropped.
        if (person != read)
        {
            return;
        }

        if (!result.IsSuccess)
        {
            failure = result.Error;
            output = null;
            return;
        }

        output = result.Value;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<OperationFailure>(0);
        builder.AddComponentParameter(1, "Error", failure);
        builder.CloseComponent();

        // The panel renders only for a loaded output whose ShowsAccess is true; otherwise only the
        // failure slot is rendered.
        if (output is { ShowsAccess: true })
        {
            builder.OpenComponent<PersonAccessPanel>(2);
            builder.AddComponentParameter(3, "Output", output);
            builder.AddComponentParameter(4, "AreaName", AreaName);
            builder.AddComponentParameter(5, "ProfileName", ProfileName);
            builder.AddComponentParameter(6, "ProfileDescription", ProfileDescription);
            builder.AddComponentParameter(7, "Level", Level);
            builder.AddComponentParameter(8, "PanelGlyph", PanelGlyph);
            // Changed rereads the same person; read still equals Person, so the new result is kept
            // and the panel receives it as its Output.
            builder.AddComponentParameter(9, "Changed", EventCallback.Factory.Create(this, LoadAsync));
            builder.CloseComponent();
        }
    }

    [Inject]
    private ReadPerson Read { get; set; } = null!;
}
