using Microsoft.AspNetCore.Components.Forms;

namespace Misadex.Web.Components.Fields;

/// <summary>
/// A file a person chose in a <see cref="FileUpload"/>, as the page's <c>OnFile</c> is handed it: its name and
/// size, and its bytes, read no further than the upload's largest size, each read told as the file's progress.
/// </summary>
public sealed class ChosenFile(IBrowserFile file, long maxFileSize, Action<long> bytesRead)
{
    /// <summary>The file's name, as the person's device gave it.</summary>
    public string Name => file.Name;

    /// <summary>The file's size in bytes.</summary>
    public long Size => file.Size;

    /// <summary>
    /// Copies the file's bytes into <paramref name="destination"/>, telling the upload how far it has read.
    /// </summary>
    public async Task CopyToAsync(Stream destination, CancellationToken cancellationToken)
    {
        await using Stream source = file.OpenReadStream(maxFileSize, cancellationToken);
        byte[] buffer = new byte[81920];
        long read = 0;
        int count;
        while ((count = await source.ReadAsync(buffer, cancellationToken)) > 0)
        {
            await destination.WriteAsync(buffer.AsMemory(0, count), cancellationToken);
            read += count;
            bytesRead(read);
        }
    }
}
