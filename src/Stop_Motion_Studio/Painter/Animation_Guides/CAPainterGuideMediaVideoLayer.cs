/*
 * A guide layer that plays a muted video in step with the animation, so that animation time T
 * shows the video at T modulo the video's duration. LoadMedia resolves the file against the
 * project and opens a MediaPlayer in frame-server mode, so the player draws nothing itself. When
 * the player's MediaOpened runs on the UI dispatcher, it stores the duration, allocates the frame
 * surfaces, marks the player opened and forces a seek. Each VideoFrameAvailable copies the frame
 * into mFrame under mFrameLock on the player's thread, then draws it into the image source on the
 * UI thread. SeekTo, SeekToAndShow and HideForPlayback store a target and toggle the image's
 * opacity so that a stale frame is not shown during a seek. ReleasePlayer tears all of this down,
 * and DisposePlayer also blocks any later reload.
 */
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using calvirix.stopmotionstudio.log;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using StopMotionStudio.Painter;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage.Streams;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Stop_Motion_Studio.Painter.Animation_Guides
{
    /// <summary>
    /// Un guide animado que reproduce un video pisado por el tiempo de la animacion.
    /// El frame del guide en el tiempo T muestra el video en la posicion (T mod duracion).
    /// Usa MediaPlayer + VideoFrameAvailable sobre un CanvasImageSource (no MediaPlayerElement).
    /// </summary>
    class CAPainterGuideMediaVideoLayer : CAPainterMediaLayer
    {
        /// <summary>
        /// The only element that shows video frames; its Opacity is switched between 0 and 1 to
        /// hide frames while a seek is pending, and GetElementToTransform returns it.
        /// </summary>
        Microsoft.UI.Xaml.Controls.Image mVideoImage;
        CanvasImageSource mImageSource;
        /// <summary>
        /// Sized to the video's natural size; the player's callback thread writes it and the UI
        /// thread reads it, always under mFrameLock.
        /// </summary>
        CanvasRenderTarget mFrame;
        Grid mGrid;
        string mMediaFileName;
        BitmapImage mThumbNail;
        /// <summary>
        /// Captured at construction so that player callbacks, which arrive off the UI thread, can
        /// be marshalled back to it.
        /// </summary>
        readonly DispatcherQueue mDispatcher;
        MediaPlayer mPlayer;
        private CAProject mProject;
        /// <summary>
        /// Set before the first await in LoadMedia so that a second call made during the awaits
        /// returns instead of creating a second player.
        /// </summary>
        private bool mIsLoading;
        /// <summary>
        /// Seeks are ignored until MediaOpened has run on the UI thread and set this flag.
        /// </summary>
        private bool mIsOpened;
        private bool mIsDisposed;
        private readonly object mFrameLock = new object();
        private TimeSpan mDuration = TimeSpan.Zero;
        /// <summary>
        /// Kept so that a seek requested before the media opens is applied by the forced seek in
        /// Player_MediaOpened.
        /// </summary>
        private int mTargetTimeMS;
        private bool mShowAfterSeek;
        /// <summary>
        /// A generation counter: each hide or show bumps it, so the delayed fallback queued by an
        /// earlier SeekToAndShow sees a mismatch and does nothing.
        /// </summary>
        private int mShowRequest;

        public CAPainterGuideMediaVideoLayer(CASize size) : base(size)
        {
            mGrid = new Grid();
            this.Children.Add(mGrid);
            mGrid.HorizontalAlignment = HorizontalAlignment.Center;
            mGrid.VerticalAlignment = VerticalAlignment.Center;
            mGrid.Width = size.Width;
            mGrid.Height = size.Height;
            mGrid.CenterPoint = new System.Numerics.Vector3((float)(size.Width / 2), (float)(size.Height / 2), 0);

            mVideoImage = new Microsoft.UI.Xaml.Controls.Image();
            // La imagen del video jamas recibe click: el usuario no puede ponerla como
            // layer seleccionado accidentalmente.
            mVideoImage.IsHitTestVisible = false;
            mVideoImage.Stretch = Stretch.UniformToFill;
            mVideoImage.HorizontalAlignment = HorizontalAlignment.Center;
            mVideoImage.VerticalAlignment = VerticalAlignment.Center;
            mVideoImage.Width = size.Width;
            mVideoImage.Height = size.Height;
            mVideoImage.CenterPoint = new System.Numerics.Vector3((float)(size.Width / 2), (float)(size.Height / 2), 0);

            mGrid.Background = new SolidColorBrush(Colors.Transparent);
            mGrid.Children.Add(mVideoImage);
            mDispatcher = DispatcherQueue;

            // The Parent check runs on a later dispatcher pass, so a layer that has a parent again
            // by then keeps its player.
            this.Unloaded += (s, e) => {
                mDispatcher?.TryEnqueue(new DispatcherQueueHandler(() => {
                    if (Parent == null)
                    {
                        ReleasePlayer();
                    }
                }));
            };
            // Reloads after an Unloaded release, but not after DisposePlayer and not before a
            // project has been supplied.
            this.Loaded += (s, e) => {
                if (!mIsDisposed && mPlayer == null && mProject != null)
                {
                    LoadMedia(mProject);
                }
            };

            this.Opacity = 0.5;

            this.EncodeDefault();
            this.OnPropertyChanged();
        }

        internal void SetVideoFileName(string v)
        {
            this.mMediaFileName = v;
        }

        /// <summary>Abre el MediaPlayer sobre el video resuelto contra las carpetas del proyecto.</summary>
        public async Task LoadMedia(CAProject project)
        {
            // A null project keeps the previous one, so repeated calls can reuse it.
            mProject = project ?? mProject;
            if (mIsDisposed || mProject == null || String.IsNullOrEmpty(mMediaFileName))
                return;
            if (mIsLoading || mPlayer != null)
                return;
            mIsLoading = true;

            try
            {
                var file = await Windows.Storage.StorageFile.GetFileFromPathAsync(mProject.GetFilePath(mMediaFileName));
                // DisposePlayer may have run during the await, and a player created now would
                // never be released.
                if (mIsDisposed)
                    return;

                var player = new MediaPlayer();
                player.AutoPlay = false;
                player.IsMuted = true;
                player.IsLoopingEnabled = false;
                // Frame-server mode means the player renders nothing itself; frames only appear
                // through Player_VideoFrameAvailable.
                player.IsVideoFrameServerEnabled = true;
                player.MediaOpened += Player_MediaOpened;
                player.MediaFailed += Player_MediaFailed;
                player.VideoFrameAvailable += Player_VideoFrameAvailable;
                // Assigned before Source is set, so the sender == mPlayer checks in the handlers
                // accept events from this player.
                mPlayer = player;
                player.Source = MediaSource.CreateFromStorageFile(file);

                // The thumbnail is fetched only once; if fetching fails, RenderThumbnail falls
                // back to the base rendering.
                if (mThumbNail == null)
                {
                    try
                    {
                        var thumb = await file.GetThumbnailAsync(Windows.Storage.FileProperties.ThumbnailMode.PicturesView, 200);
                        BitmapImage thumbImage = new BitmapImage();
                        await thumbImage.SetSourceAsync(thumb);
                        mThumbNail = thumbImage;
                        OnPropertyChanged();
                    }
                    catch (Exception e)
                    {
                        DLog.Debug("Video guide: no thumbnail for " + mMediaFileName + ": " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                DLog.Debug("Video guide: cannot open " + mMediaFileName + ": " + e.Message);
                // Clears mPlayer, so a later LoadMedia can try again once mIsLoading is reset in
                // finally.
                ReleasePlayer();
            }
            finally
            {
                mIsLoading = false;
            }
        }

        /// <summary>Pisa el video en el tiempo de la animacion (en ms); video corto = loop.</summary>
        public void SeekTo(int animationTimeMS)
        {
            mTargetTimeMS = animationTimeMS;
            ApplySeek(false);
        }

        /// <summary>
        /// Se esconde la imagen hasta llegar al seek pedido. Sin esto cambiar de frame en la
        /// animacion muestra el frame viejo del video mientras el player termina el pisado.
        /// </summary>
        public void HideForPlayback()
        {
            mShowAfterSeek = false;
            mShowRequest++;
            mVideoImage.Opacity = 0;
        }

        /// <summary>Pisa el video en el tiempo pedido una vez abierto, y deja visible el frame pisado.</summary>
        public void SeekToAndShow(int animationTimeMS)
        {
            mTargetTimeMS = animationTimeMS;
            mShowRequest++;
            // No seek was issued, either because the player is not opened or it is already at the
            // target, so no new frame is expected and the image is shown at once.
            if (!ApplySeek(false))
            {
                ShowNow();
                return;
            }

            // If no frame arrives within 300 ms, the image is shown anyway, but only if no newer
            // hide or show has happened and no frame has already shown it.
            mShowAfterSeek = true;
            int request = mShowRequest;
            Task.Delay(300).ContinueWith((_) => mDispatcher?.TryEnqueue(new DispatcherQueueHandler(() => {
                if (request == mShowRequest && mShowAfterSeek)
                {
                    ShowNow();
                }
            })));
        }

        /// <summary>Libera el MediaPlayer; la capa ya no vuelve a cargar el video.</summary>
        public void DisposePlayer()
        {
            mIsDisposed = true;
            ReleasePlayer();
        }

        /// <summary>Tiempo de animacion (ms) en el que empieza el frame dado.</summary>
        public static int TimeForFrame(CAProject project, CAFrame frame)
        {
            if (project == null || frame == null)
                return 0;
            // A non-positive FPS, or a frame that is not in the list, yields 0.
            int fps = project.FPS;
            if (fps <= 0)
                return 0;
            CAFrameList list = project.GetFrameList();
            int tiempo = list.GetIndexOfFrame(frame);
            if (tiempo < 0)
                return 0;
            // Sums the tick durations of all frames before this one; for example, at 12 fps with
            // earlier durations 1, 2 and 1, there are 4 ticks, giving 4 × 1000 / 12 = 333 ms after
            // truncation.
            int ticksPrevios = 0;
            for (int i = 0; i < tiempo; i++)
            {
                ticksPrevios += list.GetFrameAtIndex(i).duration;
            }
            return (int)(ticksPrevios * 1000.0 / fps);
        }

        private void ShowNow()
        {
            mShowAfterSeek = false;
            mVideoImage.Opacity = 1;
        }

        private bool ApplySeek(bool force = false)
        {
            // Returns false without seeking; mTargetTimeMS stays stored for the forced seek on
            // open.
            if (mPlayer == null || !mIsOpened)
                return false;

            MediaPlaybackSession session = mPlayer.PlaybackSession;
            TimeSpan target = VideoTimeFor(mTargetTimeMS);
            // A position within 1 ms of the target counts as reached unless the seek is forced;
            // false tells SeekToAndShow that no new frame is coming.
            if (!force && Math.Abs((session.Position - target).TotalMilliseconds) < 1.0)
                return false;
            session.Position = target;
            return true;
        }

        /// <summary>Posicion del video (mod su duracion) que corresponde al tiempo de animacion.</summary>
        private TimeSpan VideoTimeFor(int animationTimeMS)
        {
            if (animationTimeMS < 0)
                animationTimeMS = 0;
            double duration = mDuration.TotalMilliseconds;
            // While the duration is unknown, the raw animation time is used unwrapped.
            if (duration <= 0)
                return TimeSpan.FromMilliseconds(animationTimeMS);
            // Wraps short videos: with a 3000 ms video, an animation time of 7500 ms maps to 1500
            // ms.
            return TimeSpan.FromMilliseconds(animationTimeMS % duration);
        }

        private void Player_MediaOpened(MediaPlayer sender, object args)
        {
            // The session values are read on the callback thread and then applied on the UI
            // thread.
            var session = sender.PlaybackSession;
            TimeSpan duration = session.NaturalDuration;
            int width = (int)session.NaturalVideoWidth;
            int height = (int)session.NaturalVideoHeight;
            mDispatcher?.TryEnqueue(new DispatcherQueueHandler(() => {
                // Ignores the event if this player has since been released or replaced.
                if (sender != mPlayer)
                    return;
                mDuration = duration;
                if (width > 0 && height > 0)
                {
                    try
                    {
                        CanvasDevice device = CanvasDevice.GetSharedDevice();
                        lock (mFrameLock)
                        {
                            mFrame?.Dispose();
                            // At 96 DPI, the surface's size in DIPs equals the video's pixel size.
                            mFrame = new CanvasRenderTarget(device, width, height, 96);
                        }
                        mImageSource = new CanvasImageSource(device, width, height, 96);
                        mVideoImage.Source = mImageSource;
                    }
                    catch (Exception e)
                    {
                        DLog.Debug("Video guide: cannot create frame surface: " + e.Message);
                    }
                }
                else
                {
                    // With no video track, no surface is created, but the player is still marked
                    // opened, so seeks still apply.
                    DLog.Debug("Video guide: " + mMediaFileName + " has no video track");
                }
                mIsOpened = true;
                // Forced, so the stored target is applied even when the position already equals
                // it, such as a target of 0 on a fresh player.
                ApplySeek(true);
            }));
        }

        private void Player_VideoFrameAvailable(MediaPlayer sender, object args)
        {
            try
            {
                // Copying under the lock keeps ReleasePlayer or MediaOpened from disposing mFrame
                // mid-copy.
                lock (mFrameLock)
                {
                    if (mFrame == null)
                        return;
                    sender.CopyFrameToVideoSurface(mFrame);
                }
            }
            catch (Exception e)
            {
                DLog.Debug("Video guide: frame copy failed: " + e.Message);
                return;
            }

            // Drawing into the CanvasImageSource happens on the UI thread; the session clears to
            // transparent before the frame is drawn.
            mDispatcher?.TryEnqueue(new DispatcherQueueHandler(() => {
                if (sender != mPlayer || mImageSource == null)
                    return;
                try
                {
                    lock (mFrameLock)
                    {
                        if (mFrame == null)
                            return;
                        using (var session = mImageSource.CreateDrawingSession(Colors.Transparent))
                        {
                            session.DrawImage(mFrame);
                        }
                    }
                }
                catch (Exception e)
                {
                    DLog.Debug("Video guide: frame draw failed: " + e.Message);
                }
                // The first frame drawn after a seek reveals the image and clears mShowAfterSeek,
                // so the delayed fallback becomes a no-op.
                if (mShowAfterSeek)
                {
                    ShowNow();
                }
            }));
        }

        private void Player_MediaFailed(MediaPlayer sender, MediaPlayerFailedEventArgs args)
        {
            DLog.Debug("Video guide: cannot play " + mMediaFileName + ": " + args.Error + " " + args.ErrorMessage);
            // The release runs on the UI thread, and only if this player is still the current one.
            mDispatcher?.TryEnqueue(new DispatcherQueueHandler(() => {
                if (sender == mPlayer)
                {
                    ReleasePlayer();
                }
            }));
        }

        private void ReleasePlayer()
        {
            // mPlayer is cleared first, so any callback already queued sees sender != mPlayer and
            // does nothing; handlers are detached before disposal.
            MediaPlayer player = mPlayer;
            mPlayer = null;
            mIsOpened = false;
            mDuration = TimeSpan.Zero;
            mShowAfterSeek = false;
            if (player == null)
                return;
            player.MediaOpened -= Player_MediaOpened;
            player.MediaFailed -= Player_MediaFailed;
            player.VideoFrameAvailable -= Player_VideoFrameAvailable;
            try
            {
                player.Source = null;
                player.Dispose();
            }
            catch (Exception e)
            {
                DLog.Debug("Video guide: release failed: " + e.Message);
            }
            // Disposing under the lock keeps this from racing with a copy in
            // Player_VideoFrameAvailable.
            lock (mFrameLock)
            {
                mFrame?.Dispose();
                mFrame = null;
            }
            mImageSource = null;
            mVideoImage.Source = null;
        }

        public override async Task<ImageSource> RenderThumbnail(int width, int height)
        {
            if (mThumbNail == null)
            {
                return await base.RenderThumbnail(width, height);
            }
            return mThumbNail;
        }

        public override FrameworkElement GetElementToTransform()
        {
            return mVideoImage;
        }

        public override async Task Load(Dictionary<string, object> dict)
        {
            await base.Load(dict);

            if (dict.ContainsKey("guides_ref_video"))
            {
                // A value that is not a string sets the name to null.
                mMediaFileName = dict["guides_ref_video"] as string;
            }
        }

        public override async Task<Dictionary<string, object>> Encode(bool withData = false)
        {
            // withData is ignored; the base encoding is always requested without data, and the
            // file name is written only when it is set.
            Dictionary<string, object> dict = await base.Encode(false);

            if (!String.IsNullOrEmpty(mMediaFileName))
            {
                dict["guides_ref_video"] = mMediaFileName;
            }

            return dict;
        }

        public override CAPainterLayerType GetPainterLayerType()
        {
            return CAPainterLayerType.GuideMediaVideo;
        }

        public override string GetDefaultLayerName()
        {
            return "Video";
        }

        public override Util.CAIconProvider.CAIcon GetLayerIcon()
        {
            return Util.CAIconProvider.CAIcon.Video;
        }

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
