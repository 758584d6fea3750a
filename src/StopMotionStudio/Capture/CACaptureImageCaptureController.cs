/*
 * Shows a live camera preview in a Win2D canvas placed inside a host Grid, and renders each
 * captured frame through the same effect chain at the requested capture size. Each frame gets
 * exposure, temperature and tint, and orientation effects, is scaled to cover the target area, and
 * can be chroma keyed over a background image. That background comes either from an image file or
 * from a video frame picked by the project's current capture position. Preview draws and captures
 * share one interlocked gate, so only one render runs at a time. InitCaptureDeviceAsync must run
 * before any preview is drawn, and PrepareForProject loads the project's background.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using StopMotionStudio.Util;
using Windows.Graphics.Effects;
using Windows.Graphics.Imaging;
using Windows.Media.Editing;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI;

namespace StopMotionStudio.Capture
{
    internal class CACaptureImageCaptureController : CACameraController, CACaptureChromaKeyDelegate, CACaptureRotationDelegate
    {
        private Grid? mGrid;
        private CanvasControl? mCanvas;
        private SoftwareBitmap? mPreviewImage;
        protected Stop_Motion_Studio.Capture.CACaptureHud mCaptureHud;
        /// <summary>
        /// Render gate: 0 means free and 1 means a render is running; ProcessImage changes it only
        /// through Interlocked calls.
        /// </summary>
        private int mIsRenderingGate;
        /// <summary>
        /// Win2D copy of mLastChromaSource, rebuilt by UpdateChromaCache only when the background
        /// SoftwareBitmap reference changes.
        /// </summary>
        private CanvasBitmap? mCachedChromaBitmap;
        private SoftwareBitmap? mLastChromaSource;
        private float mExposureFilterExposure = 0.0f;
        private float mWhitebalanceFilterGains = 0.0f;
        /// <summary>
        /// Passed as ChromaKeyEffect.Tolerance; the setter narrows the incoming double to float.
        /// </summary>
        private float mChromeThresholdSensitivity = 0.5f;
        private bool mIsChromaKeyEnabled;
        /// <summary>
        /// Default key colour is pure green with zero alpha.
        /// </summary>
        private Windows.UI.Color mChromaKeyColor = Windows.UI.Color.FromArgb(0, 0, 255, 0);
        /// <summary>
        /// Background drawn behind the keyed frame; it holds either a loaded image or a decoded
        /// video thumbnail.
        /// </summary>
        private SoftwareBitmap? mChromaKeyImage;
        /// <summary>
        /// Set only while the background is a video; null for image backgrounds, so position
        /// updates do nothing.
        /// </summary>
        private MediaComposition? mMediaComposition;
        /// <summary>
        /// Expanded frame index of the last video thumbnail; -1 forces the next update to fetch a
        /// frame.
        /// </summary>
        private int mLastCaptureIndex;
        private CAImageOrientation mImageOrientation = CAImageOrientation.CAImageTransformNone;

        public override void InitCaptureDeviceAsync(Grid view)
        {
            // The base class runs first, and then the canvas is added and sized to the grid's
            // current actual size; later resizes go through Grid_SizeChanged.
            base.InitCaptureDeviceAsync(view);
            mGrid = view;
            view.SizeChanged += Grid_SizeChanged;

            // Create the CanvasControl programmatically
            mCanvas = new CanvasControl();
            view.Children.Add(mCanvas);

            // Hook up the Draw event to our draw handler
            mCanvas.Draw += Draw;

            mCanvas.Width = mGrid.ActualWidth;
            mCanvas.Height = mGrid.ActualHeight;

            // Add Hud Text
            mCaptureHud = new Stop_Motion_Studio.Capture.CACaptureHud();
            // The HUD is added after the canvas so it sits above it in the Grid, and it starts
            // collapsed.
            mCaptureHud.Visibility = Visibility.Collapsed;
            view.Children.Add(mCaptureHud);
        }

        public override void PrepareForProject(CAProject project)
        {
            base.PrepareForProject(project);
            // mProject is set by the base call, so the background is loaded only after it; an
            // empty background name falls back to a built-in asset.
            DidSelectChangeBackgroundMedia(mProject.Background);
        }

        private void Grid_SizeChanged(object? sender, SizeChangedEventArgs? e)
        {
            if (mGrid == null || mCanvas == null)
            {
                return;
            }

            // An unchanged size skips the resize and the extra invalidation.
            if (mGrid.ActualHeight == mCanvas.Height && mGrid.ActualWidth == mCanvas.Width)
            {
                return;
            }

            mCanvas.Width = mGrid.ActualWidth;
            mCanvas.Height = mGrid.ActualHeight;

            mCanvas.Invalidate();
        }

        private void Draw(CanvasControl sender, CanvasDrawEventArgs args)
        {
            if (mPreviewImage == null)
            {
                return;
            }

            using (var ds = args.DrawingSession)
            {
                var bitmapImage = mPreviewImage;
                // The canvas's own ActualWidth and ActualHeight serve as the target size, so the
                // preview fills the control.
                ProcessImage(sender, ds, bitmapImage, new CASize(sender.ActualWidth, sender.ActualHeight));
            }
        }

        /// <summary>
        /// Maps a normalized (0 to 1) view point back to sensor coordinates by inverting the
        /// preview orientation; for example, with Rotate90 the view point (0.2, 0.7) becomes (0.7,
        /// 0.8). The flips and the 180 degree case are their own inverses.
        /// </summary>
        protected CAPoint GetFocusPointFromView(CAPoint point)
        {
            switch (mImageOrientation)
            {
                case CAImageOrientation.CAImageTransformFlipHorizontal:
                    {
                        return new CAPoint(1.0 - point.X, point.Y);
                    }

                case CAImageOrientation.CAImageTransformFlipVertical:
                    {
                        return new CAPoint(point.X, 1.0 - point.Y);
                    }

                case CAImageOrientation.CAImageTransformRotate180:
                    {
                        return new CAPoint(1.0 - point.X, 1.0 - point.Y);
                    }

                case CAImageOrientation.CAImageTransformRotate90:
                    {
                        return new CAPoint(point.Y, 1.0 - point.X);
                    }

                case CAImageOrientation.CAImageTransformRotate90CounterClockwise:
                    {
                        return new CAPoint(1.0 - point.Y, point.X);
                    }

                case CAImageOrientation.CAImageTransformNone:
                default:
                    {
                        return point;
                    }
            }
        }

        /// <summary>
        /// Builds the pixel-space matrix applied to the source frame; the flips and the 180 degree
        /// turn pivot on the image centre so the result stays in place.
        /// </summary>
        private System.Numerics.Matrix3x2 GetOrientationTransform(CAImageOrientation orientation, Windows.Foundation.Size sourceSize)
        {
            float w = (float)sourceSize.Width;
            float h = (float)sourceSize.Height;

            switch (orientation)
            {
                case CAImageOrientation.CAImageTransformFlipHorizontal:
                    return System.Numerics.Matrix3x2.CreateScale(-1f, 1f, new System.Numerics.Vector2(w / 2f, h / 2f));
                case CAImageOrientation.CAImageTransformFlipVertical:
                    return System.Numerics.Matrix3x2.CreateScale(1f, -1f, new System.Numerics.Vector2(w / 2f, h / 2f));
                case CAImageOrientation.CAImageTransformRotate180:
                    return System.Numerics.Matrix3x2.CreateRotation((float)Math.PI, new System.Numerics.Vector2(w / 2f, h / 2f));
                case CAImageOrientation.CAImageTransformRotate90:
                    // Rotating 90 deg CW around top-left and then shifting horizontal by the new width (h)
                    return System.Numerics.Matrix3x2.CreateRotation((float)(Math.PI / 2.0)) * System.Numerics.Matrix3x2.CreateTranslation(h, 0);
                case CAImageOrientation.CAImageTransformRotate90CounterClockwise:
                    // Rotating 90 deg CCW around top-left and then shifting vertical by the new height (w)
                    return System.Numerics.Matrix3x2.CreateRotation((float)(3.0 * Math.PI / 2.0)) * System.Numerics.Matrix3x2.CreateTranslation(0, w);
                default:
                    return System.Numerics.Matrix3x2.Identity;
            }
        }

        /// <summary>
        /// Uses the larger of the two scales, so the image covers the whole canvas and the overflow
        /// is centred and cropped. Example: a 640x480 image on an 800x800 canvas gives scale 1.667,
        /// a 1066.7x800 rect and x = -133.3.
        /// </summary>
        private Windows.Foundation.Rect CalculateUniform(Windows.Foundation.Size imageSize, Windows.Foundation.Size canvasSize)
        {
            double scaleX = canvasSize.Width / imageSize.Width;
            double scaleY = canvasSize.Height / imageSize.Height;
            double scale = Math.Max(scaleX, scaleY);

            double drawW = imageSize.Width * scale;
            double drawH = imageSize.Height * scale;

            double x = (canvasSize.Width - drawW) / 2.0;
            double y = (canvasSize.Height - drawH) / 2.0;

            return new Windows.Foundation.Rect(x, y, drawW, drawH);
        }

        /// <summary>
        /// Draws one frame through exposure, temperature, orientation and the optional chroma key
        /// into ds, filling canvasSize. The sender must be the resource creator that ds belongs to,
        /// because canvas bitmaps are created on it.
        /// </summary>
        protected void ProcessImage(ICanvasResourceCreator sender, CanvasDrawingSession ds, SoftwareBitmap bitmapImage, CASize canvasSize, bool waitForGate = false)
        {
            // Re-entrancy gate: a second call while a render is in progress (preview draw or
            // capture) returns at once without drawing, so a dropped preview frame is simply
            // skipped; a capture (waitForGate) waits for the render in progress instead. The gate
            // is reset on every exit path, including a failed copy.
            while (Interlocked.CompareExchange(ref mIsRenderingGate, 1, 0) != 0)
            {
                if (!waitForGate)
                {
                    return;
                }
                Thread.Yield();
            }

            SoftwareBitmap copyBitmap;
            try
            {
                // The render reads from its own copy, which is disposed in the outer finally; if
                // the copy fails, the gate is released and nothing is drawn.
                copyBitmap = SoftwareBitmap.Copy(bitmapImage);
            }
            catch
            {
                Interlocked.Exchange(ref mIsRenderingGate, 0);
                return;
            }

            try
            {
                // The orientation is read once, so the transform and the size swap below always
                // agree even if SetOrientation runs during the render.
                var orientation = mImageOrientation;
                var finalCopySource = copyBitmap;
                bool didConvert = false;

                // Frames that are not premultiplied BGRA8 are converted first; the converted
                // bitmap is a separate object and is disposed only when didConvert is set.
                if (copyBitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 || copyBitmap.BitmapAlphaMode != BitmapAlphaMode.Premultiplied)
                {
                    finalCopySource = SoftwareBitmap.Convert(copyBitmap, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
                    didConvert = true;
                }

                try
                {
                    using (CanvasBitmap sourceBitmap = CanvasBitmap.CreateFromSoftwareBitmap(sender, finalCopySource))
                    using (ExposureEffect exposureEffect = new ExposureEffect {
                        Source = sourceBitmap,
                        Exposure = mExposureFilterExposure})
                    using (TemperatureAndTintEffect temperatureAndTintEffect = new TemperatureAndTintEffect {
                        Source = exposureEffect,
                        Temperature = mWhitebalanceFilterGains })
                    using (Transform2DEffect orientationEffect = new Transform2DEffect {
                        Source = temperatureAndTintEffect })
                    {
                        orientationEffect.TransformMatrix = GetOrientationTransform(orientation, sourceBitmap.Size);

                        // Ninety degree rotations swap width and height, so the fill scale is
                        // computed on the rotated shape.
                        Windows.Foundation.Size effectiveImageSize = (orientation == CAImageOrientation.CAImageTransformRotate90 ||
                                                     orientation == CAImageOrientation.CAImageTransformRotate90CounterClockwise)
                            ? new Windows.Foundation.Size(sourceBitmap.Size.Height, sourceBitmap.Size.Width)
                            : sourceBitmap.Size;

                        Windows.Foundation.Rect targetRect = CalculateUniform(effectiveImageSize, new Windows.Foundation.Size(canvasSize.Width, canvasSize.Height));
                        // Source rect in the effect's output space; for rotations the translation
                        // in GetOrientationTransform keeps its origin at (0,0).
                        Windows.Foundation.Rect baseBounds = orientationEffect.GetBounds(ds);

                        // Chroma keying needs both the flag and a loaded background; otherwise the
                        // processed frame is drawn directly.
                        if (!IsChromaKeyEnabled() || mChromaKeyImage == null)
                        {
                            ds.DrawImage(orientationEffect, targetRect, baseBounds);
                        }
                        else
                        {
                            UpdateChromaCache(sender, mChromaKeyImage);
                            using (ChromaKeyEffect chromaKeyEffect = new ChromaKeyEffect
                            {
                                Source = orientationEffect,
                                Color = mChromaKeyColor,
                                Feather = true,
                                Tolerance = mChromeThresholdSensitivity
                            })
                            {
                                // The background is stretched from its full bounds into the same
                                // target rect first, so keyed-out pixels of the frame drawn next
                                // reveal it.
                                ds.DrawImage(mCachedChromaBitmap!, targetRect, mCachedChromaBitmap!.Bounds);
                                ds.DrawImage(chromaKeyEffect, targetRect, baseBounds);
                            }
                        }
                    }
                }
                finally
                {
                    if (didConvert)
                    {
                        finalCopySource.Dispose();
                    }
                }
            }
            finally
            {
                copyBitmap.Dispose();
                Interlocked.Exchange(ref mIsRenderingGate, 0);
            }
        }

        private void UpdateChromaCache(ICanvasResourceCreator sender, SoftwareBitmap currentSource)
        {
            // The cache key is reference identity, so any new bitmap assigned to mChromaKeyImage
            // rebuilds the cache and disposes the old canvas bitmap.
            if (mLastChromaSource != currentSource)
            {
                mCachedChromaBitmap?.Dispose();
                mCachedChromaBitmap = CanvasBitmap.CreateFromSoftwareBitmap(sender, currentSource);
                mLastChromaSource = currentSource;
            }
        }

        /// <summary>
        /// Stores only the reference and asks for a redraw; the render happens later in Draw.
        /// </summary>
        protected void UpdatePreview(SoftwareBitmap bitmap)
        {
            mPreviewImage = bitmap;
            mCanvas?.Invalidate();
        }

        /// <summary>
        /// Delivers the capture to the listener, always through the main dispatcher queue. An error
        /// path sends no image and no metadata, and a null bitmap forwards the metadata with no
        /// image.
        /// </summary>
        protected async void DidCaptureImage(SoftwareBitmap bitmap, Dictionary<string, object>? metadata = null, Exception? error = null)
        {
            if (error != null)
            {
                Stop_Motion_Studio.App.MainDispatcherQueue.TryEnqueue(() =>
                {
                    mCameraControllerListener.DidTakeImage(null, null, error);
                });
                return;
            }

            if (bitmap == null)
            {
                Stop_Motion_Studio.App.MainDispatcherQueue.TryEnqueue(() =>
                {
                    mCameraControllerListener.DidTakeImage(null, metadata, error);
                });
                return;
            }

            // When a RAW capture was requested but the default format setting (0 if unset) is not
            // RAW, the bitmap is saved to a temp file in the capture cache folder, and the
            // metadata is replaced by a dictionary holding only that file's URL.
            if (requestedRAWImageToCapture)
            {
                if (metadata != null && metadata.ContainsKey("rawFileURL"))
                {
                    _ = metadata["rawFileURL"];
                }

                // convert raw file to the selected format
                var format = (Stop_Motion_Studio.Capture.CACaptureImageFormatDefinition.CACaptureImageFormat)CADataManager.IntValueForKey("defaultImageFormat", 0);
                if (format != Stop_Motion_Studio.Capture.CACaptureImageFormatDefinition.CACaptureImageFormat.RAW)
                {
                    // Convert the RAW image data to the selected format
                    var outFileName = "temp-" + CAUtil.createUUID();
                    var outTempFolder = await CAFileManager.GetCacheFolderWithNameAsync("capture");
                    var outFile = System.IO.Path.Combine(outTempFolder.Path, outFileName);
                    var url = await CAFileManager.SaveSoftwareBitmapToFileAsync(bitmap, outFile, format, 1.0, RequestedImageSizeToCapture);
                    metadata = new Dictionary<string, object>() {{"rawFileURL", url}};
                }
            }

            SoftwareBitmap processedBitmap;
            var device = CanvasDevice.GetSharedDevice();
            // Captured frames are rendered at the requested capture size, not the preview size,
            // through the same effect chain as the preview. ProcessImage shares the render gate, so
            // a capture that coincides with a preview draw waits for that draw to finish.
            using (var renderTarget = new CanvasRenderTarget(device, (float)RequestedImageSizeToCapture.Width, (float)RequestedImageSizeToCapture.Height, 96))
            {
                using (var ds = renderTarget.CreateDrawingSession())
                {
                    // waitForGate is true here, so a capture is not dropped when a preview render
                    // holds the gate.
                    ProcessImage(device, ds, bitmap, RequestedImageSizeToCapture, true);
                }

                // Pixels are read only after the drawing session's using block has closed it, and
                // they are copied into a new premultiplied BGRA8 SoftwareBitmap that outlives the
                // render target.
                processedBitmap = SoftwareBitmap.CreateCopyFromBuffer(renderTarget.GetPixelBytes().AsBuffer(),
                    BitmapPixelFormat.Bgra8, (int)renderTarget.SizeInPixels.Width, (int)renderTarget.SizeInPixels.Height, BitmapAlphaMode.Premultiplied);
            }

            Stop_Motion_Studio.App.MainDispatcherQueue.TryEnqueue(() =>
            {
                mCameraControllerListener.DidTakeImage(processedBitmap, metadata, null);
            });
        }

        public override void StopCaptureDeviceAsync()
        {
            // Teardown runs only if init created the canvas; mGrid is set alongside mCanvas, so it
            // is non-null here.
            if (mCanvas != null)
            {
                mGrid!.SizeChanged -= Grid_SizeChanged;
                mCanvas.Draw -= Draw;
                mCanvas.RemoveFromVisualTree();
                mCanvas = null;
            }
            base.StopCaptureDeviceAsync();
        }

        protected void SetExposureFilterExposure(float exposure)
        {
            mExposureFilterExposure = exposure;
        }

        protected float GetExposureFilterExposure()
        {
            return this.mExposureFilterExposure;
        }

        protected void SetWhitebalanceFilterGains(float gains)
        {
            this.mWhitebalanceFilterGains = gains;
        }

        protected float GetWhitebalanceFilterGains()
        {
            return mWhitebalanceFilterGains;
        }

        /// <summary>
        /// An undo can move the capture position, so the video background frame is refreshed to
        /// match it.
        /// </summary>
        public override void UndoUpdateNotification()
        {
            UpdateBackgroundImageFromVideoForPosition();
        }

        /// <summary>
        /// Picks the background video frame that matches the capture position: the frame's index in
        /// the expanded list becomes a time at the project FPS, wrapped by the video length.
        /// Example: at 12 FPS, index 30 gives 2.5 s, and a 2 s video wraps it to 0.5 s.
        /// </summary>
        private async void UpdateBackgroundImageFromVideoForPosition()
        {
            if (mMediaComposition != null)
            {
                var size = mProject.GetProjectImageSize();
                // The thumbnail is requested at the larger project dimension.
                int intSize = (int)Math.Max(size.Width, size.Height);

                var currentFrame = mProject.GetFrameList().GetFrameAtIndex(mProject.GetFrameList().CaptureIndex);
                int currentFrameIndex = mProject.GetFrameList().GetExpandedFrameList().IndexOf(currentFrame);
                // The same index as last time skips decoding, which also stops repeat work on
                // notifications that do not move the position.
                if (mLastCaptureIndex == currentFrameIndex)
                {
                    return;
                }

                mLastCaptureIndex = currentFrameIndex;

                double secondsPerFrame = 1.0 / mProject.FPS;
                double seconds = secondsPerFrame * mLastCaptureIndex;
                // Loop the video if the time exceeds its duration
                double totalDurationSeconds = mMediaComposition.Duration.TotalSeconds;
                if (seconds > totalDurationSeconds)
                {
                    // Calculate how many full loops back we are
                    int loops = (int)Math.Floor(seconds / totalDurationSeconds);
                    seconds -= totalDurationSeconds * loops;
                }

                // If the time still exceeds the duration after wrapping, the current background is
                // kept and nothing is fetched.
                if (seconds > totalDurationSeconds)
                {
                    DLog.Debug("Error: Time is larger than duration.");
                    return;
                }

                var time = TimeSpan.FromSeconds(seconds);
                var thumbnailstream = await mMediaComposition.GetThumbnailAsync(time, intSize, 0, VideoFramePrecision.NearestFrame);
                var decoder = await BitmapDecoder.CreateAsync(thumbnailstream);
                var softwareBitmap = await decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
                // Assigning a new bitmap makes UpdateChromaCache rebuild the canvas bitmap on the
                // next draw.
                mChromaKeyImage = softwareBitmap;
                mCanvas?.Invalidate();
            }
        }

        /// <summary>
        /// Replaces the chroma key background. The name is looked up first as a built-in asset and
        /// then as a project file, and the lowercased extension decides between the video and image
        /// paths.
        /// </summary>
        public async void DidSelectChangeBackgroundMedia(string mediaFileName)
        {
            // This reset is needed because a new video must fetch its first thumbnail even if the
            // capture index matches the old one; clearing the composition stops an old video from
            // driving updates.
            mLastCaptureIndex = -1;
            mMediaComposition = null;
            if (string.IsNullOrWhiteSpace(mediaFileName))
            {
                mediaFileName = "background_44.jpg";
            }

            var file = CAFileManager.GetAssetFile(mediaFileName);
            if (file == null)
            {
                file = mProject.GetFilePath(mediaFileName);
            }

            if (file == null)
            {
                DLog.Debug("Media file not found.");
                return;
            }

            string ext = Path.GetExtension(mediaFileName).ToLowerInvariant();
            if (CAFileManager.IsVideo(ext))
            {
                // Video preview
                var storageFile = await StorageFile.GetFileFromPathAsync(file);
                var oldClip = await MediaClip.CreateFromFileAsync(storageFile);

                mMediaComposition = new MediaComposition();
                mMediaComposition.Clips.Add(oldClip);
                // Not awaited, so the method can return before the first video frame is shown.
                UpdateBackgroundImageFromVideoForPosition();
            }
            else if (CAFileManager.IsImage(ext))
            {
                // The project image size is passed to the loader along with the file.
                var image = await CAFileManager.GetSoftwareBitmapFromFileAsync(file, mProject.GetProjectImageSize());
                mChromaKeyImage = image;
                mCanvas?.Invalidate();
            }
            else
            {
                DLog.Debug("Unsupported file.");
                return;
            }
        }

        /// <summary>
        /// The chroma key setters below only store values; they take effect at the next
        /// ProcessImage, because none of them invalidates the canvas.
        /// </summary>
        public Windows.UI.Color GetColorToReplace()
        {
            return mChromaKeyColor;
        }

        public double GetThresholdSensitivity()
        {
            return mChromeThresholdSensitivity;
        }

        public bool IsChromaKeyEnabled()
        {
            return mIsChromaKeyEnabled;
        }

        public void SetChromaKeyEnabled(bool isEnabled)
        {
            mIsChromaKeyEnabled = isEnabled;
        }

        public void SetColorToReplace(Windows.UI.Color colorToReplace)
        {
            mChromaKeyColor = colorToReplace;
        }

        public void SetThresholdSensitivity(double thresholdSensitivity)
        {
            mChromeThresholdSensitivity = (float)thresholdSensitivity;
        }

        public CACaptureImageCaptureController(CACaptureSource captureSource) : base(captureSource)
        {
        }

        /// <summary>
        /// The orientation drives both the preview transform in ProcessImage and the focus point
        /// mapping in GetFocusPointFromView.
        /// </summary>
        public CAImageOrientation GetOrientation()
        {
            return mImageOrientation;
        }
        
        public void SetOrientation(CAImageOrientation orientation)
        {
            this.mImageOrientation = orientation;
        }
    }
}
