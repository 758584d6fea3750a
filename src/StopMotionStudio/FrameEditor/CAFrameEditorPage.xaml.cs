/*
 * Runs the frame editor for one project. OnNavigatedTo keeps the project passed as the navigation
 * parameter and defers setup to the page's first Loaded event. ViewDidLoad then loads the project,
 * gives one shared CAImageProducer to the preview, frame-by-frame and timeline views, wires the
 * onion-skin and zoom callbacks, registers notification observers and starts audio muxing in the
 * background. NavigateToPage undoes that wiring before it leaves, and OnNavigatedFrom shuts down
 * the capture view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Windows.System;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using calvirix.stopmotion.frameeditor;     // CAOnionskinController, CAPreviewView
using calvirix.stopmotionstudio.frameeditor; // CAImageProducer
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using StopMotionStudio.Capture;
using StopMotionStudio.ProjectExplorer;
using StopMotionStudio.Util;
using Stop_Motion_Studio;
using Stop_Motion_Studio.Capture;
using Stop_Motion_Studio.ProjectExplorer;
using Stop_Motion_Studio.Util;
using Page = Microsoft.UI.Xaml.Controls.Page;

namespace StopMotionStudio.FrameEditor
{
    public sealed partial class CAFrameEditorPage : Page, CACaptureView.CACaptureViewListener
    {
        /// <summary>
        /// Cancels the audio muxing started in ViewDidLoad. It is cancelled again in
        /// NavigateToPage, so muxing is told to stop when the editor is left.
        /// </summary>
        private CancellationTokenSource mCancellationTokenSource;
        private CAProject mProject;
        /// <summary>
        /// Holds the task returned by PreparePlayerForPlaypack for the muxing run started in
        /// ViewDidLoad.
        /// </summary>
        private Task mRunningTask;
        private bool _isPlaying;
        private bool hasKeyboadControl;
        private List<CAFrame> mFramesToDelete;
        private CACaptureMode mCaptureMode;
        /// <summary>
        /// NavigateToPage stops this timer and sets it to null, so no pending tick runs after
        /// teardown.
        /// </summary>
        private DispatcherTimer _regenDebounceTimer;

        // TIMER
        private bool isAudioBeepTimerPlayed;
        private bool isTimerEnabled;
        private DateTimeOffset lastIntervalTimestamp;

        // LoopTimer
        private DispatcherTimer loopTimer;

        // wait
        private CAWaitView waitView;

        // slider
        private double sliderOverlayControlBeforePlay;

        // blink button detection
        private CAFrame _lastFrameForBlink;

        // tooltip / help
        private List<ToolTip> mToolTips;

        // DEBUG
        ~CAFrameEditorPage()
        {
            // Logs when the garbage collector finalizes the page, which shows whether the teardown
            // in NavigateToPage let the page be collected.
            DLog.Debug("Dealloc", "Finalize", "src\\FrameEditor\\CAFrameEditorPage.xaml.cs");
        }

        /// <summary>
        /// The order of teardown matters: the modal block goes up first so no input reaches the
        /// page during the awaited CleanUndo. Playback and keyboard control stop before the save,
        /// and observers and handlers are removed before the page is left.
        /// </summary>
        private async void NavigateToPage(Type sourcePageType, object parameter)
        {
            ModalBlockView.Visibility = Visibility.Visible;
            EnableKeyboardControl(false);
            Pause();
            App.Window.Activated -= Window_Activated;
            mProject.Save();
            CANotificationManager.UnregisterObserver(this);

            if (_regenDebounceTimer != null)
            {
                _regenDebounceTimer.Stop();
                _regenDebounceTimer = null;
            }

            // Removes the handler added at the end of ViewDidLoad; while it stays attached, the
            // frame list's event keeps a reference to this page.
            mProject.GetFrameList().GetObservableCollection().CollectionChanged -= FrameListCollectionChanged;
            // Signals the muxing task started in ViewDidLoad to stop; the null check covers
            // leaving before that token source was created.
            mCancellationTokenSource?.Cancel();

            loopTimer.Stop();
            mAudioController.Close();

            // Awaited so the undo cleanup finishes before the next page is shown.
            await CleanUndo();

            // The project explorer is popped off the back stack instead of being pushed again, so
            // going back to it does not add a second copy.
            if (sourcePageType == typeof(CAProjectExplorerPage))
            {
                Frame.GoBack();
            }
            else
            {
                Frame.Navigate(sourcePageType, parameter);
            }
        }

        protected override void OnNavigatedFrom(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            // Exceptions from FinishUpAndExit are only logged, so base.OnNavigatedFrom still runs
            // even if the capture view fails to shut down.
            try
            {
                CaptureView.FinishUpAndExit();
            }
            catch (Exception ee)
            {
                DLog.Debug(ee.ToString(), "OnNavigatedFrom", "src\\FrameEditor\\CAFrameEditorPage.xaml.cs");
            }

            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // If the parameter is not a CAProject, mProject keeps whatever value it had before.
            if (e.Parameter is CAProject)
            {
                mProject = e.Parameter as CAProject;
            }

            // The handler removes itself, so ViewDidLoad runs once even if Loaded fires again when
            // the page re-enters the visual tree.
            RoutedEventHandler handler = null;
            handler = (_, __) =>
            {
                ViewDidLoad();
                Loaded -= handler;
            };
            Loaded += handler;
        }

        private async void ViewDidLoad()
        {
            // Blocks input until setup is done; it is hidden again only after observers are
            // registered and the playhead frame is scrolled into view.
            ModalBlockView.Visibility = Visibility.Visible;

            ShowWaitView();

            AppTitleBarLabel.Text = $"Stop Motion Studio - {mProject.Name}";
            DLog.Debug("Open project: " + mProject.projectPath, "ViewDidLoad", "src\\FrameEditor\\CAFrameEditorPage.xaml.cs");

            // The project is loaded before any view is prepared, because every PrepareForProject
            // call below reads from it.
            await mProject.LoadAsync();

            // This brush comes from the "preview_color" key; the same Background is set again
            // further down from "previewBackgroundColor", and that later value is the one left in
            // place.
            var color = CAColor.FromString(CADataManager.StringValueForKey("preview_color", "#000000"));
            ViewUpperScreen.Background = new SolidColorBrush(color);

            DLog.Debug("Setup Frameeditor", "ViewDidLoad", "src\\FrameEditor\\CAFrameEditorPage.xaml.cs");

            // One image producer is shared by the three views below.
            var imageProducer = new CAImageProducer(mProject);

            FramePreviewView.ImageProducer = imageProducer;
            FramePreviewView.PrepareForProject(mProject);

            FrameByFrameView.ImageProducer = imageProducer;
            FrameByFrameView.PrepareForProject(mProject);

            TimelineView.ImageProducer = imageProducer;
            TimelineView.PrepareForProject(mProject);

            TimelineView.Visibility = Visibility.Collapsed;
            // The timeline is shown only while the pointer is over the upper screen. It is rebuilt
            // lazily on entry, and only when NeedsUpdate is set, then scrolled to the playhead
            // frame.
            ViewUpperScreen.PointerEntered += delegate (object s, PointerRoutedEventArgs ee)
            {
                if (TimelineView.NeedsUpdate)
                {
                    TimelineView.UpdateView();
                }

                TimelineView.ScrollToFrame(mProject.GetFrameList().FrameAtPlayhead);                
                TimelineView.Visibility = Visibility.Visible;
            };
            ViewUpperScreen.PointerExited += delegate (object s, PointerRoutedEventArgs ee)
            {
                TimelineView.Visibility = Visibility.Collapsed;
            };
            DLog.Debug("Clean Undo", "ViewDidLoad", "src\\FrameEditor\\CAFrameEditorPage.xaml.cs");
            // Undo cleanup runs on open as well as on leaving, so each editing session starts with
            // its own undo state.
            await CleanUndo();

            DLog.Debug("Clean Cache", "ViewDidLoad", "src\\FrameEditor\\CAFrameEditorPage.xaml.cs");
            await CAFileManager.ClearCacheFolderAsync();

            DLog.Debug("Set background color from settings", "ViewDidLoad", "src\\FrameEditor\\CAFrameEditorPage.xaml.cs");
            string colorValue = CADataManager.StringValueForKey("previewBackgroundColor", "#000000");
            ViewUpperScreen.Background = new SolidColorBrush(CAColor.FromString(colorValue));

            mAudioController.PrepareForProject(mProject);
            mAudioController.UpdatePlayer();

            DLog.Debug("Init PreviewPlayer", "ViewDidLoad", "src\\FrameEditor\\CAFrameEditorPage.xaml.cs");
            // The player gets the audio controller prepared just above and drives FrameByFrameView
            // as its timeline control.
            mPreviewPlayer.PrepareForProject(mProject, mAudioController);
            mPreviewPlayer._timelineControl = FrameByFrameView;

            DLog.Debug("Init FadeView", "ViewDidLoad", "src\\FrameEditor\\CAFrameEditorPage.xaml.cs");
            FadeView.PrepareForProject(mProject);

            DLog.Debug("Init Animation Guide", "ViewDidLoad", "src\\FrameEditor\\CAFrameEditorPage.xaml.cs");
            AnimationsGuideView.PrepareForProject(mProject);

            DLog.Debug("Init ForeGround", "ViewDidLoad", "src\\FrameEditor\\CAFrameEditorPage.xaml.cs");
            ForegroundView.PrepareForProject(mProject);

            DLog.Debug("Init CaptureView", "ViewDidLoad", "src\\FrameEditor\\CAFrameEditorPage.xaml.cs");
            CaptureView.PrepareForProject(mProject);
            CaptureView.SetCACaptureViewListener(this);

            DLog.Debug("Init  OnionskinController", "ViewDidLoad", "src\\FrameEditor\\CAFrameEditorPage.xaml.cs");
            // The onion-skin controller draws over both the live capture view and the still
            // preview, and uses the guide view for animation guides.
            OnionskinController.mViewLive = CaptureView;
            OnionskinController.mViewPreview = FramePreviewView;
            OnionskinController.viewGuides = AnimationsGuideView;

            OnionskinController.actionSHowAnimationGuidesEditor = () =>
            {
                OpenAnimationGuideEditor();
            };
            OnionskinController.actionZoomTo = (double zoomLevel) =>
            {
                ZoomTo(zoomLevel);
            };
            OnionskinController.Update();
            // The zoom controller does not zoom directly; it stores the level in
            // OnionskinController.ZoomLevel, which stays the single place where the current zoom
            // is kept.
            ZoomController.actionZoomTo = (double zoomLevel) =>
            {
                OnionskinController.ZoomLevel = zoomLevel;
            };

            //we need this, because the layout changes only on the first size change event to something not zoomed 
            ViewUpperScreen.SizeChanged += (a, e) => ZoomTo(OnionskinController.ZoomLevel);

            DLog.Debug("Update Framelabel", "ViewDidLoad", "src\\FrameEditor\\CAFrameEditorPage.xaml.cs");
            UpdateFrameLabel();

            DLog.Debug("Update  Capturemode", "ViewDidLoad", "src\\FrameEditor\\CAFrameEditorPage.xaml.cs");
            UpdateCaptureMode();

            EnableKeyboardControl(true);

            DLog.Debug("Setup Notifications", "ViewDidLoad", "src\\FrameEditor\\CAFrameEditorPage.xaml.cs");
            // Each name is tied to one handler, except that the three undo-manager notifications
            // all go to NotificationUndoChanged.
            CANotificationManager.RegisterObserver(this, "NotificationDidSelectFrame", NotificationDidSelectFrame);
            CANotificationManager.RegisterObserver(this, "NotificationDidMovePlayhead", NotificationDidMovePlayhead);
            CANotificationManager.RegisterObserver(this, "NotificationDidStartPlaying", NotificationDidStartPlaying);
            CANotificationManager.RegisterObserver(this, "NotificationDidStopPlaying", NotificationDidStopPlaying);
            CANotificationManager.RegisterObserver(this, "NotificationDidStartDraggingTimeline", NotificationDidStartDraggingTimeline);
            CANotificationManager.RegisterObserver(this, "NotificationDidEndDraggingTimeline", NotificationDidEndDraggingTimeline);
            CANotificationManager.RegisterObserver(this, "NotificationDidInitCaptureDevice", NotificationDidInitCaptureDevice);
            CANotificationManager.RegisterObserver(this, "NotificationDidInitCaptureSource", NotificationDidInitCaptureSource);
            CANotificationManager.RegisterObserver(this, "NotificationDidChangeMask", NotificationDidChangeMask);
            CANotificationManager.RegisterObserver(this, "CAUndoManagerWillCloseUndoGroupNotification", NotificationUndoChanged);
            CANotificationManager.RegisterObserver(this, "CAUndoManagerDidUndoChangeNotification", NotificationUndoChanged);
            CANotificationManager.RegisterObserver(this, "CAUndoManagerDidRedoChangeNotification", NotificationUndoChanged);

            mProject.GetFrameList().GetObservableCollection().CollectionChanged += FrameListCollectionChanged;

            FrameByFrameView.ScrollToFrame(mProject.GetFrameList().FrameAtPlayhead);

            // The block is removed before muxing starts, so the editor can be used while audio is
            // still being prepared.
            ModalBlockView.Visibility = Visibility.Collapsed;


            // The ready callback is set before muxing starts, so it is already in place when the
            // first muxing run finishes.
            this.mAudioController.ReadyToPlaybackBlock = ()=>{this.FirstRunAudioMuxerFinishedAndreadyForPlayback();};

            // start muxing
            this.mCancellationTokenSource?.Cancel();
            this.mCancellationTokenSource = new CancellationTokenSource();
            DLog.Debug("Start Muxing Audio", "ViewDidLoad", "src\\FrameEditor\\CAFrameEditorPage.xaml.cs");
            this.mRunningTask = this.mAudioController.PreparePlayerForPlaypack(this.mCancellationTokenSource.Token);

            // Applies the stored zoom level once setup is done, alongside the SizeChanged handler
            // that applies it again on each resize.
            ZoomTo(OnionskinController.ZoomLevel);
        }
    }
}
