using Misadex.Application.Results;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.JSInterop;
using System.Globalization;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// Hands its files to the page one at a time as they are chosen, and reports how each
/// fared.
/// </summary>
/// <remarks>
/// <para>
/// Files the widget refuses itself — too many, the wrong kind, too large, or empty — are
/// marked as refused in the file list and never handed over. Every other file is handed to
/// <see cref="OnFile"/>, and what the page answers is shown beside it.
/// </para>
/// <para>
/// What a person may choose is <b>named in words</b> (<see cref="Limits"/>), and
/// <c>aria-describedby</c> carries those words to a screen reader.
/// </para>
/// </remarks>
public sealed partial class FileUpload : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Few enough for each bar to move and end, and enough that twenty files do not wait on
    /// each other one at a time.
    /// </summary>
    private const int AtOnce = 2;
    private const string Module = "./_content/Misadex.Web.Components/misadex.js";
    private static long last;

    /// <summary>
    /// Shared across all instances so every upload on a page gets distinct element ids; Interlocked
    /// keeps them distinct across threads.
    /// </summary>
    private readonly string id = $"misadex-upload-{Interlocked.Increment(ref last)}";
    /// <remarks>
    /// <b>Concurrency.</b> Touched only from this component's own interactive work: a
    /// choice in <see cref="ChosenAsync"/>, a file's own waiter in
    /// <see cref="HandOverAsync"/> (which writes only <i>that</i> file's
    /// <see cref="Entry.State"/>, <see cref="Entry.Words"/> and <see cref="Entry.Percent"/>,
    /// never the list), and <see cref="Clear"/>.
    /// </remarks>
    private readonly List<Entry> entries = [];
    private readonly CancellationTokenSource leaving = new();
    private ElementReference area;
    private InputFile? input;
    private IJSObjectReference? script;
    private bool working;

    /// <summary>What the files are, shown above the control.</summary>
    [Parameter, EditorRequired]
    public string Label { get; set; } = string.Empty;

    /// <summary>Words that introduce the file and tell a person what they are choosing, reached by a pointing device, a keyboard, or a screen reader.</summary>
    [Parameter]
    public RenderFragment? Hint { get; set; }

    /// <summary>
    /// The largest a file may be, in bytes. A file over it is <b>refused before it is sent</b>,
    /// with the limit said in words.
    /// </summary>
    [Parameter, EditorRequired]
    public long MaxFileSize { get; set; }

    /// <summary>
    /// Offer a control that <b>takes a photograph</b>, as well as choosing one.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Two controls, on purpose: <b>choosing a file</b> from the storage the browser exposes, and
    /// <b>taking a photograph</b>, which asks for the camera. One input saying
    /// <c>capture</c> cannot do both, so the camera is a second input over the same upload.
    /// </para>
    /// <para>
    /// <c>capture</c> is a hint the browser is free to ignore, so a photograph is treated as any
    /// other file and is subject to every check one is subject to. The camera's <c>accept</c>
    /// is narrowed to images (<see cref="CameraAccept"/>).
    /// </para>
    /// </remarks>
    [Parameter]
    public bool Camera { get; set; }

    /// <summary>
    /// What each file becomes — usually an upload to the endpoint the page knows, and sometimes
    /// anything else that wants the bytes of it.
    /// </summary>
    /// <remarks>
    /// Called once per file the widget did not refuse itself, at most <see cref="AtOnce"/> at a
    /// time. A call that <b>throws</b> marks the file as failed and says so beside it.
    /// </remarks>
    [Parameter, EditorRequired]
    public Func<ChosenFile, CancellationToken, Task<FileOutcome>> OnFile { get; set; } = null!;

    /// <summary>Runs once every file has been decided, so a page can act on everything that arrived as one batch.</summary>
    [Parameter]
    public EventCallback OnFinished { get; set; }

    /// <summary>Whether a person may choose a file at all right now.</summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Why choosing a file cannot be done right now, shown where the control is denied rather
    /// than carried in its <c>title</c> — an <c>aria-describedby</c> message is announced with
    /// the control.
    /// </summary>
    [Parameter]
    public string? DisabledReason { get; set; }

    /// <summary>
    /// A problem with this control itself, rather than one a file was refused over (which is
    /// reported beside the file it belongs to, in the file list).
    /// </summary>
    [Parameter]
    public ResultError? Error { get; set; }

    /// <summary>
    /// Further problems with this control itself. They stack under <see cref="Error"/> rather
    /// than replacing it.
    /// </summary>
    [Parameter]
    public IReadOnlyList<ResultError>? Errors { get; set; }

    /// <summary>The record field this control's problem belongs to, as the page names it.</summary>
    [Parameter]
    public string? Field { get; set; }

    /// <summary>Accepted file types, as file endings — <c>.pdf</c>, <c>.jpg</c> — and what the control says it takes: it is <b>named in words</b>, and is offered as the input's <c>accept</c> as well.</summary>
    [Parameter]
    public IReadOnlyList<string> Accept { get; set; } = [];

    /// <summary>
    /// How many files a person may have <b>chosen</b> at once — later ones are refused in the
    /// file list rather than quietly dropped.
    /// </summary>
    [Parameter]
    public int MaxFiles { get; set; } = 20;

    /// <summary>Any further attributes, put on the outer element.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? Attributes { get; set; }

    [Inject] private IJSRuntime JavaScript { get; set; } = null!;
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private IStringLocalizer<ComponentText> Text { get; set; } = null!;

    /// <summary>
    /// Reports a file the page could not record. Falls back to <see cref="NullLogger"/> when no
    /// logger is registered.
    /// </summary>
    private ILogger Logger
    {
        get
        {
            ILogger? logger = Services.GetService<ILogger<FileUpload>>();
            return logger ?? NullLogger.Instance;
        }
    }

    /// <summary>Whether files are being received, which holds the control.</summary>
    private bool Working => working;

    private string LabelId => $"{id}-label";
    /// <remarks>
    /// The <i>same</i> tip <see cref="Fields.FieldTip"/> opens, so the control's
    /// <c>aria-describedby</c> (<see cref="DescribedBy"/>) names the wording the person sees.
    /// </remarks>
    private string HintId => $"{id}-hint";
    private string InputId => $"{id}-choose";
    private string CameraId => $"{id}-camera";
    private string LimitsId => $"{id}-limits";
    /// <remarks>
    /// Where <see cref="DisabledReason"/> is stated, so the control can carry an
    /// <c>aria-describedby</c> naming it.
    /// </remarks>
    private string ReasonId => $"{id}-reason";
    private string FailureId => $"{id}-failure";

    /// <summary>
    /// A non-blank DisabledReason makes the control unavailable on its own, even when Disabled is
    /// false.
    /// </summary>
    private bool IsUnavailable => Disabled || working || !string.IsNullOrWhiteSpace(DisabledReason);

    /// <remarks>
    /// A space-separated list of the ids of everything worth announcing with the control
    /// (each part is omitted when its element was not rendered).
    /// </remarks>
    private string DescribedBy => string.Join(' ', new[]
    {
        LimitsId, Hint is null ? null : HintId, IsUnavailable && !string.IsNullOrWhiteSpace(DisabledReason) ? ReasonId : null
    }.Where(each => each is not null));
    private string? AcceptAttribute => Accept.Count == 0 ? null : string.Join(',', Accept);

    /// <remarks>
    /// The file endings offered on the camera control, narrowed to images. An <see cref="Accept"/>
    /// that names no image at all still gets the camera control, narrowed to <c>image/*</c>.
    /// </remarks>
    private string? CameraAccept
    {
        get
        {
            List<string> images = Accept.Where(ending =>
            {
                string lower = ending.ToLowerInvariant();
                return lower is ".jpg" or ".jpeg" or ".png" or ".heic" or ".webp";
            }).ToList();
            // A list naming no image ending still offers the camera, falling back to any image
            // type.
            return images.Count == 0 ? "image/*" : string.Join(',', images);
        }
    }

    /// <summary>
    /// Endings are shown without the dot and in upper case, and duplicates are dropped, so ".pdf,
    /// .PDF, .jpg" reads "PDF, JPG".
    /// </summary>
    private string Kinds => string.Join(", ", Accept.Select(ending => ending.TrimStart('.').ToUpperInvariant()).Distinct());

    /// <remarks>
    /// <b>What may be chosen, named in words</b>: the kinds, the largest size and the number.
    /// <c>aria-describedby</c> (<see cref="DescribedBy"/>) is what makes these words reach a
    /// screen reader.
    /// </remarks>
    private string Limits => Accept.Count == 0
        ? Text["FileUpload.LimitsAnyKind", SizeWords(MaxFileSize), MaxFiles]
        : Text["FileUpload.Limits", Kinds, SizeWords(MaxFileSize), MaxFiles];

    private string Summary => Text["FileUpload.Summary",
        entries.Count(entry => entry.State == FileState.Done), entries.Count(entry => entry.State == FileState.Refused), entries.Count(entry => entry.State == FileState.Failed), entries.Count];

    protected override void OnParametersSet()
    {
        if (string.IsNullOrWhiteSpace(Label))
        {
            throw new InvalidOperationException("An upload says what the files are: give it a Label.");
        }
        if (MaxFileSize <= 0)
        {
            throw new InvalidOperationException("An upload says how large a file may be, so a larger one is refused before it is sent: give it a MaxFileSize.");
        }
        if (MaxFiles <= 0)
        {
            throw new InvalidOperationException("An upload takes at least one file at a time: give it a MaxFiles of 1 or more.");
        }
        if (OnFile is null)
        {
            throw new InvalidOperationException("An upload hands each file to the page: give it an OnFile.");
        }
        // Each ending must start with a dot and have at least one character after it; "pdf" or "."
        // alone is refused.
        if (Accept.Any(ending => !ending.StartsWith('.') || ending.Length < 2))
        {
            throw new InvalidOperationException($"An upload accepts files by their endings, each starting with a dot — \".pdf\" — not \"{string.Join(", ", Accept)}\".");
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The drop watcher is attached only once, and only when rendering is interactive and the
        // choose input exists.
        if (firstRender && this.RendererInfo.IsInteractive && input?.Element is { } element)
        {
            script = await JavaScript.InvokeAsync<IJSObjectReference>("import", Module);
            await script.InvokeVoidAsync("watchFileDrop", area, element);
        }
    }

    /// <remarks>
    /// Files are received from whatever the browser offers, all refused on the same rules,
    /// and handed over the few at a time <see cref="AtOnce"/> allows — so twenty files do not
    /// open twenty requests, and a single file's bar moves in steps and <i>ends</i> rather than
    /// waiting on its neighbours.
    /// <para>
    /// A file over <see cref="MaxFileSize"/> is reported before it is sent rather than failing
    /// over the wire.
    /// </para>
    /// </remarks>
    private async Task ChosenAsync(InputFileChangeEventArgs chosen)
    {
        // A choice made while files are still being handed over is ignored outright, so the
        // running waiters never see the list cleared under them.
        if (working)
        {
            return;
        }
        // Each new choice replaces the previous list, including its refused and failed files,
        // rather than adding to it.
        entries.Clear();
        // GetMultipleFiles throws when more files arrive than its limit, so the limit is the count
        // the browser reported; Math.Max keeps it at least 1, which the call requires even when
        // nothing was chosen.
        IReadOnlyList<IBrowserFile> files = chosen.GetMultipleFiles(Math.Max(chosen.FileCount, 1));
        for (int i = 0; i < files.Count; i++)
        {
            IBrowserFile file = files[i];
            Entry entry = new(file.Name, file.Size, file);
            // The index is the file's place in the whole choice, so with MaxFiles of 3 the fourth
            // and later files are refused as too many even when an earlier one was refused for its
            // kind or size.
            entry.Words = RefusalOf(file, i);
            entry.State = entry.Words is null ? FileState.Waiting : FileState.Refused;
            entries.Add(entry);
        }
        List<Entry> waiting = entries.Where(entry => entry.State == FileState.Waiting).ToList();
        if (waiting.Count == 0)
        {
            return;
        }
        // Set only once some file will really be handed over, so a choice that is all refused
        // leaves the control available and never raises OnFinished.
        working = true;
        // Renders the refused and waiting files, and the disabled control, before the first file
        // is sent.
        StateHasChanged();
        using SemaphoreSlim gate = new(AtOnce);
        // Every waiting file gets its own task, but the gate lets only AtOnce of them reach
        // HandOverAsync together; with five files and AtOnce of 2, three wait on the gate.
        await Task.WhenAll(waiting.Select(async entry =>
        {
            // Waiting on the leaving token means a component that is disposed mid-batch stops the
            // files still queued; the cancellation then surfaces from WhenAll and working stays
            // true.
            await gate.WaitAsync(leaving.Token);
            try
            {
                await HandOverAsync(entry);
            }
            finally
            {
                // Released in finally so a handover that returns early or throws still frees its
                // slot for the next file.
                gate.Release();
            }
        }));
        working = false;
        // Raised once per batch, after every waiting file has been decided, never once per file.
        await OnFinished.InvokeAsync();
    }

    /// <remarks>
    /// Why a chosen file must not be handed over at all, said in words — or <c>null</c> when it
    /// may be. Too many files is decided first, then the kind, then the size, then an empty file.
    /// </remarks>
    private string? RefusalOf(IBrowserFile file, int index)
    {
        if (index >= MaxFiles)
        {
            return Text["FileUpload.TooMany", MaxFiles];
        }
        // The kind is judged by the file's name ending, ignoring case, not by its content.
        if (Accept.Count > 0 && !Accept.Any(ending => file.Name.EndsWith(ending, StringComparison.OrdinalIgnoreCase)))
        {
            return Text["FileUpload.WrongKind", Kinds];
        }
        if (file.Size > MaxFileSize)
        {
            return Text["FileUpload.TooLarge", SizeWords(MaxFileSize)];
        }
        // A file of zero bytes is refused only after it passed the kind and size checks.
        return file.Size == 0 ? Text["FileUpload.Empty"] : null;
    }

    /// <remarks>
    /// <b>Never faults on an exception</b>: a throw from the page marks the file as
    /// <see cref="FileState.Failed"/> rather than leaving it shown as uploading.
    /// </remarks>
    private async Task HandOverAsync(Entry entry)
    {
        entry.State = FileState.Uploading;
        // Called through InvokeAsync because this runs inside a task the gate released, not
        // directly on the component's own event.
        await InvokeAsync(StateHasChanged);
        // The file is handed over with the same size limit, and every read reports back to
        // Progressed for this entry alone.
        ChosenFile file = new(entry.File!, MaxFileSize, read => Progressed(entry, read));
        try
        {
            FileOutcome outcome = await OnFile(file, leaving.Token);
            entry.State = outcome.Succeeded ? FileState.Done : FileState.Failed;
            entry.Words = outcome.Words;
        }
        catch (OperationCanceledException) when (leaving.IsCancellationRequested)
        {
            return;
        }
        catch (Exception thrown)
        {
            // The file's name as a structured property, so a log shows which file threw.
            Logger.LogError(thrown, "The page's work on the file {FileName} failed", entry.Name);
            entry.State = FileState.Failed;
            entry.Words = Text["FileUpload.Unexpected"];
        }
        // The file is let go once it has been handed over.
        entry.File = null;
        await InvokeAsync(StateHasChanged);
    }

    /// <remarks>
    /// <i>How far</i> a file has been read, as a percentage of its size.
    /// </remarks>
    private void Progressed(Entry entry, long read)
    {
        // Integer percent of the size; a 0-byte size is taken as 100 to avoid dividing by zero.
        // For example, 3,000 of 10,000 bytes read gives 30, and reading past the size is capped at
        // 100.
        int percent = entry.Size <= 0 ? 100 : (int)Math.Min(100L, read * 100 / entry.Size);
        // Five per cent at a time, and the last one always, so a large file is a few
        // re-renders rather than one per chunk.
        if (percent - entry.Percent >= 5 || (percent == 100 && entry.Percent != 100))
        {
            entry.Percent = percent;
            // Not awaited, since progress is reported synchronously from a read; the render is
            // queued on the component's dispatcher.
            _ = InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// The clear button is disabled while Working, so the list is only cleared when no handover is
    /// running.
    /// </summary>
    private void Clear() => entries.Clear();

    /// <remarks>
    /// What a file has become, in words — the same line a screen reader is told about the file
    /// rather than just the glyph's name. The words carried <i>with</i> the outcome ride beside it.
    /// </remarks>
    private string StateWords(Entry entry) => entry.State switch
    {
        FileState.Waiting => Text["FileUpload.Waiting"],
        FileState.Uploading => Text["FileUpload.Uploading", entry.Percent],
        FileState.Done => Text["FileUpload.Done"],
        FileState.Refused => Text["FileUpload.Refused"],
        _ => Text["FileUpload.Failed"],
    };

    /// <remarks>
    /// A failed upload is a problem with this one file, so it is marked <b>on the file</b> and
    /// <i>not</i> through <see cref="Failures.FieldFailure"/>, which names a problem with the
    /// control itself.
    /// </remarks>
    private static Glyph MarkOf(FileState state) => state switch
    {
        FileState.Waiting => Glyph.Busy,
        FileState.Uploading => Glyph.Busy,
        FileState.Done => Glyph.Positive,
        FileState.Refused => Glyph.Attention,
        _ => Glyph.Failure,
    };

    /// <remarks>
    /// A size said in plain units: MB from one mebibyte, kB from one kibibyte, and bytes below that.
    /// </remarks>
    private static string SizeWords(long bytes)
    {
        const long mebibyte = 1024L * 1024L;
        const long kilobyte = 1024L;
        if (bytes >= mebibyte)
        {
            // One decimal place unless the size is a whole number of mebibytes, for example
            // 1,572,864 bytes reads "1.5 MB" and 2,097,152 reads "2 MB", in the current culture's
            // digits.
            string whole = (bytes / (double)mebibyte).ToString(bytes % mebibyte == 0 ? "0" : "0.0", CultureInfo.CurrentCulture);
            return $"{whole} MB";
        }
        if (bytes >= kilobyte)
        {
            // Kibibytes are rounded to a whole number, so 1,536 bytes reads "2 kB".
            string whole = (bytes / (double)kilobyte).ToString("0", CultureInfo.CurrentCulture);
            return $"{whole} kB";
        }
        return $"{bytes.ToString(CultureInfo.CurrentCulture)} B";
    }

    public async ValueTask DisposeAsync()
    {
        // Cancels queued and running handovers before the token source is disposed, so no waiter
        // touches a disposed source.
        await leaving.CancelAsync();
        leaving.Dispose();
        if (script is not null)
        {
            try
            {
                await script.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
        }
    }

    private sealed class Entry(string name, long size, IBrowserFile file)
    {
        /// <remarks>
        /// The file's name and size, fixed; the file itself is kept only until it has been
        /// handed over.
        /// </remarks>
        public string Name { get; } = name;
        public long Size { get; } = size;
        public IBrowserFile? File { get; set; } = file;
        public FileState State { get; set; }
        /// <remarks>
        /// Why, when <see cref="State"/> tells more than the glyph — and, for a handed-over
        /// file, what the <b>page</b> said about it.
        /// </remarks>
        public string? Words { get; set; }
        /// <remarks>
        /// How far the file has been read, so its bar is a bar about <i>this</i> file.
        /// </remarks>
        public int Percent { get; set; }
    }

    private enum FileState
    {
        Waiting,
        Uploading,
        Done,
        Refused,
        Failed,
    }
}
