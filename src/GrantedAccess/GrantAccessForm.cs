using Misadex.Application.GrantedAccess;
using Misadex.Application.GrantedAccess.GrantAccess;
using Misadex.Application.People;
using Misadex.Application.Results;
using Misadex.Application.Security;
using Misadex.Web.Components.Dialogues;
using Misadex.Web.Components.Failures;
using Misadex.Web.Components.Fields;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.GrantedAccess;

/// <summary>
/// The dialogue in which somebody is granted an access profile to a piece of data. The person
/// receiving access is chosen from those offered, and the profile from those given.
/// </summary>
/// <remarks>
/// Which profiles can be granted — and the description of each that substitutes for its bare
/// name — are supplied by the caller. The grant itself comes back as the saved value.
/// </remarks>
public partial class GrantAccessForm : ComponentBase
{
    /// <summary>
    /// The dialogue this form renders within, if it was opened as one.
    /// </summary>
    [CascadingParameter]
    public OpenDialogue<AccessGrant>? Dialogue { get; set; }

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = default!;

    [Inject]
    private GrantAccess Grant { get; set; } = default!;

    /// <summary>
    /// This form's heading, in place of the default one.
    /// </summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>
    /// Those the choice of the person to grant access to is made from.
    /// </summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<KnownPerson> PeopleToGrant { get; set; } = Array.Empty<KnownPerson>();

    /// <summary>
    /// Those the choice of access profile is made from.
    /// </summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<AccessProfile> Profiles { get; set; } = Array.Empty<AccessProfile>();

    /// <summary>
    /// The description offered for each choice of access profile, to stand where the bare
    /// name would. A profile without one is offered by its name alone.
    /// </summary>
    [Parameter]
    public Func<string, string>? ProfileDescription { get; set; }

    /// <summary>
    /// The display name of an access profile, in the language the person reading is in. Required
    /// of every grant form, so that the choice is offered in words and not as the stable name a
    /// grant is kept under.
    /// </summary>
    [Parameter, EditorRequired]
    public Func<string, string> ProfileName { get; set; } = name => name;

    private KnownPerson? person;
    private string? profile;
    private IReadOnlyList<ResultError>? errors;
    private bool busy;

    /// <summary>
    /// The names of the profiles the choice is offered from, in the order given.
    /// </summary>
    private IReadOnlyList<string> ProfileNames
    {
        get
        {
            var names = new List<string>();
            // The stable names are the option values, so the bound profile is the name a grant is
            // kept under. ProfileText turns each one into display words only when it is shown.
            names.AddRange(Profiles.Select(declared => declared.Name));
            return names.AsReadOnly();
        }
    }

    /// <summary>
    /// The words by which a person is offered, which are their name and what tells them apart.
    /// </summary>
    private static string PersonText(KnownPerson? candidate) =>
        candidate is null ? string.Empty :
        string.IsNullOrEmpty(candidate.Detail) ? candidate.Name :
        candidate.Name + " (" + candidate.Detail + ")";

    /// <summary>
    /// The words by which the chosen profile is offered — its display name, and only its display
    /// name, the name being what the grant is kept under.
    /// </summary>
    private string ProfileText(string? name) =>
        name is null ? string.Empty : ProfileName(name);

    /// <summary>
    /// The description offered for the chosen profile, if there is one for it.
    /// </summary>
    private RenderFragment? ChosenDescription
    {
        get
        {
            // With no profile chosen, there is nothing to describe.
            if (profile is not { } chosen)
            {
                return null;
            }

            var description = ProfileDescription?.Invoke(chosen);
            // A missing or empty description gives null, so no note is rendered rather than an
            // empty one.
            return description is null or { Length: 0 } ? null : content => content.AddContent(0, description);
        }
    }

    private async Task SaveAsync()
    {
        var validation = new List<ResultError>();
        if (person is null)
        {
            validation.Add(ResultError.Validation(
                "GrantedAccess.PersonRequired", "No person is chosen.", "Person"));
        }

        if (profile is null)
        {
            validation.Add(ResultError.Validation(
                "GrantedAccess.ProfileRequired", "No access profile is chosen.", "Profile"));
        }

        // Both checks run before returning, so with neither chosen the form reports two errors at
        // once. Their field names, "Person" and "Profile", match the Field values in the markup,
        // which is how each error reaches its own field.
        if (validation.Count > 0)
        {
            // This replaces any earlier errors, including those from a failed save.
            errors = validation;
            return;
        }

        busy = true;
        // The grant is sent with the person's identity and name and the profile's stable name,
        // never its display name. Busy is raised before the await so the form shows as working
        // while the grant runs.
        var result = await Grant.ExecuteAsync(
            new GrantAccessInput(person!.Identity, person.Name, profile!));
        busy = false;
        if (result.IsSuccess)
        {
            // The saved grant is handed back to whoever opened the dialogue.
            await Dialogue!.CloseAsSavedAsync(result.Value!);
        }
        else
        {
            // The errors from the grant are shown on the matching fields and in the general
            // failure area, and they stay until the next save.
            errors = result.Errors;
        }
    }
}
