/*
 * A Blazor dialogue form, built by hand in BuildRenderTree, that lets a person pick a language and
 * a colour mode and saves them through ChangePreferences. It takes its starting choices from Kept
 * and binds each choice field to a private field. On save it runs the use case. It then either
 * closes the cascaded dialogue with the saved preferences or keeps the returned error to show
 * under the fields. The same errors list goes to both choice fields and to the failure display.
 */
using Misadex.Application.People;
using Misadex.Application.People.ChangePreferences;
using Misadex.Application.Results;
using Misadex.Application.Security;
using Misadex.Web.Components.Dialogues;
using Misadex.Web.Components.Failures;
using Misadex.Web.Components.Fields;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.Components.People;

/// <summary>How a person reads the things that can differ from culture to culture: the language and the colour mode.</summary>
public class ChangePreferencesForm : ComponentBase
{
    private string? language;
    private string? colourMode;
    /// <summary>
    /// Replaced, not added to, on each failed save; a successful save closes the dialogue instead
    /// of clearing it.
    /// </summary>
    private IReadOnlyList<ResultError>? errors;
    /// <summary>
    /// Passed to DialogueForm as Busy while the save call is awaited.
    /// </summary>
    private bool busy;

    /// <summary>
    /// SaveAsync dereferences this with !, so the form must be rendered inside an open dialogue of
    /// PersonPreferences.
    /// </summary>
    [CascadingParameter]
    public OpenDialogue<PersonPreferences>? Dialogue { get; set; }

    /// <summary>Whose preferences these are.</summary>
    [Parameter, EditorRequired]
    public UserIdentity Person { get; set; } = null!;

    /// <summary>What they chose before, shown as the starting choice.</summary>
    [Parameter]
    public PersonPreferences? Kept { get; set; }

    /// <summary>The person's name, shown in the title.</summary>
    [Parameter, EditorRequired]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Runs once, so a later change to Kept does not reset choices already made.
    /// </summary>
    protected override void OnInitialized()
    {
        language = Kept?.Language;
        colourMode = Kept?.ColourMode;
    }

    /// <summary>
    /// Resolved optionally: with no SupportedLanguages registered, the language list is empty and
    /// LanguageText receives null.
    /// </summary>
    private SupportedLanguages? Languages
        => Services.GetService(typeof(SupportedLanguages)) as SupportedLanguages;

    /// <summary>
    /// Built anew on each read, and so on each render, from the culture names of the supported
    /// languages.
    /// </summary>
    private IReadOnlyList<string> LanguageOptions
    {
        get
        {
            var options = new List<string>();
            options.AddRange(Languages?.All.Select(choice => choice.Culture) ?? Array.Empty<string>());
            return options;
        }
    }

    private string LanguageText(string culture)
        => PreferenceWords.Language(Languages, culture);

    private string ColourModeText(string mode)
        => PreferenceWords.ColourMode(Text, mode);

    private async Task SaveAsync()
    {
        // Set before the await, so the render Blazor does at the first await shows the form busy.
        busy = true;
        var saved = await Change.ExecuteAsync(new ChangePreferencesInput(Person, language, colourMode, true));
        busy = false;

        if (saved.IsSuccess)
        {
            // Hands the saved value back to whoever opened the dialogue.
            await Dialogue!.CloseAsSavedAsync(saved.Value!);
        }
        else
        {
            errors = [saved.Error!];
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DialogueForm>(0);
        builder.AddComponentParameter(1, "Title", (string)Text["Person.PreferencesOf", Name]);
        builder.AddComponentParameter(2, "OnSave", EventCallback.Factory.Create(this, new Func<Task>(SaveAsync)));
        builder.AddComponentParameter(3, "Busy", busy);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(form =>
        {
            form.OpenComponent<FieldArea>(5);
            form.AddComponentParameter(6, "EditMode", (bool?)true);
            form.AddAttribute(7, "ChildContent", (RenderFragment)(fields =>
            {
                // AddChoice takes nine sequence numbers from its start, 8 to 16 here and 18 to 26
                // below, which is why the markup between uses 17 and 27.
                AddChoice(fields, 8, Text["Person.Language"], LanguageOptions, LanguageText, "Language", language, value => language = value);
                fields.AddMarkupContent(17, "\n        ");
                AddChoice(fields, 18, Text["ColourMode.Name"], ChangePreferences.ColourModes, ColourModeText, "ColourMode", colourMode, value => colourMode = value);
            }));
            form.CloseComponent();
            form.AddMarkupContent(27, "\n    ");
            form.OpenComponent<OperationFailure>(28);
            form.AddComponentParameter(29, "Errors", errors);
            form.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void AddChoice(
        RenderTreeBuilder builder,
        int sequence,
        string label,
        IReadOnlyList<string> options,
        Func<string, string> optionText,
        string field,
        string? value,
        Action<string> changed)
    {
        builder.OpenComponent<ChoiceField<string>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Label", label);
        builder.AddComponentParameter(sequence + 2, "Options", options);
        builder.AddComponentParameter(sequence + 3, "OptionText", optionText);
        builder.AddComponentParameter(sequence + 4, "NoChoice", (string)Text["Person.NotChosen"]);
        builder.AddComponentParameter(sequence + 5, "Errors", errors);
        builder.AddComponentParameter(sequence + 6, "Field", field);
        builder.AddComponentParameter(sequence + 7, "Value", value);
        // Created with this as receiver, so after storing the value the component re-renders and
        // sends the new Value back, keeping the binding two-way.
        builder.AddComponentParameter(sequence + 8, "ValueChanged", EventCallback.Factory.Create<string>(this, changed));
        builder.CloseComponent();
    }

    [Inject]
    private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    [Inject]
    private IServiceProvider Services { get; set; } = null!;

    [Inject]
    private ChangePreferences Change { get; set; } = null!;
}
