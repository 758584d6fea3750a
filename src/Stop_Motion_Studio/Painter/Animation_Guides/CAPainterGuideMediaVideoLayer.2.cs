/*
 * Shows a reference video as a half-transparent guide layer that can be saved, reloaded and
 * seeked. The constructor builds a centered grid holding a non-interactive MediaPlayerElement
 * sized to the layer, and that player element is what the layer hands out as the element to
 * transform. The video name is stored first, by SetVideoFileName or Load, and only LoadMedia turns
 * it into a playable source and a thumbnail, resolving it through the project. Encode writes the
 * name back under the same key Load reads.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using Windows.Media.Core;
using Windows.Media.Playback;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Painter;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using static StopMotionStudio.Painter.CAPainterLayer;

namespace Stop_Motion_Studio.Painter.Animation_Guides
{
    class CAPainterGuideMediaVideoLayer : CAPainterMediaLayer
    {
        Microsoft.UI.Xaml.Controls.MediaPlayerElement mMediaPlayer;
        Microsoft.UI.Xaml.Controls.Grid mGrid;

        /// <summary>
        /// Name resolved through the project's GetFilePath; while it is null or empty, LoadMedia
        /// does nothing and Encode leaves the key out.
        /// </summary>
        private string mMediaFileName;
        /// <summary>
        /// Stays null until LoadMedia has finished, so RenderThumbnail falls back to the base
        /// rendering before then.
        /// </summary>
        private BitmapImage mThumbNail;

        public CAPainterGuideMediaVideoLayer(CASize size) : base(size)
        {
            mGrid = new Grid();
            Children.Add(mGrid);
            mGrid.HorizontalAlignment = HorizontalAlignment.Center;
            mGrid.VerticalAlignment = VerticalAlignment.Center;
            mGrid.Width = size.Width;
            mGrid.Height = size.Height;
            // A center point at half the size makes scaling and rotation pivot on the middle, e.g.
            // a 640x480 layer pivots on (320, 240).
            mGrid.CenterPoint = new System.Numerics.Vector3((float)(size.Width / 2.0f), (float)(size.Height / 2.0f), 0.0f);

            mMediaPlayer = new MediaPlayerElement();
            mMediaPlayer.IsHitTestVisible = false;
            mMediaPlayer.Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform;
            mMediaPlayer.HorizontalAlignment = HorizontalAlignment.Center;
            mMediaPlayer.VerticalAlignment = VerticalAlignment.Center;
            mMediaPlayer.Width = size.Width;
            mMediaPlayer.Height = size.Height;
            mMediaPlayer.CenterPoint = new System.Numerics.Vector3((float)(size.Width / 2.0f), (float)(size.Height / 2.0f), 0.0f);
            mGrid.Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
            mGrid.Children.Add(mMediaPlayer);

            // Clears the source first and then disposes the underlying player, if one was ever
            // created.
            Unloaded += (s, e) => {
                mMediaPlayer.Source = null;
                mMediaPlayer.MediaPlayer?.Dispose();
            };

            Opacity = 0.5;

            EncodeDefault();
            OnPropertyChanged();
        }

        /// <summary>
        /// Only records the name; LoadMedia must run afterwards for the video to appear.
        /// </summary>
        internal void SetVideoFileName(string v)
        {
            mMediaFileName = v;
        }

        /// <summary>
        /// The source is assigned before the thumbnail is requested, and OnPropertyChanged runs
        /// only after the bitmap has its pixels, so listeners re-render with the thumbnail in
        /// place. Errors from the file lookup reach the caller.
        /// </summary>
        public async Task LoadMedia(CAProject project)
        {
            if (!string.IsNullOrEmpty(mMediaFileName))
            {
                Windows.Storage.StorageFile file = await Windows.Storage.StorageFile.GetFileFromPathAsync(project.GetFilePath(mMediaFileName));
                mMediaPlayer.Source = MediaSource.CreateFromStorageFile(file);

                var thumbNail = await file.GetThumbnailAsync(Windows.Storage.FileProperties.ThumbnailMode.PicturesView, 200);
                mThumbNail = new BitmapImage();
                await mThumbNail.SetSourceAsync(thumbNail);
                OnPropertyChanged();
            }
        }


        public void SeekTo(int timeInMS)
        {
            // Returns without seeking while the element has no MediaPlayer yet.
            if (mMediaPlayer.MediaPlayer == null)
            {
                return;
            }
            // For example, 1500 becomes a playback position of 1.5 seconds.
            var seekPosition = System.TimeSpan.FromMilliseconds(timeInMS);
            mMediaPlayer.MediaPlayer.PlaybackSession.Position = seekPosition;
        }

        /// <summary>
        /// Once a thumbnail exists it is returned as is, and width and height are not used.
        /// </summary>
        public async override Task<ImageSource> RenderThumbnail(int width, int height)
        {
            if (mThumbNail == null)
            {
                return await base.RenderThumbnail(width, height);
            }
            else
            {
                return mThumbNail;
            }
        }

        public override FrameworkElement GetElementToTransform()
        {
            return mMediaPlayer;
        }

        public async override Task Load(Dictionary<string, object> dict)
        {
            await base.Load(dict);

            if (dict.ContainsKey("guides_ref_video"))
            {
                mMediaFileName = dict["guides_ref_video"] as string;
            }
        }

        /// <summary>
        /// Adds the video name only when one is set, so a layer without video saves no
        /// guides_ref_video key.
        /// </summary>
        public async override Task<Dictionary<string, object>> Encode(bool withData = false)
        {
            var data = await base.Encode(false);

            if (!string.IsNullOrEmpty(mMediaFileName))
            {
                data["guides_ref_video"] = mMediaFileName;
            }

            return data;
        }

        public override StopMotionStudio.Painter.CAPainterLayer.CAPainterLayerType GetPainterLayerType()
        {
            return CAPainterLayer.CAPainterLayerType.GuideMediaVideo;
        }

        public override string GetDefaultLayerName()
        {
            return "Video";
        }

        public override CAIconProvider.CAIcon GetLayerIcon()
        {
            return CAIconProvider.CAIcon.Video;
        }

        /// <summary>
        /// Copying is refused, while deleting is allowed.
        /// </summary>
        public override bool CanCopy()
        {
            return false;
        }

        public override bool CanDelete()
        {
            return true;
        }
    }
}
