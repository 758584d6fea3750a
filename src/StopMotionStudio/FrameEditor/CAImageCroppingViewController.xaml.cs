using System;
using System.Collections.Generic;
using System.IO;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Media.Editing;
using Windows.Storage;
using Microsoft.UI.Xaml;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;

namespace StopMotionStudio.FrameEditor
{
    public sealed partial class CAImageCroppingViewController : ContentDialog
    {
        private IReadOnlyList<StorageFile> files;
        private bool isVideo;
        public bool isCanceled;
        private CASize mMovieSize;

        public CAImageCroppingViewController(IReadOnlyList<StorageFile> files, bool isVideo, CASize movieSize)
        {
            this.isVideo = isVideo;
            this.files = files;
            this.mMovieSize = movieSize;
        }

        /// <summary>
        /// Checks if the image needs cropping.
        /// Returns false if no cropping is necessary or a stored crop choice applies, or sets crop
        /// image and preview image and returns true if cropping is needed
        /// </summary>
        /// <returns>True if the user has to choose how the image is cropped.</returns>
        public async Task<bool> CheckImage()
        {

            BitmapImage bitmapImage = null;

            // if the file is a video, then take a frame of the video as the image
            if (isVideo)
            {
                // Need to get a frame using MediaComposition ... take 20% of the way into the video
                MediaClip theMediaClip = await MediaClip.CreateFromFileAsync(files[0]);
                MediaComposition mediaComposition = new MediaComposition();
                mediaComposition.Clips.Add(theMediaClip);
                TimeSpan tempTimeSpan = mediaComposition.Duration;
                // The preview frame is taken 20% into the clip, e.g. a 10 s video gives a
                // thumbnail at 2,000 ms.
                TimeSpan framePosition = TimeSpan.FromMilliseconds((float)tempTimeSpan.TotalMilliseconds * 0.2);

                ImageStream imageStream = await mediaComposition.GetThumbnailAsync(framePosition, 0, 0, VideoFramePrecision.NearestFrame);

                // Set that as the image for the crop types of images
                bitmapImage = new BitmapImage();
                await bitmapImage.SetSourceAsync(imageStream);
            }
            else
            {
                // Stills are loaded at a reduced 300x200 size because only the aspect ratio and
                // the two thumbnails need them.
                bitmapImage = await CAFileManager.GetBitmapImageFromFile(files[0].Path, new CASize(300, 200));
            }

            // Either branch can leave no usable bitmap, so this throws rather than dividing by a
            // zero pixel height below.
            if (bitmapImage == null)    // Check: user-picked photo is damaged or something and cannot be loaded
            {
                throw new Exception("This image file appears to be damaged or is in an unsupported format. Please try converting the image to a JPEG or PNG.");
            }

            // Now we have an image we can use

            double imageAspectRatio = (bitmapImage.PixelWidth / (double)bitmapImage.PixelHeight);
            double movieAspectRatio = mMovieSize.Width / mMovieSize.Height;

            // if the image is the same as our dimensions, say so, and return to indicate no cropping is needed
            if (CAMath.CompareNearlyEqual(imageAspectRatio,movieAspectRatio))
            {
                DLog.Debug("No need to crop.");

                // Save the choice of "no crop".
                CADataManager.SetObject(false, @"IMAGEPICKER_CROP_IMAGES");

                // Returning false means the dialog is never initialized and must not be shown.
                return false;
            }

            // A stored "crop" or "do not crop" choice from the settings applies without asking.
            int cropSetting = CADataManager.IntValueForKey("isCropImagesDuringImportAskEveryTime", KCACropVideo.KCACropVideoAlwaysAsk);
            if (cropSetting != KCACropVideo.KCACropVideoAlwaysAsk)
            {
                CADataManager.SetObject(cropSetting == KCACropVideo.KCACropVideoDontCrop, @"IMAGEPICKER_CROP_IMAGES");
                return false;
            }

            // InitializeComponent runs only when a choice is needed, so the named XAML elements
            // stay null until CheckImage returns true.
            InitializeComponent();

            // Update both thumbnails
            CropImage.Source = bitmapImage;
            RegularImage.Source = bitmapImage;
            return true;
        }

        private void CropImageButton_Click(object sender, RoutedEventArgs e)
        {
            CADataManager.SetObject(false, @"IMAGEPICKER_CROP_IMAGES");
            Hide();
        }

        private void RegularImageButton_Click(object sender, RoutedEventArgs e)
        {
            CADataManager.SetObject(true, @"IMAGEPICKER_CROP_IMAGES");
            Hide();
        }

        private void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // The Cancel text sits on the primary button, so this is the only place isCanceled is
            // ever set.
            isCanceled = true;
        }

        /// <summary>
        /// The order of the items is the order shown in the settings list.
        /// </summary>
        internal static List<CASelectionItem> GetCropOptions()
        {
            List<CASelectionItem> customProjectDimensions = new List<CASelectionItem>();

            CASelectionItem askEveryTime = new CASelectionItem(KCACropVideo.KCACropVideoAlwaysAsk);
            askEveryTime.SetName("Ask every time");
            customProjectDimensions.Add(askEveryTime);

            CASelectionItem crop = new CASelectionItem(KCACropVideo.KCACropVideoCrop);
            crop.SetName("Crop to fit project dimensions");
            customProjectDimensions.Add(crop);

            CASelectionItem dontCrop = new CASelectionItem(KCACropVideo.KCACropVideoDontCrop);
            dontCrop.SetName("Do not crop");
            customProjectDimensions.Add(dontCrop);

            return customProjectDimensions;
        }

        private void ContentDialog_Opened(ContentDialog sender, ContentDialogOpenedEventArgs args)
        {
            // Localize
            this.Title = StopMotionStudio.Util.CALocalize.Localize("Crop image");
            CALocalize.Localize(LabelSubtitle);
            CALocalize.Localize(LabelCrop);
            CALocalize.Localize(LabelDontCrop);
            this.PrimaryButtonText = CALocalize.Localize(this.PrimaryButtonText);

            // Resize for screen
            double size = this.CropImageGrid.Width * this.CropImageGrid.Height;
            double aspectRatio = mMovieSize.Width / mMovieSize.Height;

            // Both grids get the same size so the two previews line up side by side.
            CASize newDimensions = CAGeometry.CalculateMaxSize(size, aspectRatio);

            this.CropImageGrid.Width = newDimensions.Width;
            this.CropImageGrid.Height = newDimensions.Height;
            this.RegularImageGrid.Width = newDimensions.Width;
            this.RegularImageGrid.Height = newDimensions.Height;
        }
    };
}
