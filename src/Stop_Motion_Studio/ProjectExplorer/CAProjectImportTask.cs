/*
 * Lets the user pick a .stopmotionstudiomobile file and imports it into the project store,
 * returning the new project, or null when the picker is dismissed. While the import runs, a modal
 * wait dialog is shown that holds this task's cancellation source, and the dialog is hidden
 * however the import ends.
 */
using calvirix.stopmotionstudio.project;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Threading;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.UI;
using StopMotionStudio.Util;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace Stop_Motion_Studio.ProjectExplorer;

class CAProjectImportTask
{
    /// <summary>
    /// Created for each import that gets no token from its caller; starting such an import cancels
    /// the previous one through this source.
    /// </summary>
    private CancellationTokenSource mCancellationTokenSource = null;
    private FrameworkElement mContext;

    public CAProjectImportTask(FrameworkElement context)
    {
        mContext = context;
    }

    public async Task<CAProject> ImportProject(CancellationToken ct = default)
    {
        // A file picker in a desktop WinUI app must be bound to a window handle before it is
        // shown; here that is the app's main window.
        var picker = InitializeWithWindow(new FileOpenPicker
        {
            ViewMode = PickerViewMode.Thumbnail
        }, App.WindowHandle);
        picker.FileTypeFilter.Add(".stopmotionstudiomobile");

        StorageFile file = (await picker.PickSingleFileAsync());
        if (file != null)
        {
            // The task makes its own source, which the wait view can cancel, only when no token
            // was passed; a caller's token is used as given.
            if (ct == CancellationToken.None)
            {
                mCancellationTokenSource?.Cancel();
                mCancellationTokenSource = new CancellationTokenSource();
                ct = mCancellationTokenSource.Token;
            }
            
            ShowWaitView();
            try
            {
                CAProject project = await CAProjects.Instance.ImportProject(file, ct);
                return project;
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so the wait dialog is dismissed
                // however the import ends.
                HideWaitView();
            }
        }

        return null;
    }

    private CAWaitView waitView = null;
    async private Task<ContentDialogResult> ShowDialogAsync(
        FrameworkElement element,
        ContentDialog dialog
    )
    {
        // A ContentDialog needs the XamlRoot of an element already on screen to know where to
        // appear.
        dialog.XamlRoot = element.XamlRoot;
        var result = await dialog.ShowAsync();
        return result;
    }

    private static FileOpenPicker InitializeWithWindow(FileOpenPicker obj, nint windowHandle)
    {
        WinRT.Interop.InitializeWithWindow.Initialize(obj, windowHandle);
        return obj;
    }

    private void ShowWaitView()
    {
        waitView = new CAWaitView(null);
        waitView.CancellationTokenSource = mCancellationTokenSource;
        // The dialog task is not awaited because ShowAsync completes only when the dialog closes;
        // the import continues while the dialog is open.
        _ = ShowDialogAsync(mContext, waitView);
    }

    private void HideWaitView()
    {
        waitView?.Hide();
        waitView = null;
    }
}
