/*
 * Exports a project by zipping its project folder into a file in the clean render cache folder,
 * named after the sanitized project name with a stopmotionstudiomobile extension, and returns that
 * file's path.
 */
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;

namespace Stop_Motion_Studio.Share;
internal class CAExportProject : CAExport
{
    internal CAExportProject(CAProject project) : base(project)
    {
    }

    public override async Task<string?> Export(CancellationToken ct = default)
    {
        var cleanName = calvirix.stopmotionstudio.util.CAFileManager.MakeValidFileName(mProject.Name);
        string file = $"{cleanName}.{"stopmotionstudiomobile"}";
        try
        {
            var folder = await GetCleanRenderCacheFolderAsync();

            var tmpFile = await folder.CreateFileAsync(file, Windows.Storage.CreationCollisionOption.ReplaceExisting);
            await CAFileManager.ZipFileAsync(mProject.projectPath, tmpFile.Path, this, ct);
            return tmpFile.Path;
        }
        catch (OperationCanceledException)
        {

        }
        // Cancellation during zipping yields null instead of a path; other exceptions propagate to
        // the caller.
        return null;
    }
}
