using Misadex.Application.People;
using Misadex.Application.People.ActivatePerson;
using Misadex.Application.People.DeactivatePerson;
using Misadex.Application.People.ReadPerson;
using Misadex.Application.Results;
using Misadex.Application.Security;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Dialogues;
using Misadex.Web.Components.Fields;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Messages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.People;

/// <summary>
/// A person's detail: their name, whether they are still active, and when they were first and last seen. Below it
/// are the profiles granted to them and their own preferences for language and colours.
/// </summary>
/// <remarks>
/// Where allowed, a person can be deactivated or activated again from the panel's header, and their preferences
/// changed in a dialogue.
/// </remarks>
public sealed class PersonView : ComponentBase
{
    private const string AdministrationKey = "\0administration";

    private PersonOutput? output;
    private ResultError? failure;
    private bool busy;

    // The identity that was last read, so a re-render of the same person re-reads nothing.
    private UserIdentity? read;

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    [Inject]
    private ToastService Toasts { get; set; } = null!;

    [Inject]
    private DialogueService Dialogues { get; set; } = null!;

    [Inject]
    private IServiceProvider Services { get; set; } = null!;

    [Inject]
    private ReadPerson Read { get; set; } = null!;

    /// <summary>The person to show, by how they identified themselves.</summary>
    [Parameter]
    [EditorRequired]
    public UserIdentity Person { get; set; } = null!;

    /// <summary>What a profile means around here; nothing, when none is given.</summary>
    [Parameter]
    public Func<string, string>? ProfileDescription { get; set; }

    /// <summary>Anything more to show below the person.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>What a given area is called in this account's words; the area's own name, when there is none.</summary>
    [Parameter]
    public Func<string, string> AreaName { get; set; } = name => name;

    /// <summary>What a profile is called in this account's words; the profile's own name, when there is none.</summary>
    [Parameter]
    public Func<string, string> ProfileName { get; set; } = name => name;

    /// <summary>The depth of the panels; 2 unless given.</summary>
    [Parameter]
    public int Level { get; set; } = 2;

    /// <summary>What the person's panel carries as its mark.</summary>
    [Parameter]
    public Glyph? PersonGlyph { get; set; } = Glyph.Person;

    /// <summary>What the access panel carries as its mark.</summary>
    [Parameter]
    public Glyph? AccessGlyph { get; set; } = Glyph.Access;

    /// <summary>What the preferences panel carries as its mark.</summary>
    [Parameter]
    public Glyph? PreferencesGlyph { get; set; } = Glyph.Preferences;

    /// <summary>The languages the account offers; none, where no such service is registered.</summary>
    private SupportedLanguages? Languages => Services.GetService<SupportedLanguages>();

    protected override async Task OnParametersSetAsync()
    {
        // Parameters are set again on every parent render; comparing against the identity last
        // read keeps that from calling the reader each time. The comparison is by equality on the
        // identity value, so a new but equal identity also reads nothing.
        if (Person == read) return;
        read = Person;
        // A failure from an earlier person must not stay on screen above a different person's
        // detail.
        failure = null;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        var person = Person;
        var result = await Read.ExecuteAsync(person);
        // A read for a person who is no longer shown is dropped.
        if (person != read) return;
        if (!result.IsSuccess)
        {
            // The output is cleared with the error, so the panels disappear rather than show a
            // person who could not be read.
            failure = result.Error;
            output = null;
            return;
        }

        output = result.Value;
    }

    /// <summary>
    /// Opens the dialogue for the person's language and colours; once saved, the person is read again and a toast
    /// says so.
    /// </summary>
    private async Task ChangePreferencesAsync()
    {
        failure = null;
        var outcome = await Dialogues.OpenAsync<ChangePreferencesForm, PersonPreferences>(new Dictionary<string, object?>
        {
            [nameof(ChangePreferencesForm.Person)] = Person,
            [nameof(ChangePreferencesForm.Name)] = output!.Person.Name,
            [nameof(ChangePreferencesForm.Kept)] = output.Preferences
        });
        if (!outcome.IsSaved) return;

        // Read again before the toast, so the name in it and the panel below both come from the
        // saved state.
        await LoadAsync();
        // If the re-read failed, the output is now null and its failure is shown instead; the
        // toast depends on the re-read having succeeded.
        if (output is null) return;
        Toasts.Show(ToastKind.Success, Text["Person.PreferencesChanged", output.Person.Name]);
    }

    private Task DeactivateAsync() => WorkAsync(async () =>
    {
        // Resolved on demand rather than injected, so the view still renders where deactivation is
        // never offered.
        var result = await Services.GetRequiredService<DeactivatePerson>()
            .ExecuteAsync(new DeactivatePersonInput(Person, output!.Person.Name));
        // The toast text is built here, while the output still holds the name from before the
        // re-read that follows.
        return (result.IsSuccess ? null : result.Error, Text["Person.DeactivatedToast", output.Person.Name].Value);
    });

    private Task ActivateAsync() => WorkAsync(async () =>
    {
        // Activation needs only the identity, unlike deactivation, which also carries the name.
        var result = await Services.GetRequiredService<ActivatePerson>().ExecuteAsync(new ActivatePersonInput(Person));
        return (result.IsSuccess ? null : result.Error, Text["Person.ActivatedToast", output!.Person.Name].Value);
    });

    /// <summary>
    /// Runs a deactivation or an activation while the buttons are disabled; on success the person is read again and
    /// the given toast is shown, on failure the error is.
    /// </summary>
    private async Task WorkAsync(Func<Task<(ResultError? Error, string Done)>> change)
    {
        // Clearing the failure first means a retry that succeeds leaves no stale error behind.
        failure = null;
        // While busy, every header button renders disabled, so a second click cannot start a
        // change over the first.
        busy = true;
        try
        {
            var (error, done) = await change();
            if (error is not null)
            {
                failure = error;
                // On failure the person is not read again; the page keeps showing the state from
                // before the attempt.
                return;
            }

            await LoadAsync();
            Toasts.Show(ToastKind.Success, done);
        }
        finally
        {
            // Cleared in finally, so a thrown exception from the change or the re-read still
            // re-enables the buttons.
            busy = false;
        }
    }

    /// <summary>A day in the reader's own culture's short date pattern.</summary>
    private static string Day(DateTimeOffset at) => at.ToLocalTime().ToString("d", System.Globalization.CultureInfo.CurrentCulture);

    /// <summary>When somebody was around, to the minute; <c>–</c> when nothing was kept.</summary>
    private static string Seen(DateTimeOffset? at) => at is null ? "–" : at.Value.ToLocalTime().ToString("g", System.Globalization.CultureInfo.CurrentCulture);

    /// <summary>
    /// Any failure, then a panel headed by the person's name over their note with their state and history in fields,
    /// the access panel, and the preferences panel. Nothing but the failure is rendered while the person is unread.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Rendered always, even with no output, so a failed read still shows its error.
        builder.OpenComponent<Failures.OperationFailure>(0);
        builder.AddComponentParameter(1, "Error", failure);
        builder.CloseComponent();

        if (output is not null)
        {
            builder.OpenComponent<Controls.Panel>(2);
            builder.AddComponentParameter(3, "Title", output.Person.Name);
            builder.AddComponentParameter(4, "Glyph", PersonGlyph);
            builder.AddComponentParameter(5, "Note", output.Person.Detail);
            builder.AddComponentParameter(6, "Level", Level);
            builder.AddComponentParameter(7, "HeaderActions", ActionsOf());
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(builder2 =>
            {
                builder2.OpenComponent<FieldArea>(9);
                builder2.AddComponentParameter(10, "EditMode", (bool?)false);
                builder2.AddAttribute(11, "ChildContent", (RenderFragment)(builder3 =>
                {
                    // Only accounts that keep deactivations show a state at all; elsewhere neither
                    // "active" nor "deactivated" is claimed.
                    if (output.KeepsDeactivations)
                    {
                        builder3.OpenComponent<ValueField>(12);
                        builder3.AddComponentParameter(13, "Label", Text["Person.State"].Value);
                        builder3.AddAttribute(14, "ChildContent", (RenderFragment)(builder4 =>
                        {
                            if (output.Deactivation is { } deactivation)
                            {
                                builder4.OpenComponent<Controls.Marker>(15);
                                builder4.AddComponentParameter(16, "Shape", MarkerShape.Pill);
                                builder4.AddComponentParameter(17, "Tone", MarkerTone.Attention);
                                builder4.AddComponentParameter(18, "Glyph", (Glyph?)Glyph.Deactivated);
                                builder4.AddAttribute(19, "ChildContent", (RenderFragment)(builder5 => builder5.AddContent(20, Text["Person.Deactivated"].Value)));
                                builder4.CloseComponent();
                                builder4.AddMarkupContent(21, "\n                        ");
                                builder4.OpenElement(22, "span");
                                builder4.AddContent(23, Text["Person.DeactivatedBy", Day(deactivation.DeactivatedAt),
                                    deactivation.DeactivatedByName ?? deactivation.DeactivatedBy!.Value].Value);
                                builder4.CloseElement();
                                // Returning here keeps "active" from being written after a
                                // deactivated marker.
                                return;
                            }

                            builder4.AddContent(24, Text["Person.Active"].Value);
                        }));
                        builder3.CloseComponent();
                    }

                    if (output.KnowsSeen)
                    {
                        builder3.OpenComponent<ValueField>(25);
                        builder3.AddComponentParameter(26, "Label", Text["Person.FirstSeen"].Value);
                        builder3.AddComponentParameter(27, "Value", Seen(output.FirstSeen));
                        builder3.CloseComponent();
                        builder3.AddMarkupContent(28, "\n                ");
                        builder3.OpenComponent<ValueField>(29);
                        builder3.AddComponentParameter(30, "Label", Text["Person.LastSeen"].Value);
                        builder3.AddComponentParameter(31, "Value", Seen(output.LastSeen));
                        builder3.CloseComponent();
                    }
                }));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();

            if (output.ShowsAccess)
            {
                builder.OpenComponent<PersonAccessPanel>(32);
                builder.AddComponentParameter(33, "Output", output);
                builder.AddComponentParameter(34, "AreaName", AreaName);
                builder.AddComponentParameter(35, "ProfileName", ProfileName);
                builder.AddComponentParameter(36, "ProfileDescription", ProfileDescription);
                builder.AddComponentParameter(37, "Level", Level);
                builder.AddComponentParameter(38, "PanelGlyph", AccessGlyph);
                // Changes made in the access panel re-read the whole person, so every panel
                // reflects them.
                builder.AddComponentParameter(39, "Changed", EventCallback.Factory.Create(this, LoadAsync));
                builder.CloseComponent();
            }

            if (output.KeepsPreferences)
            {
                builder.OpenComponent<Controls.Panel>(40);
                builder.AddComponentParameter(41, "Title", Text["Person.Preferences"].Value);
                builder.AddComponentParameter(42, "Glyph", PreferencesGlyph);
                builder.AddComponentParameter(43, "Level", Level);
                // The note only tells readers the preferences shown are their own.
                builder.AddComponentParameter(44, "Note", output.IsReader ? Text["Person.PreferencesOwn"].Value : null);
                builder.AddComponentParameter(45, "HeaderActions", PreferenceActionsOf());
                builder.AddAttribute(46, "ChildContent", (RenderFragment)(builder2 =>
                {
                    builder2.OpenComponent<FieldArea>(47);
                    builder2.AddComponentParameter(48, "EditMode", (bool?)false);
                    builder2.AddAttribute(49, "ChildContent", (RenderFragment)(builder3 =>
                    {
                        builder3.OpenComponent<ValueField>(50);
                        builder3.AddComponentParameter(51, "Label", Text["Person.Language"].Value);
                        // A missing preferences record and a missing language both show as "not
                        // chosen".
                        builder3.AddComponentParameter(52, "Value", output.Preferences?.Language is { } language
                            ? PreferenceWords.Language(Languages, language) : Text["Person.NotChosen"].Value);
                        builder3.CloseComponent();
                        builder3.AddMarkupContent(53, "\n                ");
                        builder3.OpenComponent<ValueField>(54);
                        builder3.AddComponentParameter(55, "Label", Text["ColourMode.Name"].Value);
                        builder3.AddComponentParameter(56, "Value", output.Preferences?.ColourMode is { } mode
                            ? PreferenceWords.ColourMode(Text, mode) : Text["Person.NotChosen"].Value);
                        builder3.CloseComponent();
                    }));
                    builder2.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.AddContent(57, ChildContent);
        }
    }

    /// <summary>
    /// The header's action: a confirmed deactivation for an active person, a plain activation button for a
    /// deactivated one. None for a reader or anybody not allowed the change.
    /// </summary>
    private RenderFragment? ActionsOf()
    {
        // Readers never get these actions, so nobody can deactivate themselves from here; the
        // pattern also proves output is not null for the lambdas below.
        if (output is not { KeepsDeactivations: true, MayDeactivate: true, IsReader: false }) return null;

        // A deactivated person gets a plain button with no confirmation; only deactivation asks
        // first.
        if (output.Deactivation is not null)
        {
            return actions =>
            {
                actions.OpenComponent<Button>(71);
                actions.AddComponentParameter(72, "Kind", (ButtonKind?)ButtonKind.Neutral);
                actions.AddComponentParameter(73, "Glyph", (Glyph?)Glyph.Activate);
                actions.AddComponentParameter(74, "type", "button");
                actions.AddComponentParameter(75, "Disabled", busy);
                actions.AddComponentParameter(76, "onclick",
                    EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ActivateAsync));
                actions.AddAttribute(77, "ChildContent", (RenderFragment)(content => content.AddContent(78, Text["Person.Activate"].Value)));
                actions.CloseComponent();
                actions.AddMarkupContent(79, "\n");
            };
        }

        return actions =>
        {
            actions.OpenComponent<ConfirmedActionDialogue>(58);
            actions.AddComponentParameter(59, "Kind", (ButtonKind?)ButtonKind.Destructive);
            actions.AddComponentParameter(60, "Glyph", (Glyph?)Glyph.Deactivate);
            actions.AddComponentParameter(61, "Disabled", busy);
            actions.AddComponentParameter(62, "Question", Text["Person.DeactivateQuestion", output.Person.Name].Value);
            actions.AddComponentParameter(63, "Label", Text["Person.Deactivate"].Value);
            actions.AddComponentParameter(64, "ConfirmLabel", Text["Person.DeactivateConfirm"].Value);
            actions.AddComponentParameter(65, "CloseLabel", Text["Person.KeepActive"].Value);
            actions.AddComponentParameter(66, "OnConfirm", EventCallback.Factory.Create(this, DeactivateAsync));
            actions.AddAttribute(67, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(68, "p");
                content.AddContent(69, Text["Person.DeactivateExplained"].Value);
                content.CloseElement();
            }));
            actions.CloseComponent();
            actions.AddMarkupContent(70, "\n");
        };
    }

    /// <summary>
    /// The button that opens the preferences dialogue; none where the preferences may not be changed.
    /// </summary>
    private RenderFragment? PreferenceActionsOf()
    {
        // This check alone decides the button; unlike the header actions, it does not exclude the
        // reader.
        if (output is not { MayChangePreferences: true }) return null;

        return actions =>
        {
            actions.OpenComponent<Button>(80);
            actions.AddComponentParameter(81, "Kind", (ButtonKind?)ButtonKind.Neutral);
            actions.AddComponentParameter(82, "Glyph", (Glyph?)Glyph.Edit);
            actions.AddComponentParameter(83, "type", "button");
            actions.AddComponentParameter(84, "aria-haspopup", "dialog");
            actions.AddComponentParameter(85, "Disabled", busy);
            actions.AddComponentParameter(86, "onclick",
                EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ChangePreferencesAsync));
            actions.AddAttribute(87, "ChildContent", (RenderFragment)(content => content.AddContent(88, Text["GrantedAccess.Change"].Value)));
            actions.CloseComponent();
            actions.AddMarkupContent(89, "\n");
        };
    }
}
