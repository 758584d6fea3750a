/*
 * Mixes the project's audio into a cached wave file and plays it through a media player. A project
 * is handed in first. UpdatePlayer marks the mix stale and bumps an edit counter, and
 * PreparePlayerForPlaypack then remixes into audio.wav in the audio cache folder and builds a
 * fresh player on it. When that player opens its media, ReadyToPlaybackBlock is raised on the main
 * dispatcher queue. Play and seeking do nothing while the mix is stale, and static helpers map a
 * source path to .wav and _rendered.wav files in the same cache folder.
 */
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Dispatching;
using Stop_Motion_Studio;
using Stop_Motion_Studio.FrameEditor;
using Stop_Motion_Studio.FrameEditor.Audio;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;

namespace StopMotionStudio.FrameEditor
{
    public sealed class CAAudioController : CAPreviewPlayerDelegate
    {

        CAProject? mProject;
        MediaPlayer? mMediaPlayer = null;
        CAAudioMuxer? mAudioMuxer;
        
        public Action? ReadyToPlaybackBlock;
        /// <summary>
        /// Set while an update runs; a second call arriving meanwhile returns at once without
        /// waiting, so its caller may still see the old player.
        /// </summary>
        bool mIsPlayerIsUpdating = false;
        /// <summary>
        /// Counts UpdatePlayer calls so the mixing loop can tell whether an edit landed while a mix
        /// was running.
        /// </summary>
        private int mEditGeneration = 0;
        public void PrepareForProject(CAProject project)
        {
            mProject = project;
        }

        /// <summary>
        /// Starts true so nothing plays before the first mix has been built.
        /// </summary>
        bool mIsPlayerUpdatedNeeded = true;
        public void UpdatePlayer()
        {
            mIsPlayerUpdatedNeeded = true;
            mEditGeneration++;
        }

        public bool GetNeedsUpdate()
        {
            return mIsPlayerUpdatedNeeded;
        }

        /// <summary>
        /// Skips all work when nothing changed; cancellation is swallowed and other errors only
        /// logged, so a failed prepare shows only as GetNeedsUpdate still returning true.
        /// </summary>
        public async Task PreparePlayerForPlaypack(CancellationToken ct = default)
        {
            if (!mIsPlayerUpdatedNeeded)
                return;

            try
            {
                await UpdatePlayerInternal(ct);
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
            catch (Exception ex)
            {
                DLog.Debug($"Audio not prepared for playback: {ex.Message}");
            }
        }

        private async Task UpdatePlayerInternal(CancellationToken ct = default)
        {
            if (mIsPlayerIsUpdating)
            {
                DLog.Debug($"Player is updating already.");
                return;
            }
            try
            {
                mIsPlayerIsUpdating = true;
                DLog.Debug($"Update player.");
                ct.ThrowIfCancellationRequested();


                // The current player lets go of audio.wav before it is replaced and mixed again.
                if (mMediaPlayer != null)
                {
                    var oldSource = mMediaPlayer.Source as MediaSource;
                    mMediaPlayer.Source = null;
                    oldSource?.Dispose();
                }

                // ReplaceExisting truncates the one shared mix file; the muxer is built once and
                // keeps the file object it was first given, while later calls recreate a file at
                // the same path.
                var outputFile = await (await GetAudioCacheFolder()).CreateFileAsync("audio.wav", CreationCollisionOption.ReplaceExisting);

                if (mAudioMuxer == null)
                {
                    mAudioMuxer = new CAAudioMuxer();
                    mAudioMuxer.PrepareForProject(mProject!);
                    mAudioMuxer.SetOutputFile(outputFile);
                }
                // Remixes until a pass finishes with no UpdatePlayer in between: if generation 3
                // is read and an edit makes it 4 during the mix, the loop mixes again and then
                // reads 4. Cancellation is checked only after a pass that was not overtaken.
                while (true)
                {
                    var audioGeneration = mEditGeneration;
                    await mAudioMuxer.MuxAudioAsync(ct);
                    if (audioGeneration != mEditGeneration)
                        continue;
                    ct.ThrowIfCancellationRequested();
                    break;
                }

                if(mMediaPlayer != null)
                {
                    // Handlers are detached before disposal so the discarded player cannot call
                    // back into this controller.
                    mMediaPlayer.MediaFailed -= MMediaPlayer_MediaFailed;
                    mMediaPlayer.MediaOpened -= MediaPlayer_MediaOpened;
                    mMediaPlayer.Dispose();
                    mMediaPlayer = null;
                }
                mMediaPlayer = new MediaPlayer();
                mMediaPlayer.MediaOpened += MediaPlayer_MediaOpened;
                mMediaPlayer.MediaFailed += MMediaPlayer_MediaFailed;
                mMediaPlayer.Source = MediaSource.CreateFromStorageFile(outputFile);

                // Cleared only once the new source is set; any exception above leaves it true, so
                // the next prepare tries again.
                mIsPlayerUpdatedNeeded = false;
            }
            catch (OperationCanceledException)
            {
                DLog.Debug("UpdatePlayerInternal cancelled.");
                throw;
            }
            catch (Exception ex)
            {
                DLog.Debug("Error updating player: " + ex.Message);
                throw;
            }
            finally
            {
                mIsPlayerIsUpdating = false;
            }
        }

        private void MMediaPlayer_MediaFailed(MediaPlayer sender, MediaPlayerFailedEventArgs args)
        {
            DLog.Debug("Error in media player. " + args.Error.ToString() + " " + args.ErrorMessage);
        }

        private async void MediaPlayer_MediaOpened(MediaPlayer sender, object args)
        {
            DLog.Debug($"prepared complete !!!");
            // The callback is posted to the main dispatcher queue so it runs there rather than on
            // the thread that raised MediaOpened.
            App.MainDispatcherQueue.TryEnqueue(() =>
            {
                ReadyToPlaybackBlock?.Invoke();
            }
            );
        }

        /// <summary>
        /// Releases only the player; the muxer, the stale flag and the cached files are left as
        /// they are.
        /// </summary>
        public void Close()
        {
            if(mMediaPlayer != null)
            {
                mMediaPlayer.MediaFailed -= MMediaPlayer_MediaFailed;
                mMediaPlayer.MediaOpened -= MediaPlayer_MediaOpened;
                mMediaPlayer.Dispose();
                mMediaPlayer = null;
            }
        }

        public static async Task<StorageFolder> GetAudioCacheFolder()
        {
            return await CAFileManager.GetCacheFolderWithNameAsync("audiocache");
        }

        /// <summary>
        /// Checks the folder path on disk first, so GetFileAsync is called only for a file that
        /// exists; otherwise returns null instead of creating one.
        /// </summary>
        public static async Task<StorageFile?> GetWaveFileFromCache(string filePath)
        {
            string destName = $"{CAFileManager.GetBaseName(filePath)}.wav";

            var folder = await GetAudioCacheFolder();

            if (File.Exists(Path.Combine(folder.Path, destName)))
                return await folder.GetFileAsync(destName);
            else
                return null;
        }
        /// <summary>
        /// Uses the same name as GetWaveFileFromCache but always creates the file, emptying any
        /// existing one.
        /// </summary>
        public static async Task<StorageFile> CreateWaveFileInCache(string filePath)
        {
            string destName = $"{CAFileManager.GetBaseName(filePath)}.wav";

            var folder = await GetAudioCacheFolder();
            var outputFile = await folder.CreateFileAsync(destName, CreationCollisionOption.ReplaceExisting);
            return outputFile;
        }

        public static async Task<StorageFile?> GetRenderedWaveFileFromCache(string filePath)
        {
            // A base name of clip gives clip_rendered.wav, kept apart from the plain clip.wav.
            string destName = $"{CAFileManager.GetBaseName(filePath)}_rendered.wav";

            var folder = await GetAudioCacheFolder();

            if (File.Exists(Path.Combine(folder.Path, destName)))
                return await folder.GetFileAsync(destName);
            else
                return null;
        }
        public static async Task<StorageFile> CreateRenderedWaveFileInCache(string filePath)
        {
            string destName = $"{CAFileManager.GetBaseName(filePath)}_rendered.wav";

            var folder = await GetAudioCacheFolder();
            var outputFile = await folder.CreateFileAsync(destName, CreationCollisionOption.ReplaceExisting);
            return outputFile;
        }

        /// <summary>
        /// Requires a player, so it is only usable after a successful prepare.
        /// </summary>
        public double Volume
        {
            get => mMediaPlayer!.Volume;
            set => mMediaPlayer!.Volume = value;
        }

        public void Play()
        {
            if (mIsPlayerUpdatedNeeded)
            {
                DLog.Debug("Player needs update.");
                return;
            }
            mMediaPlayer!.Play();
        }

        public void Stop()
        {
            // Pauses instead of stopping, so the position is kept; it does nothing unless playback
            // is running.
            if (mMediaPlayer != null && mMediaPlayer.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
            {
                mMediaPlayer.Pause();
            }
        }

        public int GetDuration()
        {
            if (mMediaPlayer != null)
            {
                // Milliseconds are truncated to an int; 0 is returned when there is no player.
                return (int)mMediaPlayer.PlaybackSession.NaturalDuration.TotalMilliseconds;
            }
            return 0;
        }

        public int GetCurrentTimeIndex()
        {
            if (mMediaPlayer != null)
            {
                return (int)mMediaPlayer.PlaybackSession.Position.TotalMilliseconds;
            }
            return 0;
        }

        public void SetCurrentTimeIndex(int ms)
        {
            if (mIsPlayerUpdatedNeeded)
            {
                DLog.Debug("Player needs update.");
                return;
            }

            if (mMediaPlayer!.PlaybackSession.CanSeek)
            {
                // Builds the position from milliseconds, so 1500 becomes 1.5 seconds; the request
                // is dropped when the session cannot seek.
                mMediaPlayer.PlaybackSession.Position = new TimeSpan(0, 0, 0, 0, ms);
            }
        }
    }
}
