/*
 * Exports the project as an animated GIF into a freshly cleaned render cache folder and returns
 * the file's path, or null on cancellation or any error. The expanded frame list is thinned to at
 * most MAX_FRAMES sample positions, which playMode then orders. Each chosen frame is rendered
 * through CARenderImageProducer, decoded to RGBA pixels scaled to size, and appended to a WinRT
 * GIF encoder. The NETSCAPE2.0 loop block goes once on the container and the same delay on every
 * frame. The encoder is flushed inside the stream's using block so the file is complete before its
 * path is returned.
 */
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.Filter;
using StopMotionStudio.Filter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Graphics.Imaging;

namespace Stop_Motion_Studio.Share
{
    /// <summary>
    /// Callers set size, playMode and loopMode before calling Export, because they are read only
    /// there.
    /// </summary>
    public sealed class CAExportAnimatedImage : CAExport
    {
        /// <summary>
        /// Caps the number of sampled frame positions; ping-pong mode keeps the combined forward
        /// and backward sequence under this cap as well.
        /// </summary>
        private static int MAX_FRAMES = 100;
        public CASize size;
        /// <summary>
        /// 1 plays the sampled frames in reverse, 2 plays them forward then backward, and any other
        /// value plays them forward.
        /// </summary>
        public int playMode = 0;
        public bool loopMode = true;

        internal CAExportAnimatedImage(CAProject project) : base(project)
        {
        }

        public override async Task<string?> Export(System.Threading.CancellationToken ct = default)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                string validProjectName = CAFileManager.MakeValidFileName(this.mProject.Name);
                string fileName = $"{validProjectName}.gif";

                var frameList = this.mProject.GetFrameList();
                var frames = frameList.GetExpandedFrameListWithoutCaptureFrame();
                int totalFrames = frames.Count;

                int currentMax = MAX_FRAMES; 
                // FPS is clamped to at least 1 so the delay division cannot divide by zero: 12 fps
                // gives ceil(8.33) = 9 hundredths, and 0 fps gives 100.
                int fps = Math.Max(1, this.mProject.FPS);
                // GIF frame delay is given in hundredths of a second
                int frameDelay = (int)Math.Ceiling(100.0 / fps);

                // Integer division keeps every sampled index in range: 250 frames give offset 2
                // and positions 0, 2, … 198, while 80 frames give offset 1 and all 80.
                int frameOffset = totalFrames > currentMax ? totalFrames / currentMax : 1;
                int finalFrameCount = Math.Min(totalFrames, currentMax);

                // Ping-pong doubles the sequence, so it halves the sample count and doubles the
                // stride: 250 frames give 50 positions 0 … 196 at offset 4, then the same 50
                // reversed, 100 in all.
                if (playMode == 2 && (finalFrameCount * 2) > currentMax)
                {
                    finalFrameCount = finalFrameCount / 2;
                    frameOffset = frameOffset * 2;
                }

                var framesPosition = new List<int>();
                for (int i = 0; i < finalFrameCount; i++) framesPosition.Add(i * frameOffset);

                var renderFramesPos = new List<int>();
                if (playMode == 1) 
                {
                    framesPosition.Reverse();
                    renderFramesPos.AddRange(framesPosition);
                }
                else if (playMode == 2) 
                {
                    // The last forward position and the first backward one are the same index, so
                    // the turning frame appears twice in a row.
                    renderFramesPos.AddRange(framesPosition);
                    framesPosition.Reverse();
                    renderFramesPos.AddRange(framesPosition);
                }
                else 
                {
                    renderFramesPos.AddRange(framesPosition);
                }

                var filterString = this.mProject.Filter;
                var filter = filterString != null ? CAFilterFactory.GetFilter(filterString) : null;
                CARenderImageProducer renderProducer = new CARenderImageProducer(this.mProject, filter, false);

                // The producer must be prepared before any frame is requested from it.
                await renderProducer.Prepare();
                ct.ThrowIfCancellationRequested();

                // Setup cache and output files
                StorageFolder tempFolder = await CAExport.GetCleanRenderCacheFolderAsync();
                // The cache folder is cleaned first, and ReplaceExisting overwrites any leftover
                // file with the same name.
                StorageFile animationFile = await tempFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);

                using (var animationStream = await animationFile.OpenAsync(FileAccessMode.ReadWrite))
                {
                    BitmapEncoder encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.GifEncoderId, animationStream);

                    // Setup Data for Looping
                    ushort repeatCount = (ushort)(loopMode ? 0 : 1);
                    // The 16-bit repeat count is stored low byte first in the last two bytes;
                    // loopMode gives 0, the NETSCAPE2.0 value for endless looping, and otherwise
                    // 1.
                    var netscape_data = new byte[4] { 3, 1, (byte)(repeatCount & 0xFF), (byte)((repeatCount >> 8) & 0xFF) };

                    // Application Extension (NETSCAPE2.0)
                    var netscape_app = System.Text.Encoding.ASCII.GetBytes("NETSCAPE2.0");

                    // The loop block is written once, on the file's container properties.
                    var containerMetadata = new BitmapPropertySet();
                    containerMetadata.Add("/appext/Application", new BitmapTypedValue(netscape_app, Windows.Foundation.PropertyType.UInt8Array));
                    containerMetadata.Add("/appext/Data", new BitmapTypedValue(netscape_data, Windows.Foundation.PropertyType.UInt8Array));
                    await encoder.BitmapContainerProperties.SetPropertiesAsync(containerMetadata);

                    // One property set is reused for every frame, so all frames share the same
                    // delay.
                    var frameMetadata = new BitmapPropertySet();
                    // The delay is written in GIF hundredths of a second.
                    frameMetadata.Add("/grctlext/Delay", new BitmapTypedValue((ushort)frameDelay, Windows.Foundation.PropertyType.UInt16));

                    for (int i = 0; i < renderFramesPos.Count; ++i)
                    {
                        // Cancellation inside the loop returns null directly instead of throwing,
                        // leaving a partial file in the cache.
                        if (ct.IsCancellationRequested)
                        {
                            animationStream.Dispose();
                            return null;
                        }

                        var frame = frames[renderFramesPos[i]];
                        var rendered = await renderProducer.GetRenderedImageFileForFrame(frame, size, i, renderFramesPos.Count);

                        if (rendered != null)
                        {
                            // Read the PNG dimensions and pixel data
                            using (var fileStream = await rendered.OpenAsync(FileAccessMode.Read))
                            {
                                var decoder = await BitmapDecoder.CreateAsync(fileStream);
                                // Decoding with a scale transform to size makes every frame's
                                // pixel buffer match the width and height passed to SetPixelData.
                                var provider = await decoder.GetPixelDataAsync(
                                    BitmapPixelFormat.Rgba8,
                                    BitmapAlphaMode.Straight,
                                    new BitmapTransform { ScaledWidth = (uint)size.Width, ScaledHeight = (uint)size.Height },
                                    ExifOrientationMode.IgnoreExifOrientation,
                                    ColorManagementMode.DoNotColorManage);

                                // Set pixel data in the encoder
                                encoder.SetPixelData(
                                    BitmapPixelFormat.Rgba8,
                                    BitmapAlphaMode.Straight,
                                    (uint)size.Width,
                                    (uint)size.Height,
                                    96.0,
                                    96.0,
                                    provider.DetachPixelData());

                                // Apply metadata
                                await encoder.BitmapProperties.SetPropertiesAsync(frameMetadata);
                            }

                            // A new frame is opened only between frames, so no empty trailing
                            // frame is left before FlushAsync.
                            if (i < renderFramesPos.Count - 1)
                            {
                                await encoder.GoToNextFrameAsync();
                            }
                        }

                        // Progress advances even when a frame failed to render and was skipped, so
                        // it still reaches 1.0 at the end.
                        UpdateProgress((float)(i + 1) / renderFramesPos.Count);
                    }

                    // Tell the encoder to finish and write the file
                    await encoder.FlushAsync();
                }

                return animationFile.Path;
            }
            catch (OperationCanceledException)
            {
                // Cancellation thrown before or between awaits ends up here and yields null, just
                // like an explicit cancel.
                DLog.Debug("Export cancelled by user.");
                return null;
            }
            catch (Exception ex)
            {
                // Any other failure is only logged; callers see null and cannot tell it apart from
                // a cancellation.
                DLog.Debug($"Export failed: {ex.Message}");
                return null;
            }
        }
    }
}
