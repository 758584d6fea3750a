/*
 * Reads and writes the JPEG files behind each frame of a project: frame-, preview- and
 * thumb-<frameID>.jpg in the project folder. Storing writes all three variants at once, each
 * scaled and compressed for its use. Loading returns an ImageSource for the frame or preview, made
 * writable and run through the optional filter when one is set. Thumbnails are served by URI
 * instead; a static per-frameID counter, bumped whenever an existing thumb is overwritten, is
 * appended to the URI so an image cached by the UI is not shown again.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using StopMotionStudio.Filter;
using calvirix.stopmotionstudio.util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using WinRT;
using Windows.Graphics.Imaging;

namespace calvirix.stopmotionstudio.frameeditor;

class CAImageProducer
    {
        /// <summary>
        /// Preview and thumb widths also serve as the maximum side when those variants are stored;
        /// 796x448 and 272x153 are the 16:9 results of scaling a 1920x1080 capture.
        /// </summary>
        private static CASize IMAGE_SIZE_THUMB = new CASize(272, 153);
        private static CASize IMAGE_SIZE_PREVIEW = new CASize(796, 448);

        // Thumbnails are static images that change when capture overwrites a frame.
        // Because they are static, they are cached by WinUI unless the cache is broken.
        // When a thumb is found, capture puts here on the dictionary and increases a number that is send on the uri by the app to the app.
        private static readonly Dictionary<String, int> _noCacheList = new Dictionary<string, int>();

        /// <summary>
        /// The type picks the file name prefix and the target size used when loading or storing.
        /// </summary>
        public enum ImageProducerType
        {
            ImageProducerTypeFrame,
            ImageProducerTypePreview,
            ImageProducerTypeThumb
        }

        protected CAProject mProject; // Who is the owner of this project?
        /// <summary>
        /// When set, frame and preview loads are forced writable and passed to Process; thumbnails
        /// are never filtered.
        /// </summary>
        public CABitmapFilter filter;

        public CAImageProducer(CAProject project)
        {
            this.mProject = project;
        }

        public async Task<ImageSource> getImageForFrameWithType(CAFrame frame, ImageProducerType type, CASize size)
        {
            return await GetImageForFrameWithType(frame, type, size, false);
        }

        public Task<ImageSource> GetImageForFrame(CAFrame frame)
        {
            // Passes CASize.Empty, which GetImageForFrameWithType forwards to the project loader
            // unchanged.
            return this.getImageForFrameWithType(frame, ImageProducerType.ImageProducerTypeFrame, CASize.Empty);
        }

        public Task<ImageSource> GetPreviewImageForFrame(CAFrame frame)
        {
            return this.getImageForFrameWithType(frame, ImageProducerType.ImageProducerTypePreview, IMAGE_SIZE_PREVIEW);
        }

        /// <summary>
        /// The dictionary is static, so versions are shared by every producer and keyed only by
        /// frameID: the first overwrite stores 1, each later one adds 1.
        /// </summary>
        private static void DoNotCacheThumbnailForFrame(CAFrame frame)
        {
            if (_noCacheList.ContainsKey(frame.frameID))
            {
                // Found it, we increase the number so the uri changes on the filmstrip.
                int newVersionNumber = _noCacheList[frame.frameID];
                _noCacheList[frame.frameID] = newVersionNumber + 1;
            }
            else
            {
                _noCacheList[frame.frameID] = 1;
            }
        }

        public ImageSource GetThumbnailImageForFrame(CAFrame frame)
        {
            string filename = $"thumb-{frame.frameID}.jpg";

            // Capture frames show a camera placeholder rather than a stored file.
            if (frame.type == CAFrame.FrameType.FrameTypeCapture)
            {
                return new BitmapImage(new Uri(Path.Combine(AppContext.BaseDirectory, "Assets", "images", "thumb_camera.png")));
            }

            BitmapImage image = new BitmapImage();
            string filepath = mProject.GetFilePath(filename);
            // Look if this frameID has been overwritten and we need to break the cache. If not just return the image directly from the filesystem.
            if (_noCacheList.ContainsKey(frame.frameID))
            {
                int versionNumber = _noCacheList[frame.frameID];
                // Example: version 2 gives "<path>/thumb-<id>.jpg?v=2", a URI the UI has not
                // cached yet.
                string newuri = $"{filepath}?v={versionNumber}";
                image.UriSource = new Uri(newuri);
            }
            else
            {
                image.UriSource = new Uri(filepath);
            }
            return image;
        }

        /// <summary>
        /// Chooses the file name from the type, loads it plain or writable from the project,
        /// applies the filter, and turns any exception into the media-offline image, so callers
        /// never see one.
        /// </summary>
        public async Task<ImageSource> GetImageForFrameWithType(CAFrame frame, ImageProducerType type, CASize size, bool IsWritable)
        {
            if (frame == null)
            {
                // A null frame gets the camera placeholder instead of an exception.
                return new BitmapImage(new Uri(Path.Combine(AppContext.BaseDirectory, "Assets", "images", "thumb_camera.png")));
            }

            if (type == ImageProducerType.ImageProducerTypeThumb)
            {
                // Only logged; the thumb file is still loaded below.
                DLog.Debug("No thumbs here!!!");
            }

            String filename = null;
            ImageSource returnImage = null;

            switch (type)
            {
                case ImageProducerType.ImageProducerTypeFrame:
                    filename = $"frame-{frame.frameID}.jpg";
                    break;
                case ImageProducerType.ImageProducerTypePreview:
                    filename = $"preview-{frame.frameID}.jpg";
                    break;
                case ImageProducerType.ImageProducerTypeThumb:
                    filename = $"thumb-{frame.frameID}.jpg";
                    break;
            }

            try
            {
                // A non-empty size is replaced by the type's standard size, while CASize.Empty is
                // passed on as is; for example the preview call's 796x448 comes out as 796x448
                // again.
                if (CASize.Empty != size)
                {
                    switch (type)
                    {
                        case ImageProducerType.ImageProducerTypeFrame:
                            size = mProject.GetProjectImageSize();
                            break;
                        case ImageProducerType.ImageProducerTypePreview:
                            size = IMAGE_SIZE_PREVIEW;
                            break;
                        case ImageProducerType.ImageProducerTypeThumb:
                            size = IMAGE_SIZE_THUMB;
                            break;
                    }

                }

                // We need to apply filter? Make it a writable image.
                if (filter != null && type != ImageProducerType.ImageProducerTypeThumb)
                {
                    // Process takes a WriteableBitmap, so a filter always forces the writable
                    // load.
                    IsWritable = true;
                }

                if (IsWritable)
                {
                    returnImage = await this.mProject.GetWritableBitmap(filename, size);
                }
                else
                {
                    returnImage = await this.mProject.GetBitmapImageFromFile(filename, size);
                }

                // Just to be sure
                if (filter != null && returnImage != null && type != ImageProducerType.ImageProducerTypeThumb)
                {
                    filter.Process(returnImage as WriteableBitmap);
                }

            }
            catch (Exception e)
            {
                DLog.Debug(e.ToString());
                // Any failure, such as a missing or undecodable file, yields the bundled
                // media-offline image.
                returnImage = new BitmapImage(new Uri(Path.Combine(AppContext.BaseDirectory, "Assets", "images", "media-offline.jpg")));
            }
            return returnImage;
        }

        public async Task<bool> StoreImageForFrame(SoftwareBitmap image, CAFrame frame)
        {
            // The three writes start together and run concurrently; the result is true only if all
            // three return true.
            Task<bool> frameTask = StoreImageForFrameOfType(image, frame, ImageProducerType.ImageProducerTypeFrame);
            Task<bool> thumbTask = StoreImageForFrameOfType(image, frame, ImageProducerType.ImageProducerTypeThumb);
            Task<bool> previewTask = StoreImageForFrameOfType(image, frame, ImageProducerType.ImageProducerTypePreview);

            await Task.WhenAll(new List<Task<bool>>() { frameTask, thumbTask, previewTask });
            // Each write returns true once it completes, so in practice a false never occurs; a
            // failing write faults its task and WhenAll rethrows that exception.
            return frameTask.Result && thumbTask.Result && previewTask.Result;
        }

        private async Task<bool> StoreImageForFrameOfType(SoftwareBitmap image, CAFrame frame, ImageProducerType type)
        {
            CASize imgSize = new CASize(image.PixelWidth, image.PixelHeight);
            switch (type)
            {
                case ImageProducerType.ImageProducerTypeFrame:
                    {
                        string filename = $"frame-{frame.frameID}.jpg";
                        CASize projectImageSize = mProject.GetProjectImageSize();
                        // When Compare reports a positive result, the stored frame is fitted to
                        // the project's width before writing.
                        if (CASize.Compare(projectImageSize, imgSize) > 0)
                        {
                            DLog.Debug("Image size is greater than project quality settings. Going to scale it down to project size.");
                            imgSize = CalculateNewAspectSize(imgSize, (int)projectImageSize.Width);
                        }

                        // SD stores at quality 0.5, HD at 0.7, and any other setting at 1.0.
                        double imageQualityFactor = 1.0;
                        switch (mProject.StoreImageQuality)
                        {
                            case CAProject.CAProjectStoreImageQuality.SD:
                                imageQualityFactor = 0.5;
                                break;
                            case CAProject.CAProjectStoreImageQuality.HD:
                                imageQualityFactor = 0.7;
                                break;
                        }
                        await this.mProject.WriteSoftwareBitmapToFileAsJpeg(image, imgSize, imageQualityFactor, filename);
                        break;
                    }
                case ImageProducerType.ImageProducerTypePreview:
                    {
                        string filename = $"preview-{frame.frameID}.jpg";
                        double imageQualityFactor = 0.7;
                        CASize previewImageSize = CalculateNewAspectSize(imgSize, (int)IMAGE_SIZE_PREVIEW.Width);
                        await this.mProject.WriteSoftwareBitmapToFileAsJpeg(image, previewImageSize, imageQualityFactor, filename);
                        break;
                    }
                case ImageProducerType.ImageProducerTypeThumb:
                    {
                        string filename = $"thumb-{frame.frameID}.jpg";
                        double imageQualityFactor = 0.7;
                        CASize thumbImageSize = CalculateNewAspectSize(imgSize, (int)IMAGE_SIZE_THUMB.Width);
                        // An existing thumb means this write overwrites it, so the cache version
                        // is bumped before writing; the next GetThumbnailImageForFrame then builds
                        // a new URI.
                        if ( File.Exists(this.mProject.GetFilePath(filename)))
                        {
                            DoNotCacheThumbnailForFrame(frame); // No caching for this doc
                        }
                        await mProject.WriteSoftwareBitmapToFileAsJpeg(image, thumbImageSize, imageQualityFactor, filename);
                        break;
                    }
            }

            return true;
        }

        /// <summary>
        /// Fits the size within max by max and keeps the aspect ratio, using the smaller scale; for
        /// 1920x1080 with max 796, 796/1920 ≈ 0.415 beats 796/1080 ≈ 0.737, giving 796 by
        /// round(447.75) = 448.
        /// </summary>
        private CASize CalculateNewAspectSize(CASize imageSize, int max)
        {
            CASize scaledSize = imageSize;

            // Images already within max on both sides keep their size; nothing is scaled up.
            if (imageSize.Width > max || imageSize.Height > max)
            {
                double scaleWidth = max / imageSize.Width;
                double scaleHeight = max / imageSize.Height;

                if (scaleWidth < scaleHeight)
                {
                    scaledSize.Width = Math.Round(imageSize.Width * scaleWidth);
                    scaledSize.Height = Math.Round(imageSize.Height * scaleWidth);
                }
                else
                {
                    scaledSize.Width = Math.Round(imageSize.Width * scaleHeight);
                    scaledSize.Height = Math.Round(imageSize.Height * scaleHeight);
                }
            }

            return scaledSize;
        }

        public async Task<SoftwareBitmap> GetSoftwareBitmapForFrameAsync(CAFrame frame, ImageProducerType type = ImageProducerType.ImageProducerTypeFrame, CASize size = null)
        {
            string filename = null;
            switch (type)
            {
                case ImageProducerType.ImageProducerTypeFrame:
                {
                    filename = $"frame-{frame.frameID}.jpg";
                    // Only full frames default to the project size when no size is given; preview
                    // and thumb requests pass a null size through to the file manager.
                    size ??= mProject.GetProjectImageSize();
                    break;
                }
                case ImageProducerType.ImageProducerTypePreview:
                {
                    filename = $"preview-{frame.frameID}.jpg";
                    break;
                }
                case ImageProducerType.ImageProducerTypeThumb:
                {
                    filename = $"thumb-{frame.frameID}.jpg";
                    break;
                }
            }

            return await CAFileManager.GetSoftwareBitmapFromFileAsync(mProject.GetFilePath(filename), size);
        }
    }
