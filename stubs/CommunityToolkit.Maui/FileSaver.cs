// Stand-in for CommunityToolkit.Maui.Storage.FileSaver. With no save dialog to ask, the file goes to the user's
// documents folder under the proposed name, and where it went is printed (as the dialog would show it).
namespace CommunityToolkit.Maui.Storage;

public interface IFileSaver
{
    Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
}

public record FileSaverResult(string? FilePath, Exception? Exception)
{
    public bool IsSuccessful => Exception is null;
}

public sealed class FileSaver : IFileSaver
{
    public static IFileSaver Default { get; } = new FileSaver();

    public async Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default)
    {
        try
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
            var path = Path.Combine(folder, Path.GetFileName(fileName));
            await using var file = File.Create(path);
            await stream.CopyToAsync(file, cancellationToken);
            Console.WriteLine($"[saved] {path}");
            return new FileSaverResult(path, null);
        }
        catch (Exception ex)
        {
            return new FileSaverResult(null, ex);
        }
    }
}
