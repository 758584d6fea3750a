/*
 * A page that edits one frame, or the project's animation guides, as a stack of painter layers.
 * OnNavigatedTo reads the project, mode, optional frame and size from the navigation dictionary.
 * It then defers setup to ViewDidLoad on the first Loaded event, which wires the views, loads the
 * content, adapts the toolbar to the mode and resets undo history. Going back runs CloseAsync,
 * which saves the frame unless loading failed, stores the brush, and clears the layers and undo.
 * After that the page either invokes DidCloseHandler or pops the navigation stack. Encode
 * serializes the canvas and its layers into nested dictionaries.
 */
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Stop_Motion_Studio;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace StopMotionStudio.Painter;

public partial class CAPainterPage : Page
    {
        // View Mode
        private CAPainterViewControllerMode mMode;

        // Keep a object handle to model and controller
        private CAPainterCanvasViewModel CanvasModel = new CAPainterCanvasViewModel();

        // Hold the project informations
        private CAProject mProject;

        // Canvas size
        private CASize mCanvasSize;

        // The current frame we are editing.
        private CAFrame mFrame;

        // The capture view where the painter might be captured from.
        private UserControl mCaptureView;

        // Zoom factor
        private double mCurrentZoom;

        // Zoom
        private const double ZoomStep = 1.25;
        /// <summary>
        /// Zoom factor bounds of 0.1x and 16x. The initial ZoomTo(0.9) in ViewDidLoad lies between
        /// them.
        /// </summary>
        private const double MinZoom = 0.1;
        private const double MaxZoom = 16.0;

        // Panning
        private const double DragThreshold = 4.0;
        /// <summary>
        /// Pan gesture state: whether a pan is running and whether the pointer has moved, plus the
        /// pointer and scroll positions captured when the pan started.
        /// </summary>
        private bool _isPanning;
        private bool _hasDragged;
        private CAPoint _panStartPointer;
        private CAPoint _panStartScroll;

        // Layers list bound to the UI
        private readonly ObservableCollection<CAPainterLayerItem> mLayers
            = new ObservableCollection<CAPainterLayerItem>();

        // Whether the page handles keyboard input
        public bool hasKeyboadControl = true;

        // Failed to load
        private bool mLoadFailed;

        // Dialog shown
        private static bool sDialogOpen = false;

        // A handler to the did close function
        public Action DidCloseHandler;

        // File in the project folder that holds the animation guides
        public const string GUIDES_DP3_FILE_NAME = "guides.dp3";

        /// <summary>
        /// InitializeComponent only builds the XAML tree. Anything that needs the project or mode
        /// waits for OnNavigatedTo and the Loaded event.
        /// </summary>
        public CAPainterPage() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs only when the garbage collector reclaims the page, so the log line shows whether a
        /// closed painter was actually released.
        /// </summary>
        ~CAPainterPage() {
            DLog.Debug("Release CAPainterPage.");
        }

        /// <summary>
        /// Open the painter with a project and the mode. Additional parameters 
        /// </summary>
        /// <param name="e">Navigation arguments with the parameter dictionary</param>
         async protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The parameter must be a Dictionary<string, object>. Otherwise info is null and the
            // first lookup throws a NullReferenceException.
            base.OnNavigatedTo(e);
            DLog.Debug("Painter opened. Get parameter");

            // get project
            Dictionary<string, object> info = e.Parameter as Dictionary<string, object>;
            // "project" and "mode" are required keys; a missing one throws KeyNotFoundException.
            // The "as" cast yields null when the value is not a CAProject.
            this.mProject = info["project"] as CAProject;

            // get view controller mode
            this.mMode = (CAPainterViewControllerMode)info["mode"];

            // get frame if available
            if (info.ContainsKey("frame"))
            {
                // Optional. Without it mFrame stays null, and outside guide mode that null is
                // still passed to LoadFrameIntoPainterAsync.
                this.mFrame = info["frame"] as CAFrame;
           }

            // get the canvas size
            if (info.ContainsKey("size"))
            {
                // Optional as well; the "as" cast leaves mCanvasSize null for a value of another
                // type.
                this.mCanvasSize = info["size"] as CASize;
            }

            // wait for page loaded
#pragma warning disable VSTHRD101 // Avoid unsupported async delegates
            void handler(object sender, RoutedEventArgs e)
            {
                // ViewDidLoad is async void, so the handler returns before page loading is done.
                ViewDidLoad();
                // remove handler to prevent mutliple calls
                this.Loaded -= handler;
            }
            // The handler is attached after all parameters are read, so ViewDidLoad sees mProject
            // and mMode. It removes itself, so a later Loaded event does not repeat the setup.
            this.Loaded += handler;
#pragma warning restore VSTHRD101 
        }

        

        /// <summary>
        /// CloseAsync is awaited first, so the frame is saved before leaving. Returns true only
        /// when it navigated back through Frame. With DidCloseHandler set, the handler runs and the
        /// result is false.
        /// </summary>
        private async Task<bool> On_BackRequestedAsync() {
            await CloseAsync();

            if (DidCloseHandler != null) {
                DidCloseHandler?.Invoke();
            } else {
                if(Frame.CanGoBack) {
                    Frame.GoBack();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Dropping the observers here stops notifications reaching a page that is no longer shown.
        /// CloseAsync does the same when closing normally.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e) {
            CANotificationManager.UnregisterObserver(this);
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Declared async void, so no caller awaits it. Exceptions outside the try block below are
        /// not returned to OnNavigatedTo.
        /// </summary>
        private async void ViewDidLoad() {

            DLog.Debug("Loading view");

            // Setup titlebar
            Stop_Motion_Studio.App.Window.SetTitleBar(AppTitleBar);

            // Localize menu flyouts
            CALocalize.Localize(AddMediaFlyOut);
            CALocalize.Localize(LayerToolMenuFlyOut);
            // Set canvas size
            ViewZoom.Width = 960;
            ViewZoom.Height = 540;
            ViewDraw.Width = 960;
            ViewDraw.Height = 540;

            // Update layer list when changed
            mLayers.CollectionChanged += Layers_CollectionChanged;
            ApplyLayoutBindings(GridViewLayers, SelectButton, RevealButton, ConcealButton, BrushButton, EraseButton, FillButton, PanButton, ZoomButton);

            // Setup onionskin
            DLog.Debug("Setup onionskin");
            // The onion skin controller draws over the live view and the preview. It zooms the
            // page back through the ZoomTo callback.
            OnionskinController.mViewLive = ViewDraw;
            OnionskinController.mViewPreview = PreviewView;
            OnionskinController.viewGuides = AnimationsGuideView;
            OnionskinController.actionZoomTo = (double zoomLevel) => {
                ZoomTo(zoomLevel);
            };
            OnionskinController.Update();

            // Setup brush
            DLog.Debug("Setup brush");
            BrushControlView.BrushPreviewView = BrushPreviewView;
            BrushControlView.ColorPipetteControl = ColorPipetteControl;
            BrushControlView.ViewModel = CanvasModel;


            // Setup buttons.
            DLog.Debug("Setup buttons");
            NextFrameButton.Click += NextFrameButton_Click;
            FrameSelectButton.Click += FrameSelectButton_Click;

            CleanFrameButton.Click += CleanFrameButton_Click;

            // Title bar update
            AppTitleBarLabel.Text = $"Stop Motion Studio - {mProject.Name}";

            // Setup content

            DLog.Debug("Loading frame into painter");

            // On a load error the message is shown and mLoadFailed is set. CloseAsync then skips
            // saving, so a half-loaded painter never overwrites the frame. The return skips mode
            // setup and observer registration.
            try {
                if (mMode != CAPainterViewControllerMode.AnimationGuide) {
                    await LoadFrameIntoPainterAsync(mFrame);
                } else {
                    await LoadAnimationGuidesIntoPainterAsync();
                }
            } catch (Exception ex) {
                CAUtil.ShowErrorMessage(ex, "CAProjectPainter", 52);
                mLoadFailed = true;
                await On_BackRequestedAsync();
                return;
            }


            // Each mode hides tools it does not support. Paint and Mask start with different
            // tools, and AnimationGuide strips the page down to plain layer editing.
            switch (mMode) {
                case CAPainterViewControllerMode.Paint:

                    ConcealButton.Visibility = Visibility.Collapsed;
                    RevealButton.Visibility = Visibility.Collapsed;
                    CleanFrameButton.Visibility = Visibility.Collapsed;

                    ShowMatteButton.Visibility = Visibility.Collapsed;
                    KeepGarbageMatteButton.Visibility = Visibility.Collapsed;

                    SelectTool(CATool.CAToolType.CAToolTypeSelection);
                    break;
            case CAPainterViewControllerMode.AnimationGuide:

                RevealButton.Visibility = Visibility.Collapsed;
                ConcealButton.Visibility = Visibility.Collapsed;
                CleanFrameButton.Visibility = Visibility.Collapsed;
                ShowMatteButton.Visibility = Visibility.Collapsed;
                KeepGarbageMatteButton.Visibility = Visibility.Collapsed;

                    ViewDraw.Background = null;
                    PainterCenterButtonPanel.Visibility = Visibility.Collapsed;

                    // Without the flyout, a click no longer opens the add-media menu and goes
                    // straight to AddLayerButton_Click.
                    AddLayerButton.Flyout = null;
                    AddLayerButton.Click += AddLayerButton_Click;

                    OnionskinController.Visibility = Visibility.Collapsed;

                    SelectTool(CATool.CAToolType.CAToolTypeSelection);
                    break;
                case CAPainterViewControllerMode.Mask:

                    BrushButton.Visibility = Visibility.Collapsed;
                    EraseButton.Visibility = Visibility.Collapsed;
                    EditButton.Visibility = Visibility.Collapsed;
                    LayerButton.Visibility = Visibility.Collapsed;

                    SelectTool(CATool.CAToolType.CAToolTypeReveal);
                    break;
            }

            // Reached only after a successful load.
            RegisterObservers();


            // Clear history from an older load
            Stop_Motion_Studio.Util.CAUndoManager.Instance.RemoveAllActions();


            // Update GUI
            UpdateFrameNumber();
            SetTooltips();
            UpdateUndoRedo();
            UpdateGUI();

            // Starts slightly zoomed out so the whole canvas fits with a margin.
            ZoomTo(0.9);

            DLog.Debug("Painter is up and running.");
        }

        /// <summary>
        /// ModalBlockView is shown first to block input during the async save. A save error is
        /// reported but does not stop the brush save or cleanup. Cleanup errors are only logged, so
        /// closing always completes.
        /// </summary>
        protected virtual async Task CloseAsync() {

            DLog.Debug("Closing painter");
            ModalBlockView.Visibility = Visibility.Visible;
            CANotificationManager.UnregisterObserver(this);
            UpdateGUI();

            DLog.Debug("Save data back to frame");
            try {
                if (!mLoadFailed) {
                    await SaveFrameFromPainterAsync(mFrame);
                }
            } catch(Exception ex) {
                CAUtil.ShowErrorMessage(ex, "CAProjectPainter", 205);
            }

            DLog.Debug("Save brush");
            SaveBrushConfiguration();

            // Make sure to cleanup undo
            DLog.Debug("Cleanup");
            try {
                ViewDraw.Children.Clear();
                mLayers.Clear();
                Stop_Motion_Studio.Util.CAUndoManager.Instance.RemoveAllActions();
            } catch(Exception ex) {
                DLog.Debug(ex.Message);
            }
        }

                

        // CloseAsync removes these observers, so they are registered again for every loaded frame.
        private void RegisterObservers() {
            // All three undo events route to one handler that refreshes the undo and redo buttons.
            CANotificationManager.RegisterObserver(this, "CAUndoManagerWillCloseUndoGroupNotification", NotificationUndoChanged);
            CANotificationManager.RegisterObserver(this, "CAUndoManagerDidUndoChangeNotification", NotificationUndoChanged);
            CANotificationManager.RegisterObserver(this, "CAUndoManagerDidRedoChangeNotification", NotificationUndoChanged);
            CANotificationManager.RegisterObserver(this, "CAPainterDidStartTextEditingNotification", NotificationPainterLayerDidStartTextEdit);
        }

        /// <summary>
        /// Ignores sender and userData; any of these events simply triggers a refresh.
        /// </summary>
        void NotificationUndoChanged(object sender,Dictionary<string,object> userData) {
            UpdateUndoRedo();
        }

        /// <summary>
        /// The crop block always describes the full canvas without cropping. For 960x540 the center
        /// list is 480, 270, 0.5, 0.5, the frame is 0, 0, 960, 540, and the transform is the
        /// identity affine matrix 1, 0, 0, 1, 0, 0.
        /// </summary>
        public async Task<Dictionary<string, object>> Encode() {
            CASize size = new CASize(ViewDraw.Width, ViewDraw.Height);

            Dictionary<string, object> crop = new Dictionary<string, object>
            {
                {
                    "center", new List<object>
                        {
                            size.Width / 2.0,
                            size.Height / 2.0,
                            0.5,
                            0.5
                        }
                },
                {
                    "frame", new List<object>
                        {
                            0,
                            0,
                            size.Width,
                            size.Height
                        }
                },
                {
                    "transform", new List<object>
                        {
                            1,
                            0,
                            0,
                            1,
                            0,
                            0
                        }
                }
            };

            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "crop", crop }
            };

            // Get layers
            List<CAPainterLayer> allLayers = GetLayers();

            // Create layer data
            List<object> layers = new List<object> { };



            // Layers are awaited one at a time, so the list keeps GetLayers order. With no layers
            // the "layer" entry is an empty list.
            for (int i = 0; i < allLayers.Count; i++) {
                var pCA = await allLayers[i].Encode(true);
                layers.Add(pCA);
            }

            data.Add("layer", layers);

            // Wraps the payload under "data" together with fixed title, version, system and info
            // metadata.
            Dictionary<string, object> authorData = new Dictionary<string, object> 
            {
                { "title", "Deluxe Paint" },
                { "version", 6.0 },
                { "system", "Windows" },
                { "info", "Deluxe Paint, (c)2016-2026 Calvirix, LLC" },
                { "data", data}
            };

            return authorData;
        }


    }
