using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Stop_Motion_Studio.Filter;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using WinRT;
using calvirix.stopmotionstudio;
using calvirix.stopmotionstudio.frameeditor;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using System.Collections.Concurrent;



namespace calvirix.stopmotion.frameeditor {
    public sealed partial class CAPreviewView : UserControl {
        
        private static readonly int maxOnionLayers = 4;
        private readonly List<Image> _onionLayers = new List<Image>();
        private int _currentNumberOfOnionSkinLayers;
        
        // The Ticker
        private readonly DispatcherTimer loopTimer; // Fires about 30 times a second
        /// <summary>
        /// Holds at most one frame, since every enqueue clears the queue first.
        /// </summary>
        private readonly Queue<CAFrame> _framePipeline = new Queue<CAFrame>(1);

        // Logic State
        private CAImageProducer? _imageProducer;
        private CAProject? _project;
        private CAFrameList? _frameList;
        /// <summary>
        /// Set and cleared around each render; while it is true, every tick returns early.
        /// </summary>
        private volatile bool _isRenderingInFlight;

        // Pending Data (produced by the pipe, consumed by the loop)
        private CAImageProducer.ImageProducerType _pendingType;
        private bool _pendingForceUpdate;
        private CancellationTokenSource? _onionCts;


        bool isFullFrame = false;
        private DateTimeOffset startTime;
        private CAFrame? lastFrame;


        internal CAImageProducer ImageProducer {
            set => _imageProducer = value;
        }

        public CAPreviewView() {
            this.InitializeComponent();

            // 1. Setup the Centralized Ticker
            loopTimer = new DispatcherTimer();
            loopTimer.Tick += LoopTimer_Tick;
            loopTimer.Interval = TimeSpan.FromMilliseconds(33); // 30 FPS
            // Runs from construction until Unloaded stops it.
            loopTimer.Start(); // Always running!

            // 2. Setup Onion Skin Layers
            // We load these once and reuse them to avoid layout thrashing
            double opacity = 1.0;
            for (int i = 0; i < maxOnionLayers; i++) {
                var image = new Image {
                    Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };

                OnionRootView.Children.Add(image);
                // Halved before assignment, so layer opacities are 0.5, 0.25, 0.125 and 0.0625,
                // with nearer frames drawn stronger.
                opacity *= 0.5;
                image.Opacity = opacity;
                _onionLayers.Add(image);
            }
        }


        public void PrepareForProject(CAProject project) {
            _project = project;

            // Create producer if needed
            _imageProducer ??= new CAImageProducer(_project);

            _frameList = _project.GetFrameList();

            // Register Observers
            CANotificationManager.RegisterObserver(this, "NotificationDidMovePlayhead", NotificationDidMovePlayhead);
            CANotificationManager.RegisterObserver(this, "NotificationDidUpdateFrame", NotificationDidUpdateFrame);
            CANotificationManager.RegisterObserver(this, "NotificationDidChangeFilter", NotificationDidChangeFilter);
        }

        #region Notification Handlers

        /// <summary>
        /// Without an "effect" key the project's own filter is used, and a null name clears the
        /// filter. The re-render goes through UpdateFrame, which only proceeds for lastFrame.
        /// </summary>
        private void NotificationDidChangeFilter(object? sender, Dictionary<string, object> userData) {
            // 1. Extract the new filter name
            string? newFilterName = userData.ContainsKey("effect")
                ? userData["effect"] as string
                : _project.Filter;

            // 2. Update the Producer's State
            if (newFilterName == null) {
                _imageProducer.filter = null;
            }
            else {
                _imageProducer.filter = CAFilterFactory.GetFilter(newFilterName);
            }


            // 3. Re-render the current view
            this.UpdateFrame(lastFrame);
        }

        private void NotificationDidUpdateFrame(object? sender, Dictionary<string, object> userData) {
            var frame = (CAFrame)userData["FRAME"];
            UpdateFrame(frame);
        }

        private void NotificationDidMovePlayhead(object? sender, Dictionary<string, object> userData) {
            var frame = (CAFrame)userData["FRAME"];
            ShowFrame(frame);
        }

        #endregion
        // -------------------------
        // 1. NOTIFICATION SYSTEM
        // -------------------------
        public void UpdateFrame(CAFrame? frame) {
            // Reference comparison: only edits to the frame on screen are re-rendered, and edits
            // to other frames are ignored.
            if (frame == lastFrame) {
                // Note: Usually default to view-sized render for edits
                isFullFrame = false;
                startTime = DateTimeOffset.Now; // Reset upgrade timer
                EnqueueFrameRequest(frame, CAImageProducer.ImageProducerType.ImageProducerTypePreview, true);
            }
        }

        public void ShowFrame(CAFrame? frame) {
            var type = CAImageProducer.ImageProducerType.ImageProducerTypePreview;
            var previewQuality = CADataManager.IntValueForKey("previewQuality", 0);
            // Setting 2 renders full quality at once and marks the frame as upgraded, so no later
            // upgrade runs for it.
            if (previewQuality == 2) {
                type = CAImageProducer.ImageProducerType.ImageProducerTypeFrame;
            }

            lastFrame = frame;
            startTime = DateTimeOffset.Now; // Start the "upgrade" timer
            isFullFrame = (type == CAImageProducer.ImageProducerType.ImageProducerTypeFrame);

            EnqueueFrameRequest(frame, type, false);
        }

        
        private void EnqueueFrameRequest(CAFrame? frame, CAImageProducer.ImageProducerType type, bool forceUpdate) {
            // A null frame leaves any queued request in place.
            if (frame == null) return;

            // "Intelligent Overwriting": 
            // Just save the data. The Loop Timer will pick it up.
            // This ensures we never exceed about 30 renders/sec.
            lock (_framePipeline) {
                _framePipeline.Clear(); // We only care about the absolute latest frame
                _framePipeline.Enqueue(frame);
                // The type and force flag are written under the same lock as the frame, so they
                // match the latest request.
                _pendingType = type;
                _pendingForceUpdate = forceUpdate;
            }
        }


        /// <summary>
        /// Starts at most one render at a time. A queued request takes priority, and the shown
        /// frame is upgraded to full quality only when the queue is empty.
        /// </summary>
        private void LoopTimer_Tick(object? sender, object e) {
            // 1. CHECK: Are we already busy? If so, skip this tick.
            if (_isRenderingInFlight) {
                return;
            }

            // 2. PULL: Priority to new Notification requests
            CAFrame? frameToProcess = null;
            lock (_framePipeline) {
                if (_framePipeline.Count > 0)
                    frameToProcess = _framePipeline.Dequeue();
            }

            if (frameToProcess != null) {
                _ = ProcessFrameAsync(frameToProcess, _pendingType, _pendingForceUpdate);
                return;
            }

            // 3. FALLBACK: Automatic High-Quality Upgrade
            // If no new user actions, and it's been long enough, upgrade current frame
            if (!isFullFrame && lastFrame != null) {
                var elapsed = DateTimeOffset.Now - startTime;
                // Fires on the first tick more than 0.5 s after the last ShowFrame or UpdateFrame
                // call, which is about the 16th tick at 33 ms.
                if (elapsed.TotalSeconds > 0.5) { // 0.5s timeout
                    // Set before the render starts, so each shown frame is upgraded at most once
                    // until ShowFrame or UpdateFrame resets the flag.
                    isFullFrame = true; // Mark as upgraded
                    DLog.Debug("Triggering full frame upgrade for: " + lastFrame.frameID);
                    _ = ProcessFrameAsync(lastFrame, CAImageProducer.ImageProducerType.ImageProducerTypeFrame, true);
                }
            }
        }

        private async Task ProcessFrameAsync(CAFrame? frame, CAImageProducer.ImageProducerType type, bool forceUpdate) {
            if (frame == null || _isRenderingInFlight) return;
            _isRenderingInFlight = true;

            try {
                // Stops onion loads still running for the previous frame. It must run before the
                // Token read, because it always leaves _onionCts non-null.
                CancelPendingOnionSkins();
                var onionToken = _onionCts.Token;

                // Get the main image (this is the slow part)
                ImageSource? result = type == CAImageProducer.ImageProducerType.ImageProducerTypeFrame
                    ? await _imageProducer.GetImageForFrame(frame)
                    : await _imageProducer.GetPreviewImageForFrame(frame);

                // A null result keeps the previous image on screen.
                if (result != null) {
                    ViewImageFrame.Source = result;
                }

                // The onion load below is not awaited, so the render flag clears without waiting
                // for the layers.
                lastFrame = frame;

                // Start onion skin loading AFTER the main image is set
                _ = LoadOnionSkinTaskAsync(frame, type, onionToken);
            }
            catch (OperationCanceledException) {
                // Expected - faster render came through
            }
            catch (Exception ex) {
                DLog.Debug("ProcessFrameAsync Exception: " + ex.Message);
            }
            finally {
                // Cleared on every path, including exceptions; otherwise every later tick would
                // return early.
                _isRenderingInFlight = false;
            }
        }

        public void SetOnionSkinAlpha(double alpha) {
            this.OnionRootView.Opacity = alpha;
        }

        public void SetOnionSkinEchoFrames(int numberOfEchoFrames) {
            // The layer count is one less than the echo count: 3 gives 2 layers and 1 gives 0.
            // Values below 1 pass through unchanged and draw no layers.
            var onionLayers = numberOfEchoFrames > 0 ? numberOfEchoFrames - 1 : numberOfEchoFrames;
            if (onionLayers == _currentNumberOfOnionSkinLayers) return;

            _currentNumberOfOnionSkinLayers = onionLayers;
            // Cancels loads for the old count before the layers are cleared and refilled.
            CancelPendingOnionSkins(); // Cancel any in-flight ops


            // Also clear layer sources immediately
            foreach (var img in _onionLayers)
                img.Source = null;

            if (lastFrame != null) {
                _ = LoadOnionSkinTaskAsync(lastFrame, CAImageProducer.ImageProducerType.ImageProducerTypePreview, _onionCts.Token);
            }
        }

        /// <summary>
        /// Safely cancels pending onion skin operations and creates a new token source.
        /// </summary>

        private void CancelPendingOnionSkins() {
            // The finally block always installs a fresh, uncancelled source, so callers may read
            // its Token right after this call.
            try {
                _onionCts?.Cancel();
                _onionCts?.Dispose();
            }
            catch (ObjectDisposedException) {
                // Already disposed, ignore
            }
            finally {
                _onionCts = new CancellationTokenSource();
            }
        }


        /// <summary>
        /// Async-safe onion skin loading.
        /// The delay allows the UI thread to breathe after the main image is set.
        /// </summary>
        private async Task LoadOnionSkinTaskAsync(CAFrame frame, CAImageProducer.ImageProducerType type, CancellationToken token) {
            try {
                // Small delay allows UI thread to finish layout/paint of main image
                await Task.Delay(50, token).ContinueWith(_ => { }, CancellationToken.None);

                if (token.IsCancellationRequested) return;

                // Yield to let other pending work complete
                await Task.Yield();

                if (token.IsCancellationRequested) return;

                // Use a smaller type for onion skins (faster)
                var onionType = type == CAImageProducer.ImageProducerType.ImageProducerTypeFrame
                    ? CAImageProducer.ImageProducerType.ImageProducerTypePreview
                    : CAImageProducer.ImageProducerType.ImageProducerTypeThumb;

                await LoadOnionSkinForFrameAsync(frame, onionType, token);
            }
            catch (TaskCanceledException) { }
        }

        /// <summary>
        /// Core onion skin loading - now fully async with proper await chain
        /// </summary>
        private async Task LoadOnionSkinForFrameAsync(CAFrame frame, CAImageProducer.ImageProducerType type, CancellationToken token) {
            // The count is read once, so a change during the awaits below only applies to the next
            // load. It is capped because only maxOnionLayers Image layers exist.
            int count = _currentNumberOfOnionSkinLayers;
            if (count < 1 || frame == null) return;
            if (count >= maxOnionLayers) count = maxOnionLayers;

            int index = _frameList.GetIndexOfFrame(frame);
            if (index == -1) return;

            int layerIndex = 0;
            while (layerIndex < count) {
                if (token.IsCancellationRequested) return;


                // Walks backward from the shown frame: layer 0 holds the previous frame, layer 1
                // the one before that, and so on.
                index--;
                // Before the start of the list a layer is emptied. With three layers, showing the
                // second frame fills layer 0 and empties layers 1 and 2.
                if (index < 0) {
                    // Clear remaining layers
                    if (layerIndex < _onionLayers.Count)
                        _onionLayers[layerIndex].Source = null;
                    layerIndex++;
                    continue;
                }

                var onionFrame = _frameList.GetFrameAtIndex(index);

                // Skip capture frames (they're just placeholders)
                if (onionFrame.type == CAFrame.FrameType.FrameTypeCapture) {
                    layerIndex++;
                    continue;
                }

                // A failure on one layer is logged and the loop moves on to the next layer.
                try {
                    ImageSource? onionImage = null;
                    if (type == CAImageProducer.ImageProducerType.ImageProducerTypeThumb) {
                        onionImage = _imageProducer.GetThumbnailImageForFrame(onionFrame);
                    } else {
                        
                        // Rendered at the main image's current on-screen size.
                        onionImage = await _imageProducer.getImageForFrameWithType(onionFrame, type,
                            new CASize(ViewImageFrame.ActualWidth, ViewImageFrame.ActualHeight));

                    }
                    
                    // Checked after the await so that an image for a superseded frame is never
                    // placed on a layer.
                    if (token.IsCancellationRequested) break;

                    if (onionImage != null && layerIndex < _onionLayers.Count) {
                        _onionLayers[layerIndex].Source = onionImage;
                    }
                }
                catch (Exception ex) {
                    // Log but don't crash - continue to next layer
                    DLog.Debug($"Onion skin error at index {layerIndex}: {ex.Message}");
                }

                layerIndex++;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
            // Removes every observer registered for this view and stops the ticks, so nothing
            // reaches it after unload.
            CANotificationManager.UnregisterObserver(this);
            _onionCts?.Cancel();
            _onionCts?.Dispose();
            loopTimer?.Stop();
        }
    }
}
