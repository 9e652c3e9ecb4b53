using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Misadex.Web.Components.Fields;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Shortcuts;

namespace Misadex.Tests.Localization;

/// <summary>
/// The library's texts (Localization/ComponentText.resx), found as a host finds them, against the keys the code in src/
/// asks <see cref="IStringLocalizer{ComponentText}"/> for: the literal keys of each call, the keys the code keeps in
/// its own tables of words, and the keys it composes at run time.
/// </summary>
public sealed class ComponentTextTests
{
    private static readonly Regex Call = new(
        @"(?:(?<![\w.])|(?<=this\.))(?:Text|Localizer|localizer|text)\[|IStringLocalizer<ComponentText>>\(\)\[");

    // A key as the code writes it: Prefix.Name, more names allowed.
    private static readonly Regex Key = new(@"""([A-Z]\w*(?:\.[A-Z]\w*)+)""");

    // A key-like literal that is no key: a code a switch turns into a key, or the code of a validation error.
    private static readonly Regex NoKey = new(@"(?<!ResultError\.\w+\(\s*)""[A-Z]\w*(?:\.[A-Z]\w*)+""(?!\s*=>)");

    private static readonly Regex FormatOpening = new(@"string\.Format\(\s*CultureInfo\.CurrentCulture,\s*$");

    private static readonly Regex RangeRefusal = new(@"NotARange\s*=>\s*""([\w.]+)""");

    /// <summary>The refusals that end in "Emptied" when the field is left empty; their keys are held in variables.</summary>
    private static readonly string[] Emptiable =
    [
        "Fields.RangeNeedsBothEnds", "Fields.EndBeforeStart", "Fields.NotNegative", "Fields.NotANumber",
        "Fields.NotADuration", "Fields.NotNegativeDuration",
    ];

    private static readonly Regex ConfirmedAction = new(@"OpenComponent<ConfirmedActionDialogue>|<ConfirmedActionDialogue\b");

    private static readonly Regex ConfirmedActionLabel = new(@"\b(Label|ConfirmLabel)(?:""\s*,\s*|=""@)Text\[""([\w.]+)""");

    private sealed record Ask(string Where, int? Arguments);

    [Fact]
    public void Every_key_the_code_asks_for_has_a_text_that_takes_the_arguments_its_callers_pass()
    {
        IStringLocalizer<ComponentText> text = Texts();
        Dictionary<string, List<Ask>> asked = AskedKeys();
        List<string> wrong = [];
        foreach ((string key, List<Ask> asks) in asked.OrderBy(pair => pair.Key, StringComparer.Ordinal))
        {
            LocalizedString found = text[key];
            if (found.ResourceNotFound)
            {
                wrong.Add($"{key} has no text (asked at {asks[0].Where})");
                continue;
            }
            foreach (Ask ask in asks.Where(ask => ask.Arguments is not null && !Takes(found.Value, ask.Arguments.Value)))
            {
                wrong.Add($"{key} \"{found.Value}\" does not fit the {ask.Arguments} argument(s) passed at {ask.Where}");
            }
        }

        Assert.True(asked.Count > 500, $"Only {asked.Count} keys were found in src/.");
        Assert.Empty(wrong);
    }

    /// <summary>A confirmed action refuses a confirmation worded as its control ("Delete", then "Yes, delete").</summary>
    [Fact]
    public void A_confirmed_actions_confirmation_is_worded_apart_from_its_control()
    {
        IStringLocalizer<ComponentText> text = Texts();
        List<string> pairs = [];
        foreach ((string file, string code) in SourceFiles())
        {
            foreach (Match opening in ConfirmedAction.Matches(code))
            {
                int end = new[] { "CloseComponent(", "</ConfirmedActionDialogue>" }
                    .Select(closing => code.IndexOf(closing, opening.Index, StringComparison.Ordinal)).Where(at => at >= 0).Min();
                Dictionary<string, string> labels = ConfirmedActionLabel.Matches(code[opening.Index..end])
                    .ToDictionary(label => label.Groups[1].Value, label => label.Groups[2].Value);
                Assert.True(labels.Count == 2, $"The labels of the confirmed action at {file}:{Line(code, opening.Index)} were not found.");
                Assert.NotEqual(text[labels["Label"]].Value, text[labels["ConfirmLabel"]].Value);
                pairs.Add(labels["Label"]);
            }
        }

        Assert.NotEmpty(pairs);
    }

    private static IStringLocalizer<ComponentText> Texts() =>
        new ServiceCollection().AddLogging().AddLocalization().BuildServiceProvider().GetRequiredService<IStringLocalizer<ComponentText>>();

    /// <summary>Whether a text formats with the given number of arguments: each {n} has its argument.</summary>
    private static bool Takes(string words, int arguments)
    {
        try
        {
            _ = string.Format(CultureInfo.InvariantCulture, words, Enumerable.Repeat<object?>("x", arguments).ToArray());
            return true;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    private static Dictionary<string, List<Ask>> AskedKeys()
    {
        Dictionary<string, List<Ask>> asked = [];
        void Add(string key, string where, int? arguments)
        {
            if (!asked.TryGetValue(key, out List<Ask>? asks))
            {
                asked[key] = asks = [];
            }
            asks.Add(new(where, arguments));
        }

        List<(string Where, string Code)> files = SourceFiles();

        // The keys of each call: every literal in its first argument (a ternary names two), with the arguments after it.
        foreach ((string file, string code) in files)
        {
            foreach (Match call in Call.Matches(code))
            {
                List<string>? arguments = Arguments(code, call.Index + call.Length, ']', out _);
                if (arguments is null)
                {
                    continue;
                }
                string where = $"{file}:{Line(code, call.Index)}";
                foreach (Match key in Key.Matches(arguments[0]))
                {
                    Add(key.Groups[1].Value, where, Passed(code, call.Index, arguments));
                }
            }
        }

        // The keys the code keeps in its tables of words (tools, colours, phrases, headings, announcements): any other
        // literal that starts as the keys asked for do. How many arguments they take can't be read there.
        HashSet<string> prefixes = [.. asked.Keys.Select(key => key[..key.IndexOf('.')])];
        foreach ((string file, string code) in files)
        {
            foreach (Match literal in NoKey.Matches(code))
            {
                string key = literal.Value.Trim('"');
                if (prefixes.Contains(key[..key.IndexOf('.')]) && !asked.ContainsKey(key))
                {
                    Add(key, $"{file}:{Line(code, literal.Index)}", null);
                }
            }
        }

        // The keys composed at run time.
        foreach (string refusal in Emptiable.Concat(files.SelectMany(file => RangeRefusal.Matches(file.Code).Select(match => match.Groups[1].Value))))
        {
            Add(refusal + "Emptied", "the refusal of an emptied field", 0);
        }
        foreach (string severity in Enum.GetNames<MarkupSeverity>())
        {
            Add($"MarkupField.{severity}", "MarkupField, by severity", 0);
        }
        foreach (LogLevel level in Enum.GetValues<LogLevel>().Where(level => level != LogLevel.None))
        {
            Add($"LiveLog.Level.{level}", "LogLevels.ResourceNameOf", 0);
            Add($"LiveLog.Code.{level}", "LogLevels.CodeResourceNameOf", 0);
        }
        foreach (string modifier in Enum.GetNames<KeyModifiers>().Where(name => name != nameof(KeyModifiers.None)))
        {
            Add($"Shortcuts.{modifier}", "ShortcutKeys", 0);
            Add($"Shortcuts.Apple.{modifier}", "ShortcutKeys on Apple", 0);
        }
        foreach (string meanwhile in new[] { "Record.ChangedMeanwhile", "Record.DeletedMeanwhile" })
        {
            Add(meanwhile, "RecordFailureWords", 0);
            Add(meanwhile + "By", "RecordFailureWords, with who", 1);
        }
        return asked;
    }

    /// <summary>The library's .cs and .razor files, their comment lines blanked.</summary>
    private static List<(string Where, string Code)> SourceFiles()
    {
        string src = Path.Combine(RepositoryRoot(), "src");
        return [.. Directory.EnumerateFiles(src, "*.*", SearchOption.AllDirectories)
            .Where(path => path.EndsWith(".cs", StringComparison.Ordinal) || path.EndsWith(".razor", StringComparison.Ordinal))
            .Where(path => !path.Contains($"{Path.DirectorySeparatorChar}obj{Path.DirectorySeparatorChar}", StringComparison.Ordinal))
            .Select(path => (Path.GetRelativePath(src, path), WithoutComments(File.ReadAllText(path))))];
    }

    /// <summary>
    /// How many arguments a call passes: those after the key, the items of a collection given as the params array, or,
    /// where the text is the format of a <c>string.Format</c>, the arguments of that.
    /// </summary>
    private static int? Passed(string code, int callStart, List<string> arguments)
    {
        if (arguments.Count == 2 && arguments[1].StartsWith('[') && arguments[1].EndsWith(']'))
        {
            return Arguments(arguments[1], 1, ']', out _)!.Count(argument => argument.Length > 0);
        }
        Match format = FormatOpening.Match(code[Math.Max(0, callStart - 200)..callStart]);
        if (format.Success && arguments.Count == 1)
        {
            int open = callStart - (format.Length - format.Value.IndexOf('(', StringComparison.Ordinal));
            return Arguments(code, open + 1, ')', out _) is { } formatted ? formatted.Count - 2 : null;
        }
        return arguments.Count - 1;
    }

    /// <summary>The top-level arguments from <paramref name="start"/> up to the <paramref name="closer"/> that ends them.</summary>
    private static List<string>? Arguments(string code, int start, char closer, out int end)
    {
        List<string> arguments = [];
        int depth = 0, from = start;
        for (end = start; end < code.Length; end++)
        {
            char c = code[end];
            if (c == '"')
            {
                for (end++; end < code.Length && code[end] != '"'; end++)
                {
                    if (code[end] == '\\')
                    {
                        end++;
                    }
                }
            }
            else if (c is '(' or '[' or '{')
            {
                depth++;
            }
            else if (depth == 0 && c == closer)
            {
                arguments.Add(code[from..end].Trim());
                return arguments;
            }
            else if (c is ')' or ']' or '}')
            {
                depth--;
            }
            else if (depth == 0 && c == ',')
            {
                arguments.Add(code[from..end].Trim());
                from = end + 1;
            }
        }
        return null;
    }

    /// <summary>The code with its comment lines blanked, so that a key named in a comment is not taken as asked for.</summary>
    private static string WithoutComments(string code) =>
        string.Join('\n', code.Split('\n').Select(line => line.TrimStart().StartsWith("//", StringComparison.Ordinal) ? string.Empty : line));

    private static int Line(string code, int index) => code.AsSpan(0, index).Count('\n') + 1;

    private static string RepositoryRoot()
    {
        for (DirectoryInfo? directory = new(AppContext.BaseDirectory); directory is not null; directory = directory.Parent)
        {
            if (File.Exists(Path.Combine(directory.FullName, "Misadex.slnx")))
            {
                return directory.FullName;
            }
        }
        throw new InvalidOperationException("The test runs outside the repository: no Misadex.slnx above " + AppContext.BaseDirectory);
    }
}
