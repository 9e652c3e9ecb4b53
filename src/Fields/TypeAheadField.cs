/*
 * Renders a text input over a listbox of the options whose words match what is typed, and commits
 * the option chosen by click, Enter or Tab through ChangeAsync of the base field. Its state is the
 * typed words, whether the list is open, the index of the marked candidate, and the candidate list
 * that FindCandidates rebuilds on every parameter set, open and close. Open and Close reset the
 * marked index together with the list, because the index points into it. Leaving the input commits
 * a value only when the words were deleted and NoChoice is set. A script module is imported after
 * the first render and released on disposal.
 */
using Misadex.Application.Results;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Misadex.Web.Components.Fields
{
    /// <summary>
    /// A field to type some words and choose one of the <see cref="Options"/> that
    /// they are matching, for when the options are too many to list at all.
    /// </summary>
    public sealed class TypeAheadField<TValue> : FieldBase<TValue>, IAsyncDisposable
    {
        /// <summary>
        /// Passed to AttributesFor as the class of the input.
        /// </summary>
        private const string ControlClass = "field-control";
        private const string Module = "./_content/Misadex.Web.Components/misadex.js";
        /// <summary>
        /// Any negative index makes Marked null, so this value means no candidate is marked.
        /// </summary>
        private const int NoneMarked = -1;

        /// <summary>
        /// The values this field chooses from.
        /// </summary>
        [Parameter, EditorRequired]
        public IReadOnlyList<TValue> Options { get; set; } = [];

        /// <summary>
        /// The words to match and choose an option with. Defaults to
        /// <see cref="object.ToString"/> of the option.
        /// </summary>
        [Parameter]
        public Func<TValue, string> OptionText { get; set; } = value => value?.ToString() ?? string.Empty;

        /// <summary>
        /// Further words to show an option with, after the words it is chosen with.
        /// They are left out when blank.
        /// </summary>
        [Parameter]
        public Func<TValue, string> OptionDetail { get; set; }

        /// <summary>
        /// How to announce that the optional <see cref="FieldBase{TValue}.None"/> is held,
        /// for example "No choice". When set, the field can hold no option at all. When not
        /// set, the field has to hold an option.
        /// </summary>
        [Parameter]
        public string NoChoice { get; set; }

        /// <summary>
        /// How to decide whether an option matches the words typed, unless the built in
        /// case insensitive match is enough. Note that this replaces the built in match.
        /// </summary>
        [Parameter]
        public Func<TValue, string, bool> Match { get; set; }

        /// <summary>
        /// Used only from OnAfterRenderAsync and DisposeAsync, after the component has rendered.
        /// </summary>
        [Inject]
        private IJSRuntime JavaScript { get; set; }
        /// <summary>
        /// Resolves each announcement key, with the announcement's Words as its format argument.
        /// </summary>
        [Inject]
        private IStringLocalizer<ComponentText> Text { get; set; }

        /// <summary>
        /// Marked indexes into this list, so any code that rebuilds it must also reset or recompute
        /// the marked index.
        /// </summary>
        private IReadOnlyList<Candidate> Candidates { get; set; } = [];
        /// <summary>
        /// Stays null until the first render has imported the module, and DisposeAsync skips
        /// freeing it while it is null.
        /// </summary>
        private IJSObjectReference script;
        /// <summary>
        /// Null while the words are untouched, so the input shows the held option; an empty string
        /// means the user deleted the words, which is a different case.
        /// </summary>
        private string typed;
        /// <summary>
        /// The list is only shown when this is set and there is at least one candidate.
        /// </summary>
        private bool isOpen;
        private int marked = NoneMarked;
        /// <summary>
        /// Null leaves the status region empty.
        /// </summary>
        private Announcement announcement;

        /// <inheritdoc />
        public async ValueTask DisposeAsync()
        {
            // Disposal can come before the first render has finished importing the module.
            if (script is null)
            {
                return;
            }

            try
            {
                await script.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // the circuit is gone and there is no module any more, so there is nothing to free
            }
        }

        /// <inheritdoc />
        protected override string TextOf(TValue value) =>
            Choices.KeyOf(value) == string.Empty ? NoChoice : OptionText(value);

        /// <inheritdoc />
        protected override void OnParametersSet()
        {
            Choices.RefuseNoChoiceWithoutNone<TValue>(NoChoice, "type-ahead field");
            // Rebuilding here lets new options or a new match show at once, with the typed words
            // kept as the query.
            Candidates = FindCandidates();
        }

        /// <summary>
        /// A value whose key is empty is treated as holding the no choice.
        /// </summary>
        private bool IsHoldingNone => Choices.KeyOf(Value) == string.Empty;

        /// <inheritdoc />
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The module is imported once; later renders do nothing here.
            if (!firstRender)
            {
                return;
            }

            script = await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
            await script.InvokeVoidAsync("watchTypeAheads");
        }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // FormField renders the label, hint and errors around the control, which it asks for
            // through ChildContent.
            builder.OpenComponent<FormField>(0);
            builder.AddComponentParameter(1, "Change", Change);
            builder.AddComponentParameter(2, "Label", Label);
            builder.AddComponentParameter(3, "Hint", Hint);
            builder.AddComponentParameter(4, "Note", Note);
            builder.AddComponentParameter(5, "Error", Error);
            builder.AddComponentParameter(6, "Errors", Errors);
            builder.AddComponentParameter(7, "Field", Field);
            builder.AddComponentParameter(8, "Id", ControlId);
            builder.AddComponentParameter(9, "EditMode", EditMode);
            builder.AddComponentParameter(10, "Width", (FieldWidth?)EffectiveWidth);
            builder.AddComponentParameter(11, "DisplayText", DisplayText);
            // FormField supplies the FieldControl that BuildControl turns into the input's
            // attributes.
            builder.AddComponentParameter(12, "ChildContent",
                (RenderFragment<FieldControl>)(control => content => BuildControl(content, control)));
            builder.CloseComponent();
        }

        private void BuildControl(RenderTreeBuilder builder, FieldControl control)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "field-typeahead");

            builder.OpenElement(15, "input");
            builder.AddAttribute(16, "type", "text");
            // Attributes added after this splat win over the same names from it, so value,
            // disabled and the handlers below always take effect.
            builder.AddMultipleAttributes(17, ControlAttributes(control));
            builder.AddAttribute(18, "value", Shown);
            builder.AddAttribute(19, "disabled", Disabled);
            builder.AddAttribute(20, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Type));
            // Tells the renderer that the input event already changed the value in the browser, so
            // its diff stays in step with what is shown.
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Open));
            builder.AddAttribute(22, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, PressAsync));
            builder.AddAttribute(23, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, LeaveAsync));
            builder.CloseElement();

            // With popover set to manual, the browser does not dismiss the list on an outside
            // click or Escape.
            builder.OpenElement(25, "ul");
            builder.AddAttribute(26, "class", "field-typeahead__list");
            builder.AddAttribute(27, "id", ListId);
            builder.AddAttribute(28, "role", "listbox");
            builder.AddAttribute(29, "aria-label", Label);
            builder.AddAttribute(30, "tabindex", "-1");
            builder.AddAttribute(31, "popover", "manual");
            // Keeps the focus in the input while an option is pressed, so focusout and LeaveAsync
            // do not close the list before the click chooses.
            builder.AddEventPreventDefaultAttribute(32, "onmousedown", true);

            foreach (var candidate in Candidates)
            {
                builder.OpenElement(33, "li");
                builder.AddAttribute(34, "class", ClassOf(candidate));
                // The same id is used as aria-activedescendant on the input while this candidate
                // is marked.
                builder.AddAttribute(35, "id", candidate.Id);
                builder.AddAttribute(36, "role", "option");
                builder.AddAttribute(37, "aria-selected", SelectedOf(candidate));
                builder.AddAttribute(38, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseAsync(candidate)));

                builder.OpenElement(39, "span");
                builder.AddAttribute(40, "class", "field-typeahead__words");

                // For the words "Amsterdam" and the query "ster", the range is start 2 and length
                // 4, which renders "Am", then a marked "ster", then "dam".
                if (candidate.HasMatch)
                {
                    builder.AddContent(41, candidate.Before);
                    builder.OpenElement(42, "mark");
                    builder.AddAttribute(43, "class", "field-typeahead__match");
                    builder.AddContent(44, candidate.Matched);
                    builder.CloseElement();
                    builder.AddContent(45, candidate.After);
                }
                else
                {
                    builder.AddContent(46, candidate.Words);
                }

                builder.CloseElement();

                if (candidate.Detail is { } detail)
                {
                    builder.OpenElement(47, "span");
                    builder.AddAttribute(48, "class", "field-typeahead__detail");
                    builder.AddContent(49, " ");
                    builder.AddContent(50, detail);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            // The status region is rendered even when it is empty, so that a screen reader
            // announces later changes to its text.
            builder.OpenElement(52, "span");
            builder.AddAttribute(53, "class", "field-announcement");
            builder.AddAttribute(54, "role", "status");

            if (announcement is { } said)
            {
                builder.AddContent(55, Text[said.Key, said.Words].Value);
            }

            builder.CloseElement();
        }

        private IReadOnlyDictionary<string, object> ControlAttributes(FieldControl control)
        {
            // The indexer assignments overwrite any of these names that AttributesFor already set.
            var attributes = new Dictionary<string, object>(AttributesFor(control, ControlClass))
            {
                ["role"] = "combobox",
                ["aria-autocomplete"] = "list",
                ["aria-controls"] = ListId,
                ["aria-expanded"] = IsListShown ? "true" : "false",
                ["autocomplete"] = "off"
            };

            if (Marked is { } marked)
            {
                attributes["aria-activedescendant"] = marked.Id;
            }

            if (typed is not null)
            {
                attributes["data-typed"] = string.Empty;
            }

            if (NoChoice is not null)
            {
                // TryAdd keeps a placeholder that AttributesFor already set.
                attributes.TryAdd("placeholder", NoChoice);
            }

            return attributes;
        }

        /// <summary>
        /// Candidate is a record, so == would compare members; comparing references matches only
        /// the instance in the current list.
        /// </summary>
        private bool IsMarked(Candidate candidate) => ReferenceEquals(candidate, Marked);
        private string SelectedOf(Candidate candidate) => IsMarked(candidate) ? "true" : "false";
        private string ClassOf(Candidate candidate) => IsMarked(candidate)
            ? "field-typeahead__option field-typeahead__option--marked"
            : "field-typeahead__option";

        private string Shown
        {
            get
            {
                if (typed is not null)
                {
                    return typed;
                }

                // The no choice shows as an empty input, and the placeholder then shows NoChoice.
                return IsHoldingNone ? string.Empty : OptionText(Value);
            }
        }

        /// <summary>
        /// Words of only spaces count as an empty query and list every option.
        /// </summary>
        private string Query => typed?.Trim() ?? string.Empty;
        private string ListId => ControlId + "-list";
        private bool IsListShown => isOpen && Candidates.Count > 0;
        private Candidate Marked => IsListShown && marked >= 0 && marked < Candidates.Count
            ? Candidates[marked]
            : null;

        private void Open()
        {
            isOpen = true;
            Candidates = FindCandidates();

            // While the words are untouched, the held option is marked.
            marked = typed == null ? IndexOfHeld() : NoneMarked;
            AnnounceCount();
        }

        /// <summary>
        /// A missing value becomes an empty string, so typed is never null after an input event.
        /// </summary>
        private void Type(ChangeEventArgs change)
        {
            typed = change.Value as string ?? string.Empty;
            Open();
        }

        /// <summary>
        /// No default is prevented, so each key also keeps what the browser does with it, such as
        /// Tab moving the focus after a choice.
        /// </summary>
        private Task PressAsync(KeyboardEventArgs key)
        {
            switch (key.Key)
            {
                case "ArrowDown":
                    Move(1);
                    break;

                case "ArrowUp":
                    Move(-1);
                    break;

                case "Enter":
                case "Tab":
                    if (Marked is { } candidate)
                    {
                        return ChooseAsync(candidate);
                    }

                    break;

                // The typed words are dropped as well, so the input shows the held option again.
                case "Escape":
                    Close();
                    announcement = null;
                    break;
            }

            return Task.CompletedTask;
        }

        private void Move(int step)
        {
            // The first arrow press only opens the list, so it cannot also step past a candidate
            // the user has not seen.
            if (!IsListShown)
            {
                Open();

                // Unless opening marked the held option, the first or the last one is marked.
                if (marked == NoneMarked && Candidates.Count > 0)
                {
                    marked = step > 0 ? 0 : Candidates.Count - 1;
                }

                return;
            }

            // Adding the count keeps the remainder positive: with 3 candidates, marked 0 and step
            // -1 gives (0 - 1 + 3) % 3 = 2, and marked 2 and step 1 gives 0.
            marked = marked == NoneMarked
                ? (step > 0 ? 0 : Candidates.Count - 1)
                : (marked + step + Candidates.Count) % Candidates.Count;
        }

        private Task ChooseAsync(Candidate candidate)
        {
            // Closing first clears the typed words, so the input shows the newly chosen option's
            // words.
            Close();
            announcement = new Announcement("Fields.Chosen", candidate.Words);

            // The no choice commits the default value, which the field treats as None.
            return ChangeAsync(candidate.IsNoChoice ? default : candidate.Value);
        }

        private Task LeaveAsync()
        {
            // Nothing was typed or opened, so there is nothing to undo.
            if (typed is null && !isOpen)
            {
                return Task.CompletedTask;
            }

            // Deleting the words ends in None when the field may hold none. Otherwise nothing
            // is committed, because only a chosen option changes the value.
            var cleared = typed is not null && Query.Length == 0;
            Close();
            announcement = null;

            // Typed words that do not end in a choice are dropped, and the value stays as it was.
            if (!cleared || NoChoice is null)
            {
                return Task.CompletedTask;
            }

            announcement = new Announcement("Fields.Chosen", NoChoice);
            return ChangeAsync(default(TValue));
        }

        private void Close()
        {
            typed = null;
            isOpen = false;
            marked = NoneMarked;
            // With typed cleared, the list is rebuilt unfiltered for the next open.
            Candidates = FindCandidates();
        }

        /// <summary>
        /// The count is formatted in the current culture for the localized text.
        /// </summary>
        private void AnnounceCount() => announcement = Candidates.Count switch
        {
            0 => new Announcement("Fields.NoCandidate", string.Empty),
            1 => new Announcement("Fields.OneCandidate", string.Empty),
            _ => new Announcement("Fields.Candidates", Candidates.Count.ToString(
                System.Globalization.CultureInfo.CurrentCulture))
        };

        private int IndexOfHeld()
        {
            var held = Choices.KeyOf(Value);

            for (int index = 0; index < Candidates.Count; index++)
            {
                var candidate = Candidates[index];

                // The no choice candidate has an empty key, so a field holding None marks it.
                if ((candidate.IsNoChoice ? string.Empty : Choices.KeyOf(candidate.Value)) == held)
                {
                    return index;
                }
            }

            return NoneMarked;
        }

        // Empty words list every option unfiltered, after the no choice when there is one.
        private List<Candidate> FindCandidates()
        {
            var query = Query;
            var candidates = new List<Candidate>();

            // Each candidate id is its position in the list, so the no choice is always option 0
            // when it is present.
            if (query.Length == 0)
            {
                if (NoChoice is not null)
                {
                    candidates.Add(Candidate.Unmatched(IdOf(0), NoChoice, detail: null,
                        value: default, isNoChoice: true));
                }

                foreach (var option in Options)
                {
                    candidates.Add(Candidate.Unmatched(IdOf(candidates.Count), OptionText(option),
                        DetailOf(option), option, isNoChoice: false));
                }

                return candidates;
            }

            var matched = new List<(string Words, TValue Value, (int Start, int Length)? Range)>();

            foreach (var option in Options)
            {
                var words = OptionText(option);
                // The range is found even when Match decides, so an option that Match accepts
                // still shows its match.
                var range = Find(words, query);

                // When Match is set, its answer alone decides, and an option whose words do not
                // contain the query can still be listed.
                if (Match?.Invoke(option, query) ?? range is not null)
                {
                    matched.Add((words, option, range));
                }
            }

            // OrderBy is stable, so options of equal rank keep their order in Options.
            foreach (var match in matched.OrderBy(candidate => CandidateRanking.RankOf(candidate.Words, query)))
            {
                // Ids are numbered after sorting, so they follow the order shown.
                candidates.Add(match.Range is { } range
                    ? new Candidate(IdOf(candidates.Count), match.Words, DetailOf(match.Value),
                        match.Value, false, range.Start, range.Length)
                    : Candidate.Unmatched(IdOf(candidates.Count), match.Words, DetailOf(match.Value),
                        match.Value, isNoChoice: false));
            }

            return candidates;
        }

        private string DetailOf(TValue option)
        {
            var detail = OptionDetail?.Invoke(option);
            // For a detail of "  " this gives null, so no detail span is rendered.
            return detail is not null && string.IsNullOrWhiteSpace(detail) ? null : detail;
        }

        private string IdOf(int index) => $"{ControlId}-option-{index}";

        // What the culture matches can differ in length from the query, so the length
        // found in the option's own words is kept.
        private static (int Start, int Length)? Find(string words, string query)
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            var start = culture.CompareInfo.IndexOf(words, query, System.Globalization.CompareOptions.IgnoreCase,
                out var length);

            // IndexOf returns -1 when the query is not found.
            return start < 0 ? null : (start, length);
        }

        private sealed record Announcement(string Key, string Words);

        private sealed record Candidate(string Id, string Words, string Detail, TValue Value,
            bool IsNoChoice, int MatchStart, int MatchLength)
        {
            /// <summary>
            /// Unmatched candidates have length 0, so they render their words whole.
            /// </summary>
            public bool HasMatch => MatchLength > 0;
            public string Before => Words[..MatchStart];
            public string Matched => Words.Substring(MatchStart, MatchLength);
            public string After => Words[(MatchStart + MatchLength)..];

            public static Candidate Unmatched(string id, string words, string detail, TValue value,
                bool isNoChoice) =>
                new(id, words, detail, value, isNoChoice, MatchStart: 0, MatchLength: 0);
        }
    }
}
