/*
 * Tests check that a file upload hands each accepted file to OnFile and refuses the others by
 * kind, size or count. Each chosen file still gets a row saying what became of it.
 */
using Microsoft.AspNetCore.Components.Forms;
using Misadex.Web.Components.Fields;

namespace Misadex.Tests.Fields;

public sealed class FileUploadTests : PageContext
{
    [Fact]
    public void Chosen_files_are_handed_over_unless_refused_by_count_ending_or_size()
    {
        List<string> handed = [];
        // The limits are 10 bytes, three files and only the .txt ending. OnFile copies each file
        // it receives into memory and records its name and byte count.
        IRenderedComponent<FileUpload> upload = Render<FileUpload>(parameters => parameters
            .Add(p => p.Label, "Papers")
            .Add(p => p.MaxFileSize, 10)
            .Add(p => p.MaxFiles, 3)
            .Add(p => p.Accept, [".txt"])
            .Add(p => p.OnFile, async (file, cancellation) =>
            {
                using MemoryStream bytes = new();
                await file.CopyToAsync(bytes, cancellation);
                handed.Add($"{file.Name} {bytes.Length}");
                return FileOutcome.Done();
            }));

        // a.txt (5 bytes) passes. b.pdf has the wrong ending, and c.txt at 12 bytes exceeds 10.
        // d.txt is the fourth chosen file, so it is over the count of three even though two of the
        // earlier files were refused.
        upload.FindComponent<InputFile>().UploadFiles(
            InputFileContent.CreateFromText("short", "a.txt"),
            InputFileContent.CreateFromText("short", "b.pdf"),
            InputFileContent.CreateFromText("far too long", "c.txt"),
            InputFileContent.CreateFromText("short", "d.txt"));

        upload.WaitForAssertion(() => Assert.Equal(["a.txt 5"], handed));
        // Rows follow the chosen order. Each row's text is taken from its words element, or
        // failing that from its state word.
        Assert.Equal(
            [Words("FileUpload.Done"), Words("FileUpload.WrongKind", "TXT"), Words("FileUpload.TooLarge", "10 B"), Words("FileUpload.TooMany", 3)],
            upload.FindAll(".file-upload__file").Select(file => file.QuerySelector(".file-upload__words")?.TextContent ?? file.QuerySelector(".file-upload__state-word")!.TextContent.Trim()));
    }
}
