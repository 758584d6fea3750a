/*
 * Runs exports of a project and delivers the result. An animated-GIF format class turns its chosen
 * options into a sized CAExportAnimatedImage. CAShareHandler takes any export format through
 * loading the project and rendering behind a cancellable wait dialog, then saves through a file
 * picker, opens the share UI, or plays the file in a movie page. A static flag stops a second
 * export from starting while one is running, across all handler instances, and errors are shown in
 * a message dialog unless the user cancelled.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using CommunityToolkit.WinUI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Stop_Motion_Studio.ProjectExplorer;
using Stop_Motion_Studio.Util;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using StopMotionStudio.MoviePlayer;
using StopMotionStudio.Util;
using Window = Microsoft.UI.Xaml.Window;
using System.Collections.Generic;
using Stop_Motion_Studio.UI;
using StopMotionStudio.Configuration;

namespace Stop_Motion_Studio.Share
{
    internal class CAExportFormatTypeAnimatedGIF : CAExportFormat
    {
        /// <summary>
        /// Null until GetFormatOptions runs; PrepareExport depends on it being filled.
        /// </summary>
        List<CAExportFormatOptions> formatOptions = null;

        /// <summary>
        /// The shorter side is fixed at 160 and the longer side is scaled by the aspect ratio
        /// (width / height); HD doubles both, and each is then rounded. For 16:9 (≈1.778), SD gives
        /// 284.44 × 160 → 284 × 160 and HD gives 568.9 × 320 → 569 × 320; for 0.75, SD gives 160 ×
        /// 213.33 → 160 × 213.
        /// </summary>
        CASize GetSize(CAProject.CAProjectStoreImageQuality quality, double aspectRatio)
        {
            CASize size;
            if (aspectRatio > 1)
            {
                size = new CASize(160 * aspectRatio, 160);
            }
            else if (aspectRatio == 1)
            {
                size = new CASize(160, 160);
            }
            else
            {
                size = new CASize(160, 160 * (1 / aspectRatio));
            }

            if (quality == CAProject.CAProjectStoreImageQuality.HD)
            {
                size = new CASize(size.Width * 2, size.Height * 2);
            }

            return new CASize(Math.Round(size.Width), Math.Round(size.Height));
        }

        internal CAExportFormatTypeAnimatedGIF(CAProject project)
            : base(project)
        {
        }

        public override CAExport PrepareExport()
        {
            CAExportAnimatedImage renderer = new CAExportAnimatedImage(mProject);
            // Positions 0–3 are aspect ratio, quality, looping and play mode, in the order
            // GetFormatOptions appends them, and each cast must match the type stored in that
            // identifier (double, enum, bool, int).
            double aspectRatio = (double)formatOptions[0].Selected.Identifier;
            CAProject.CAProjectStoreImageQuality quality = (CAProject.CAProjectStoreImageQuality)formatOptions[1].Selected.Identifier;
            bool loopMode = (bool)formatOptions[2].Selected.Identifier;
            int playMode = (int)formatOptions[3].Selected.Identifier;

            renderer.size = GetSize(quality, aspectRatio);
            renderer.loopMode = loopMode;
            renderer.playMode = playMode;

            return renderer;
        }

        public override CAShareFormat GetShareFormat()
        {
            return new CAShareFormatGIF();
        }

        public override List<CAExportFormatOptions> GetFormatOptions()
        {
            if (formatOptions != null)
            {
                return formatOptions;
            }

            // The base list is extended rather than replaced, and PrepareExport reads by position,
            // so the append order below sets the indices.
            formatOptions = base.GetFormatOptions();

            // aspect options.
            List<CASelectionItem> aspects = AspectItems();
            CASelectionItem defaultAspect = aspects[0];
            CAExportFormatOptions optArtraction = new CAExportFormatOptions(
                CALocalize.Localize("Aspect Ratio"),
                new CAColorIcon
                {
                    Icon = CAIconProvider.CAIcon.AspectRatio,
                    color = CAColor.SytemIndigo
                },
                aspects,
                defaultAspect);

            formatOptions.Add(optArtraction);

            // image quality options
            List<CASelectionItem> imageQuality = new List<CASelectionItem>();
            // Large maps to HD, so GetSize doubles the dimensions; it is also the default.
            CASelectionItem highSelection = new CASelectionItem(CAProject.CAProjectStoreImageQuality.HD)
            {
                Label = CALocalize.Localize("Large"),
                Imagelabel = "SD",
            }; ;
            imageQuality.Add(highSelection);
            CASelectionItem lowSelection = new CASelectionItem(CAProject.CAProjectStoreImageQuality.SD)
            {
                Label = CALocalize.Localize("Small"),
                Imagelabel = "HD"
            };
            imageQuality.Add(lowSelection);
            CASelectionItem defaultQuality = imageQuality[0];

            CAExportFormatOptions optQuality = new CAExportFormatOptions(
                CALocalize.Localize("Image Size"),
                new CAColorIcon
                {
                    Icon = CAIconProvider.CAIcon.File,
                    color = CAColor.SytemCyan
                },
                imageQuality,
                defaultQuality);

            formatOptions.Add(optQuality);

            // cyclical options
            List<CASelectionItem> cyclical = new List<CASelectionItem>();
            // Infinite loop (true) is the default, and the bool goes to renderer.loopMode.
            CASelectionItem cyclicalSelection = new CASelectionItem(true)
            {
                Label = CALocalize.Localize("Infinite Loop"),
                Imagelabel = "L"
            };
            cyclical.Add(cyclicalSelection);
            CASelectionItem noCyclicalSelection = new CASelectionItem(false)
            {
                Label = CALocalize.Localize("No Loop"),
                Imagelabel = "N"
            };
            cyclical.Add(noCyclicalSelection);
            CASelectionItem defaultCyclical = cyclical[0];

            CAExportFormatOptions optCyclical = new CAExportFormatOptions(
                CALocalize.Localize("Looping"),
                new CAColorIcon
                {
                    Icon = CAIconProvider.CAIcon.Reverse,
                    color = CAColor.SytemGreen
                },
                cyclical,
                defaultCyclical);

            formatOptions.Add(optCyclical);

            // play mode options
            List<CASelectionItem> playMode = new List<CASelectionItem>();
            // Play modes are plain ints 0, 1 and 2 passed to renderer.playMode, with Forward (0)
            // as the default.
            CASelectionItem playMode0Selection = new CASelectionItem(0)
            {
                Label = CALocalize.Localize("Forward"),
                Imagelabel = "F"
            };
            playMode.Add(playMode0Selection);
            CASelectionItem playMode1Selection = new CASelectionItem(1)
            {
                Label = CALocalize.Localize("Reverse"),
                Imagelabel = "R"
            };
            playMode.Add(playMode1Selection);
            CASelectionItem playMode2Selection = new CASelectionItem(2)
            {
                Label = CALocalize.Localize("Ping-Pong"),
                Imagelabel = "P"
            };
            playMode.Add(playMode2Selection);
            CASelectionItem playMode0 = playMode[0];

            CAExportFormatOptions optPlayMode = new CAExportFormatOptions(
                CALocalize.Localize("Playback"),
                new CAColorIcon
                {
                    Icon = CAIconProvider.CAIcon.Play,
                    color = CAColor.SytemGreen
                },
                playMode,
                playMode0);

            formatOptions.Add(optPlayMode);

            return formatOptions;
        }
    }

    public class CAShareHandler
    {
        /// <summary>
        /// Static, so it blocks concurrent exports across every CAShareHandler instance; it is set
        /// before the first await and cleared in finally.
        /// </summary>
        private static bool sIsExporting;
        /// <summary>
        /// The element whose XamlRoot hosts the wait dialog and against which save errors are
        /// shown.
        /// </summary>
        private FrameworkElement mContext;

        public CAShareHandler(FrameworkElement context)
        {
            mContext = context;
        }

        public void ExportMovie(CAProject project)
        {
            CAExportFormat exportFormat = new CAExportFormatTypeMovie(project);
            PrepareExportAndNavigateTo(SaveOrShare.Save, project, exportFormat, null);
        }

        /// <summary>
        /// Shows the format chooser in a navigation view anchored to configurationAnchor. The
        /// callback always closes the view, and only a non-null format goes on to export and save.
        /// </summary>
        public void Save2(CAProject project, Grid configurationAnchor)
        {
            CAShareFormatChooserView chooserView = new CAShareFormatChooserView(project);
            CANavigationView dialog = new CANavigationView();
            chooserView.SetNavigationView(dialog);
            chooserView.ShareHandler = (CAExportFormat exportFormat) =>
            {
                dialog.Close();
                if (exportFormat != null)
                {
                    PrepareExportAndNavigateTo(SaveOrShare.Save, project, exportFormat, null);
                }
            };
            dialog.Show(chooserView, configurationAnchor);
        }

        public async void Save(CAProject project)
        {
            new CAShareFormatChooserView(project);
        }

        /// <summary>
        /// Exports a movie and, on success, navigates the page's frame to the movie player with the
        /// file URI, so page must not be null.
        /// </summary>
        public void Play(CAProject project, Page page)
        {
            CAExportFormat exportFormat = new CAExportFormatTypeMovie(project);
            PrepareExportAndNavigateTo(SaveOrShare.Play, project, exportFormat, page);
        }

        /// <summary>
        /// A ContentDialog needs a XamlRoot before it can show. Any failure to show, such as
        /// another content dialog already being open, is logged and returned as None instead of
        /// thrown.
        /// </summary>
        private async Task<ContentDialogResult> ShowDialogAsync(FrameworkElement element, ContentDialog dialog)
        {
            dialog.XamlRoot = element.XamlRoot;
            try
            {
                return await dialog.ShowAsync();
            }
            catch (Exception e)
            {
                DLog.Debug("Could not show dialog: " + e.Message);
                return ContentDialogResult.None;
            }
        }

        private async void PrepareExportAndNavigateTo(SaveOrShare saveOrShare, CAProject project, CAExportFormat exportFormat, Page page = null)
        {
            Exception error = null;
            string lastTaskInfo = null;
            CAExport renderer = null;

            // A second request while an export runs returns silently, without any message.
            if (sIsExporting)
            {
                return;
            }

            sIsExporting = true;

            CancellationTokenSource exportCts = new CancellationTokenSource();
            CAWaitView waitView = new CAWaitView(null);
            // Not awaited, so the wait dialog stays open while the export continues below; Hide in
            // finally closes it.
            ShowDialogAsync(mContext, waitView);

            string exportPath = null;
            try
            {
                await project.LoadAsync();
                renderer = exportFormat.PrepareExport();
                // The token is handed to the wait view only after PrepareExport, so the wait
                // view's cancel applies to the Export step.
                waitView.CancellationTokenSource = exportCts;
                exportPath = await renderer.Export(exportCts.Token);
                // A null path counts as a failure, so the delivery steps below never receive a
                // null file path.
                if (exportPath == null)
                {
                    throw new Exception("Invalid export path.");
                }
            }
            catch (Exception e)
            {
                // This HResult is replaced with a localized unsupported-format message, and the
                // original exception is dropped.
                if (e.HResult == -1072847854)
                {
                    e = new Exception(CALocalize.LocalizedString("The device does not support the selected format. Please choose a different format and try again."));
                }

                if (renderer != null)
                {
                    // The renderer's last task description is kept so the error report can name
                    // the step that failed.
                    lastTaskInfo = renderer.currentTaskInfo;
                }

                error = e;
            }
            finally
            {
                renderer = null;
                waitView.Hide();
                sIsExporting = false;
            }

            // A cancelled export exits quietly, even when it ended in an exception, so no error is
            // shown for it.
            if (exportCts.IsCancellationRequested)
            {
                return;
            }

            if (error != null)
            {
                string helpUrl = "https://support.example/5623";
                if (lastTaskInfo != null)
                {
                    // Error code 1003 is reported with the context CAProjectDetail, followed by
                    // the last task info when there is one.
                    CAUtil.ShowErrorMessage(error, "CAProjectDetail - " + lastTaskInfo, 1003, helpUrl);
                }
                else
                {
                    CAUtil.ShowErrorMessage(error, "CAProjectDetail", 1003, helpUrl);
                }

                DLog.Debug(error.ToString());
                return;
            }

            switch (saveOrShare)
            {
                case SaveOrShare.Save:
                    // The save dialog is queued on the app's main dispatcher queue, so the picker
                    // opens there rather than inline.
                    App.MainDispatcherQueue.TryEnqueue(() =>
                    {
                        ShowSaveFileDialog(project, exportPath);
                    });
                    break;
                case SaveOrShare.Share:
                    DataTransferManagerInterop.ShowShareUIForWindow(App.WindowHandle);
                    break;
                case SaveOrShare.Play:
                    // new Uri throws for a relative path, so the export path must be absolute
                    // here.
                    Uri movieUri = new Uri(exportPath);
                    page.Frame.Navigate(typeof(CAMoviePlayerPage), movieUri);
                    break;
            }
        }

        /// <summary>
        /// Lets the user choose a destination and copies the exported file there, replacing any
        /// existing file; this method leaves the exported file where it is.
        /// </summary>
        private async void ShowSaveFileDialog(CAProject project, string exportPath)
        {
            string fileName = CAFileManager.MakeValidFileName(project.Name);
            FileSavePicker savePicker = InitializeWithWindow(new FileSavePicker(), App.WindowHandle);
            savePicker.SuggestedStartLocation = PickerLocationId.VideosLibrary;
            string extension = Path.GetExtension(exportPath);
            // The picker offers only the export's own extension, used as both the label and the
            // allowed type; a path ending in .gif offers a single .gif choice.
            savePicker.FileTypeChoices.Add(extension, new List<string> { extension });
            savePicker.SuggestedFileName = fileName;

            StorageFile file = null;
            try
            {
                file = await savePicker.PickSaveFileAsync();
                // A null file means the picker was dismissed; this is logged and not treated as an
                // error.
                if (file == null)
                {
                    DLog.Debug("Operation canceled.");
                    return;
                }

                StorageFile exportFile = await StorageFile.GetFileFromPathAsync(exportPath);
                await exportFile.CopyAndReplaceAsync(file);
                DLog.Debug("File " + file.Name + " was saved.");
            }
            catch (Exception e)
            {
                CAAnalytics.TrackError(e, "Share", 701);
                // Names the chosen file if one was picked, otherwise the suggested name, and the
                // shown message ends with the HResult as eight hex digits.
                string message = string.Format(CALocalize.LocalizedString("File %@ couldn't be saved."), file?.Name ?? fileName);
                CAUtil.ShowMessage(mContext, $"{message} - (Share@0x{e.HResult:X8})");
            }
        }

        /// <summary>
        /// Desktop WinUI pickers need an owner window handle before they can show. This call
        /// associates the picker with the handle and returns the same picker for chaining.
        /// </summary>
        private static FileSavePicker InitializeWithWindow(FileSavePicker obj, IntPtr windowHandle)
        {
            WinRT.Interop.InitializeWithWindow.Initialize(obj, windowHandle);
            return obj;
        }

        /// <summary>
        /// Selects what PrepareExportAndNavigateTo does with the exported file.
        /// </summary>
        private enum SaveOrShare
        {
            Save = 0,
            Share = 1,
            Play = 2,
        }
    }
}
