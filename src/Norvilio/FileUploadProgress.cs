/*
 * Snapshot of upload progress, in bytes, with an optional error text.
 */
namespace Norvilio;

public class FileUploadProgress
{
    public long Total { get; init; }
    public long Completed { get; init; }
    public string? Error { get; init; }
}
