/*
 * Reads and writes the JPEG files a project stores for each frame, in three variants named frame-,
 * preview- and thumb- followed by the frame ID. Storing writes all three variants from one bitmap
 * concurrently. Preview and thumbnail are scaled to fit 796 and 272 pixels, and the full frame's
 * JPEG quality comes from the project setting. Reading returns UI image sources, optionally passed
 * through a bitmap filter, with placeholder images for capture frames, null frames and load
 * failures. When a thumbnail is overwritten, a per-frame version in a static dictionary is bumped,
 * and GetThumbnailImageForFrame appends that version to the file URI.
 */
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using StopMotionStudio.Filter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage;

namespace calvirix.stopmotionstudio.frameeditor
{

    internal class CAImageProducer
    {

        public enum ImageProducerType
        {
            ImageProducerTypeFrame = 0,
            ImageProducerTypePreview,
            ImageProducerTypeThumb,
        }

        /// <summary>
        /// Bounds for thumbnails and previews. Their widths are the limits passed to
        /// CalculateNewAspectSize when storing, and a 16:9 source such as 1920x1080 scales to
        /// exactly these sizes.
        /// </summary>
        private static CASize IMAGE_SIZE_THUMB = new CASize(272, 153);
        private static CASize IMAGE_SIZE_PREVIEW = new CASize(796, 448);

        // List of frames where the user has overwritten the or modified the image.
        // In this case we need to create a new thumbnail.
        private static readonly Dictionary<string, int> _noCacheList = new Dictionary<string, int>();


        protected CAProject mProject;
        /// <summary>
        /// Optional filter applied to frame and preview images on read. While it is set, those
        /// reads are forced onto writable bitmaps.
        /// </summary>
        public CABitmapFilter filter;
        public CAImageProducer(CAProject project)
        {
            mProject = project;
        }

        public async Task<ImageSource> getImageForFrameWithType(CAFrame frame, ImageProducerType type, CASize size)
        {
            // Shorthand that requests a read-only bitmap, unless a set filter later forces a
            // writable one.
            return await GetImageForFrameWithType(frame, type, size, false);
        }

        public Task<ImageSource> GetImageForFrame(CAFrame frame)
        {
            return getImageForFrameWithType(frame, ImageProducerType.ImageProducerTypeFrame, CASize.Empty);
        }

        public Task<ImageSource> GetPreviewImageForFrame(CAFrame frame)
        {
            return getImageForFrameWithType(frame, ImageProducerType.ImageProducerTypePreview, IMAGE_SIZE_PREVIEW);
        }

        private static void DoNotCacheThumbnailForFrame(CAFrame frame)
        {
            // Counts overwrites per frame ID, starting at 1. The count only grows, and it is
            // static, so every producer instance sees it.
            if (_noCacheList.ContainsKey(frame.frameID))
            {
                int version = _noCacheList[frame.frameID];
                _noCacheList[frame.frameID] = version + 1;
            }
            else
            {
                _noCacheList[frame.frameID] = 1;
            }
        }
        public ImageSource GetThumbnailImageForFrame(CAFrame frame)
        {
            string thumbFilename = string.Format("thumb-{0}.jpg", frame.frameID);
            // Capture frames show a bundled camera placeholder instead of a stored file.
            if (frame.type == CAFrame.FrameType.FrameTypeCapture)
            {
                return new BitmapImage(new Uri(Path.Combine(AppContext.BaseDirectory, "Assets", "images", "thumb_camera.png")));
            }
            BitmapImage thumbImage = new BitmapImage();
            string thumbImagePath = mProject.GetFilePath(thumbFilename);
            // After an overwrite, the URI gets a version query such as thumb-abc.jpg?v=2, so it
            // differs from every earlier URI for the same file.
            if (_noCacheList.ContainsKey(frame.frameID))
            {
                int version = _noCacheList[frame.frameID];
                string thumbImagePathNoCache = $"{thumbImagePath}?v={version}";
                thumbImage.UriSource = new Uri(thumbImagePathNoCache);
            }
            else
            {
                thumbImage.UriSource = new Uri(thumbImagePath);
            }
            return thumbImage;
        }

        public async Task<ImageSource> GetImageForFrameWithType(CAFrame frame, ImageProducerType type, CASize size, bool IsWritable)
        {
            // A null frame yields the camera placeholder. A thumbnail request is only logged, and
            // is still read like the other types.
            if (null == frame)
            {
                return new BitmapImage(new Uri(Path.Combine(AppContext.BaseDirectory, "Assets", "images", "thumb_camera.png")));
            }
            else if (type == ImageProducerType.ImageProducerTypeThumb)
            {
                DLog.Debug("No thumbs here!!!");
            }
            string filename = null;
            ImageSource frameImage = null;

            switch (type)
            {
                case ImageProducerType.ImageProducerTypeFrame:
                    filename = string.Format("frame-{0}.jpg", frame.frameID);
                    break;
                case ImageProducerType.ImageProducerTypePreview:
                    filename = string.Format("preview-{0}.jpg", frame.frameID);
                    break;
                case ImageProducerType.ImageProducerTypeThumb:
                    filename = string.Format("thumb-{0}.jpg", frame.frameID);
                    break;
                default:
                    break;
            }

            try
            {
                if (CASize.Empty != size)
                {
                    switch (type)
                    {
                        case ImageProducerType.ImageProducerTypeFrame:
                            {
                                size = mProject.GetProjectImageSize();
                                break;
                            }
                        case ImageProducerType.ImageProducerTypePreview:
                            {
                                size = IMAGE_SIZE_PREVIEW;
                                break;
                            }
                        case ImageProducerType.ImageProducerTypeThumb:
                            {
                                size = IMAGE_SIZE_THUMB;
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }

                // A filter works on a writable bitmap.
                if (filter != null && type != ImageProducerType.ImageProducerTypeThumb)
                {
                    // Filtering changes pixels in place, which needs a WriteableBitmap rather than
                    // a BitmapImage.
                    IsWritable = true;
                }

                if (IsWritable)
                {
                    frameImage = await mProject.GetWritableBitmap(filename, size);
                }
                else
                {
                    frameImage = await mProject.GetBitmapImageFromFile(filename, size);
                }

                // The filter runs only on a loaded frame or preview image; thumbnails are never
                // filtered.
                if (filter != null && frameImage != null && type != ImageProducerType.ImageProducerTypeThumb)
                {
                    filter.Process(frameImage as WriteableBitmap);
                }

            }
            catch (Exception e)
            {
                // Any failure while loading or filtering is logged and replaced by the bundled
                // media-offline image, so callers get a placeholder instead of an exception.
                DLog.Debug(e.ToString());
                frameImage = new BitmapImage(new Uri(Path.Combine(AppContext.BaseDirectory, "Assets", "images", "media-offline.jpg")));
            }

            return frameImage;
        }

        public async Task<bool> StoreImageForFrame(SoftwareBitmap image, CAFrame frame)
        {
            // The three writes start together and run concurrently, and WhenAll waits for all of
            // them. Each write returns true once it finishes, so a failure shows up as an
            // exception from this await rather than as a false result.
            Task<bool> frameTask = StoreImageForFrameOfType(image, frame, ImageProducerType.ImageProducerTypeFrame);
            Task<bool> thumbTask = StoreImageForFrameOfType(image, frame, ImageProducerType.ImageProducerTypeThumb);
            Task<bool> previewTask = StoreImageForFrameOfType(image, frame, ImageProducerType.ImageProducerTypePreview);

            await Task.WhenAll(new List<Task<bool>>() { frameTask, thumbTask, previewTask });

            return (frameTask.Result && thumbTask.Result && previewTask.Result);
        }

        private async Task<bool> StoreImageForFrameOfType(SoftwareBitmap image, CAFrame frame, ImageProducerType type)
        {
            // Every target size below is derived from the source bitmap's pixel size.
            var imageSize = new CASize(image.PixelWidth, image.PixelHeight);

            switch (type)
            {
                case ImageProducerType.ImageProducerTypeFrame:
                    string filenameFrame = string.Format("frame-{0}.jpg", frame.frameID);
                    CASize projectSize = mProject.GetProjectImageSize();

                    // When CASize.Compare ranks the project size above the image size, the image
                    // goes through CalculateNewAspectSize, with the project width as the limit for
                    // both sides. Otherwise the frame is written at the bitmap's own size.
                    if (CASize.Compare(projectSize, imageSize) > 0)
                    {
                        DLog.Debug("Image size is greater than project quality settings. " +
                                   "Going to scale it down to project size.");
                        imageSize = CalculateNewAspectSize(imageSize, (int)projectSize.Width);
                    }

                    // JPEG quality for full frames is 0.5 for SD, 0.7 for HD and 1.0 for any other
                    // setting. Previews and thumbnails use a fixed 0.7.
                    double qualityLevelFrame = 1.0;
                    switch (mProject.StoreImageQuality)
                    {
                        case CAProject.CAProjectStoreImageQuality.SD:
                            qualityLevelFrame = 0.5;
                            break;
                        case CAProject.CAProjectStoreImageQuality.HD:
                            qualityLevelFrame = 0.7;
                            break;
                        default:
                            break;
                    }

                    await mProject.WriteSoftwareBitmapToFileAsJpeg(image,
                                                                imageSize,
                                                                qualityLevelFrame,
                                                                filenameFrame);
                    break;
                case ImageProducerType.ImageProducerTypePreview:
                    string filenamePreview = string.Format("preview-{0}.jpg", frame.frameID);
                    double qualityLevelPreview = 0.7;

                    CASize newSizePreview = CalculateNewAspectSize(imageSize, (int)IMAGE_SIZE_PREVIEW.Width);

                    await mProject.WriteSoftwareBitmapToFileAsJpeg(image,
                                                                 newSizePreview,
                                                                 qualityLevelPreview,
                                                                 filenamePreview);
                    break;

                case ImageProducerType.ImageProducerTypeThumb:
                    string filenameThumb = string.Format("thumb-{0}.jpg", frame.frameID);
                    double qualityLevelThumb = 0.7;
                    CASize newSizeThumb = CalculateNewAspectSize(imageSize, (int)IMAGE_SIZE_THUMB.Width);

                    // The check runs before the write, so a frame's first thumbnail keeps a plain
                    // URI and only a replacement bumps the version.
                    if (File.Exists(mProject.GetFilePath(filenameThumb)))
                    {
                        // File exists. Reset cache for thumbnail
                        DoNotCacheThumbnailForFrame(frame);
                    }

                    await mProject.WriteSoftwareBitmapToFileAsJpeg(image,
                                                                 newSizeThumb,
                                                                 qualityLevelThumb,
                                                                 filenameThumb);
                    break;

                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Fits a size inside a square of max pixels. It keeps the aspect ratio by applying the
        /// smaller of the two scale factors to both sides. Sizes with both sides within max are
        /// returned unchanged.
        /// </summary>
        private CASize CalculateNewAspectSize (CASize imageSize, int max)
        {
            var origSize = imageSize; // size of the image
            if (imageSize.Width > max ||
                imageSize.Height > max)
            {
                // image is bigger than the maximum
                double factorWidth = max / imageSize.Width;
                double factorHeight = max / imageSize.Height;

                // Example with 1920x1080 and max 796: the factors are 0.4146 and 0.7370, and the
                // width factor is smaller, giving 796x448. A portrait 1080x1920 uses the height
                // factor and gives 448x796.
                if (factorWidth < factorHeight)
                {
                    origSize.Width = Math.Round(imageSize.Width * factorWidth);
                    origSize.Height = Math.Round(imageSize.Height * factorWidth);
                }
                else
                {
                    origSize.Width = Math.Round(imageSize.Width * factorHeight);
                    origSize.Height = Math.Round(imageSize.Height * factorHeight);
                }
            }
            return origSize;
        }



        public async Task<SoftwareBitmap> GetSoftwareBitmapForFrameAsync(CAFrame frame,
                                                        ImageProducerType type = ImageProducerType.ImageProducerTypeFrame,
                                                        CASize size = null)
        {
            // A null size becomes the project image size only for full frames. For previews and
            // thumbnails it stays null and is passed on as it is.
            CASize projectImageSize = size; // passed via param
            string filename = null;

            switch (type)
            {
                case ImageProducerType.ImageProducerTypeFrame:
                    filename = string.Format("frame-{0}.jpg", frame.frameID);
                    if (projectImageSize == null)
                    {
                        projectImageSize = mProject.GetProjectImageSize();
                    }
                    break;
                case ImageProducerType.ImageProducerTypePreview:
                    filename = string.Format("preview-{0}.jpg", frame.frameID);
                    break;
                case ImageProducerType.ImageProducerTypeThumb:
                    filename = string.Format("thumb-{0}.jpg", frame.frameID);
                    break;
                default:
                    break;
            }
            // Loads the chosen variant from the project folder. An unknown type leaves filename
            // null.
            return await CAFileManager.GetSoftwareBitmapFromFileAsync(mProject.GetFilePath(filename), projectImageSize);
        }


    }

}
