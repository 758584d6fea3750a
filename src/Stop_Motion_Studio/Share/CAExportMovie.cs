/*
 * Renders a project to a movie file in three passes inside a freshly cleaned render cache folder.
 * First the project's audio is mixed into a WAV file. Next the frames are rendered in parallel
 * into a silent video composition and encoded with a profile chosen from the format and the output
 * size. Finally that video and the WAV are combined and encoded again into the file whose path is
 * returned. Stage labels and progress go out through notifications, currentTaskInfo and
 * UpdateProgress. The asyncRenderOperation field holds the running encode so checkStatus can
 * inspect it and Export can cancel it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.Filter;
using Stop_Motion_Studio.FrameEditor.Audio;
using StopMotionStudio.Util;
using Windows.Storage;
using Windows.Media.Core;
using Windows.Media.Editing;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using calvirix.stopmotionstudio;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using WinRT;
using StopMotionStudio.Filter;

namespace Stop_Motion_Studio.Share
{
    class CAExportMovie : CAExport
    {
        internal CAExportMovie(CAProject project)
            : base(project)
        {
        }
        /// <summary>
        /// Output pixel size; it drives the encoding quality, the bitrate, the profile dimensions
        /// and the size of each rendered frame, so set it before calling Export.
        /// </summary>
        public CASize size;
        /// <summary>
        /// Selects both the encoding profile and the file extension of the video and muxed files.
        /// </summary>
        public CAMovieFormat movieFormat;
        /// <summary>
        /// Passed to the image producer, which receives it for every rendered frame.
        /// </summary>
        public Boolean isWatermark;
        /// <summary>
        /// The encode currently in progress, first for the silent video and then for the muxed
        /// file; it is replaced each time, and checkStatus and Export only ever see the latest one.
        /// </summary>
        private Windows.Foundation.IAsyncOperationWithProgress<TranscodeFailureReason, double> asyncRenderOperation;
        /// <summary>
        /// Throws when the held operation is not Completed, with a message built from its failure
        /// reason plus either the error message or the status name. After the audio pass on a new
        /// instance the field is still null, so that first call returns at once.
        /// </summary>
        private void checkStatus()
        {
            //Wichtig!!!! Alle Prüfungen die hier gemacht werden, müssen so schnell wie möglich ablaufen und nichts anderes beinhalten!
            //Diese code muss ausgeführt werden direct nach dem Ausführen von RenderToFileAsync.
            if (this.asyncRenderOperation == null)
            {
                return;
            }
            
            if (this.asyncRenderOperation.Status != Windows.Foundation.AsyncStatus.Completed)
            {
                String error = "";
                TranscodeFailureReason result = this.asyncRenderOperation.GetResults();
                switch(result)
                {
                    case TranscodeFailureReason.InvalidProfile: 
                        error = "Invalid Profile";
                        break;
                    case TranscodeFailureReason.CodecNotFound: 
                        error = "Codec Not Found";
                        break;
                    case TranscodeFailureReason.Unknown: 
                        error = "Unknown";
                        break;
                    case TranscodeFailureReason.None:
                        error = "None";
                        break;
                }
                
                if(this.asyncRenderOperation.ErrorCode != null)
                {
                    throw new Exception("Operation not completed. ("+ error +")"+this.asyncRenderOperation.ErrorCode.Message);
                }
                else
                {
                    throw new Exception("Operation not completed. ("+ error +")"+this.asyncRenderOperation.Status.ToString());
                }
                
            }
        }
        /// <summary>
        /// Lists every encoder of the given kind as a text block with its name, kind, category,
        /// trust flag and subtypes; with no matching codecs it returns an empty string.
        /// </summary>
        private async Task<string> GetCodecInfo(CodecKind type)
        {
            var query = new CodecQuery();
            var codecs = await query.FindAllAsync(type, CodecCategory.Encoder, "");
            String retVal = "";
            foreach (var codec in codecs)
            {
                retVal += "============================================================\n";
                retVal += String.Format("Codec: {0}\n", codec.DisplayName);
                retVal += String.Format("Kind: {0}\n", codec.Kind.ToString());
                retVal += String.Format("Category: {0}\n", codec.Category.ToString());
                retVal += String.Format("Trusted: {0}\n", codec.IsTrusted.ToString());

                foreach (var subtype in codec.Subtypes)
                {
                    retVal += String.Format("   Subtype: {0}\n", subtype);
                }
            }
            return retVal;
        }
        /// <summary>
        /// Cancellation through the token surfaces as OperationCanceledException from any stage; it
        /// is turned into a null result, while every other exception propagates to the caller.
        /// </summary>
        public async override Task<string> Export(CancellationToken ct = default(CancellationToken))
        {
            try
            {
                return await ExportInternal(ct);
            }
            catch (OperationCanceledException)
            {
                // Cancel the async render operation to release its resources
                if(this.asyncRenderOperation != null)
                {
                    this.asyncRenderOperation.Cancel();
                }

                return null;
            }
        }

        /// <summary>
        /// The steps must run in this order because each pass consumes files written by the
        /// previous one: audio.wav, then video.ext, then muxed.ext, all in the same cache folder.
        /// </summary>
        private async Task<string> ExportInternal(CancellationToken ct = default(CancellationToken))
        {
            this.currentTaskInfo = "Preparing";
            CANotificationManager.PostNotification(this, "NotificationDidUpdateProgress", new Dictionary<string, object> {
                { "message", "Preparing" }
            });
            DLog.Debug("Preparing render cache.");
            StorageFolder renderCache = await GetCleanRenderCacheFolderAsync();

            // Handle progress
            Windows.Foundation.AsyncOperationProgressHandler<TranscodeFailureReason, double> progressHandler = new((failureReason, progress) =>
                    {
                        this.UpdateProgress(progress / 100.0);
                    });

            CANotificationManager.PostNotification(this, "NotificationDidUpdateProgress", new Dictionary<string, object> {
                { "message", "Mixing Audio" }
            });
            this.currentTaskInfo = "Start rendering audio.";
            DLog.Debug("Start render audio.");
            String audioFileName = "audio.wav";
            DLog.Debug("Create audioOutfile: " + audioFileName + " in folder " + renderCache.Path);
            // ReplaceExisting overwrites any file left over from an earlier export in the same
            // folder.
            StorageFile audioOutFile = await renderCache.CreateFileAsync(audioFileName, CreationCollisionOption.ReplaceExisting);
            ct.ThrowIfCancellationRequested();

            // Init audio mixer
            DLog.Debug("Init audio mixer");
            // Audio is clipped to the movie length so the background track cannot run past the
            // last frame.
            CAAudioMuxer m = new CAAudioMuxer
            {
                isClipToMovieLength = true
            };
            m.PrepareForProject(this.mProject);
            m.SetOutputFile(audioOutFile);
            
            // Mix audio
            DLog.Debug("Mix audio file.");
            await m.MuxAudioAsync();
            DLog.Debug("Finish rendering audio.");
            
            this.currentTaskInfo = "Finish rendering audio.";
            MediaTrimmingPreference trimming = MediaTrimmingPreference.Precise;
            
            ct.ThrowIfCancellationRequested();
            var basicProperties = await audioOutFile.GetBasicPropertiesAsync();
            // An empty WAV is treated as an unsupported format rather than being carried into the
            // muxing pass.
            if (basicProperties.Size == 0)
            {
                throw new Exception(CALocalize.LocalizedString("The device does not support the selected format. Please choose a different format and try again."));
            }
			this.checkStatus();

            DLog.Debug("Start render video.");
            this.currentTaskInfo = "Start rendering video.";
            CANotificationManager.PostNotification(this, "NotificationDidUpdateProgress", new Dictionary<string, object> {
                { "message", "Rendering" }
            });
            ct.ThrowIfCancellationRequested();

            // Encoding Profile
            var encodingProfile = this.GetMediaEncodingProfileForMovieFormat(movieFormat);
            // Width, height and frame rate override the values the quality preset put into the
            // profile; a project at 12 fps gives a frame rate of 12/1.
            encodingProfile.Video.Height = (uint)this.size.Height;
            encodingProfile.Video.Width = (uint)this.size.Width;
            encodingProfile.Video.FrameRate.Numerator = (uint)this.mProject.FPS;
            encodingProfile.Video.FrameRate.Denominator = 1;
            
            // The bitrate is likewise replaced with one derived from the longer side of the output
            // size.
            var bit_rate = CalculateBitrate(this.size);
            encodingProfile.Video.Bitrate = bit_rate;
            
            DLog.Debug(
                $"Encoding profile: {movieFormat} {size.Width}x{size.Height} @ {mProject.FPS} fps, {bit_rate} bps, {encodingProfile.Video.Subtype}");
            
            var videoFileName = "video";
            // For example, MP4 yields "video.mp4" and WMV yields "video.wmv".
            String videoOutFileName = String.Format("{0}.{1}", 
                videoFileName, this.GetFileExtensionForMovieFormat(this.movieFormat));
            StorageFile videoOutFile= await renderCache.CreateFileAsync(
                videoOutFileName, CreationCollisionOption.ReplaceExisting);
            
            DLog.Debug("Video file created: " + videoOutFile.Path);
            // Builds one image clip per frame; frames that failed to render are absent from it.
            var ex = await this.InternalExportProjectWithExportType(mProject, ct);
            ct.ThrowIfCancellationRequested();

            CANotificationManager.PostNotification(this, "NotificationDidUpdateProgress", new Dictionary<string, object> {
                { "message", "Creating video" }
            });

            // save to file
            DLog.Debug("Prepare RenderToFileAsync for video." + encodingProfile?.ToString() + " | " + trimming.ToString() + " | " + ex?.ToString());
            this.asyncRenderOperation = ex.RenderToFileAsync(videoOutFile, trimming, encodingProfile);
            // The handler is attached to the operation object just returned, so progress reports
            // from this encode drive UpdateProgress.
            this.asyncRenderOperation.Progress = progressHandler;
            DLog.Debug("Start RenderToFileAsync for video.");
            await this.asyncRenderOperation;
            DLog.Debug("Finish rendering video.");
            this.currentTaskInfo = "Finish rendering video.";
            // A zero-byte video means the encoder produced nothing for this profile, which is
            // reported the same way as an empty audio file.
            basicProperties = await videoOutFile.GetBasicPropertiesAsync();
            if (basicProperties.Size == 0)
            {
                throw new Exception(CALocalize.LocalizedString("The device does not support the selected format. Please choose a different format and try again."));
            }
            ct.ThrowIfCancellationRequested();
            // Runs after the await, so an operation that finished in any state other than
            // Completed becomes an exception here.
            this.checkStatus();
            
            // Mix audio and video
            CANotificationManager.PostNotification(this, "NotificationDidUpdateProgress", new Dictionary<string, object> {
                { "message", "Muxing video and audio" }
            });
            DLog.Debug("Start muxing video.");
            this.currentTaskInfo = "Start muxing video.";
            var muxedFileName = "muxed." + this.GetFileExtensionForMovieFormat(this.movieFormat);
            StorageFile muxedOutFile = await renderCache.CreateFileAsync(muxedFileName, CreationCollisionOption.ReplaceExisting);
            DLog.Debug("Muxed file created: " + muxedOutFile.Path);

            // The silent video is re-read as a single clip, and the WAV is attached as background
            // audio.
            var mixedMovie = await this.MergeVideoAudioAsync(videoOutFile, audioOutFile);
            DLog.Debug("Prepare RenderToFileAsync for muxed." + encodingProfile?.ToString() + " | " + trimming.ToString()+" | "+mixedMovie?.ToString());
            // The same profile is reused, so the final file has the same dimensions, frame rate
            // and bitrate as the silent video.
            this.asyncRenderOperation = mixedMovie.RenderToFileAsync(muxedOutFile, trimming, encodingProfile);
            this.asyncRenderOperation.Progress = progressHandler;
            DLog.Debug("Start RenderToFileAsync for muxed.");
            await this.asyncRenderOperation;
            DLog.Debug("Finish muxing video.");
            this.currentTaskInfo = "Finish muxing video.";

            basicProperties = await muxedOutFile.GetBasicPropertiesAsync();
            if (basicProperties.Size == 0)
            {
                throw new Exception(CALocalize.LocalizedString("The device does not support the selected format. Please choose a different format and try again."));
            }
            this.checkStatus();
            
            return muxedOutFile.Path;
        }
        /// <summary>
        /// Returns a composition holding the whole video file as its only clip, with the audio file
        /// as its only background track.
        /// </summary>
        public async Task<MediaComposition> MergeVideoAudioAsync(StorageFile videoFile, StorageFile audioFile)
        {
            // Merge video and audio
            var composition = new MediaComposition();
            // add video
            DLog.Debug("Add video:" + videoFile.Path);
            var videoClip = await MediaClip.CreateFromFileAsync(videoFile);
            composition.Clips.Add(videoClip);
            // add audio
            DLog.Debug("Add audio:" + audioFile.Path);
            var backgroundAudioTrack = await BackgroundAudioTrack.CreateFromFileAsync(audioFile);
            composition.BackgroundAudioTracks.Add(backgroundAudioTrack);
            return composition;
        }
        
        /// <summary>
        /// Renders each frame of the expanded list to an image and wraps it in a clip of fixed
        /// duration, then lines the clips up in frame order.
        /// </summary>
        public async Task<MediaComposition> InternalExportProjectWithExportType(CAProject project, CancellationToken ct = default(CancellationToken))
        {
            // Hole die erweiterte Frame-Liste und bestimme die Anzahl der Frames
            CAFrameList mFrameList = project.GetFrameList();
            // The expanded list is the one the frame count, the task array and the progress
            // fraction are all based on.
            var frames = mFrameList.GetExpandedFrameListWithoutCaptureFrame();
            // Framedauer (hier als TimeSpan) berechnen
            TimeSpan frameDuration = TimeSpan.FromTicks((long)(10000000.0 / project.FPS));
            
            //Filter Project
            CABitmapFilter filter = null;
            if(mProject.Filter != null)
            {
                // With no project filter, filter stays null and is passed to the producer that
                // way.
                filter = CAFilterFactory.GetFilter(mProject.Filter);
            }
            
            // The producer is prepared once before any frame task starts, and all tasks share it.
            CARenderImageProducer imageProducer = new CARenderImageProducer(project, filter, this.isWatermark);
            await imageProducer.Prepare();

            // Initialisierung vor Task.WhenAll:
            Task<MediaClip>[] tasks = new Task<MediaClip>[frames.Count];
            // At most four frames render at once, fewer on machines with fewer cores: 8 cores give
            // 4, while 2 cores give 2.
            int maxConcurrent = Math.Min(4, Environment.ProcessorCount);
            SemaphoreSlim semaphore = new SemaphoreSlim(maxConcurrent);
            int completed = 0; // Atomarer Zähler für den Fortschritt

            // Definiere eine lokale Methode, um Frame i in einen MediaClip umzurechnen
            async Task<MediaClip> RenderAndCreateClip(int index)
            {
                // The wait comes before the try, so the finally block releases only a slot that
                // was actually acquired.
                await semaphore.WaitAsync();
                try    
                {
                    // Frage Cancel ab
                    ct.ThrowIfCancellationRequested();
                    
                    //  Rendern des Frames
                    var frame = frames[index];
                    // The index and total are passed along with the frame; a null result skips
                    // clip creation, and the task returns null.
                    var renderedImageFile = await imageProducer.GetRenderedImageFileForFrame(frame, this.size, index, frames.Count);
                    if (renderedImageFile != null)
                    {
                        DLog.Debug("CAMovieRenderer: Render frame "+index);
                        // Erzeuge einen sehr kurzen MediaClip
                        var clip = await MediaClip.CreateFromImageFileAsync(renderedImageFile, frameDuration);
                        return clip;
                    }
                }
                catch (Exception ex)
                {
                    // Every failure, including a cancellation raised inside this task, is logged
                    // and swallowed, yielding a null clip; cancellation is surfaced later by the
                    // token checks after Task.WhenAll.
                    DLog.Exception(ex);
                }
                finally
                {
                    semaphore.Release();

                    // Fortschritt zurückmelden
                    double progress = (double)Interlocked.Increment(ref completed) / frames.Count;
                    this.UpdateProgress(progress);
                }
                return null;
            }

            // Starte pro Frame i asynchron die Task, um sie parallel abzuarbeiten
            for (int i = 0; i < frames.Count; i++)
            {
                int index = i; // lokaler Index (Closure-Falle vermeiden)
                // Every task is started right away, and the semaphore alone limits how many of
                // them render at the same time.
                tasks[index] = RenderAndCreateClip(index);
            }

            // Warte, bis alle Frames verarbeitet sind
            MediaClip[] renderedClips = await Task.WhenAll(tasks);

            // Erstelle ein neues MediaComposition-Objekt, in dem die Clips
            // der Reihe nach angeordnet werden.
            MediaComposition composition = new MediaComposition();

            foreach (var clip in renderedClips)
            {
                ct.ThrowIfCancellationRequested();
                // A null clip is simply left out, so each failed frame makes the movie shorter by
                // one frame duration.
                if (clip != null)
                {
                    composition.Clips.Add(clip);
                }
            }
            return composition;
        }
        
        /// <summary>
        /// Picks a bitrate from the longer side of the output size, so portrait and landscape sizes
        /// of the same dimensions get the same rate.
        /// </summary>
        private uint CalculateBitrate(CASize size)
        {
            // Sizes whose longer side is at or below the 360p width keep this 1,000,000 bps
            // default, because that last test is strict.
            uint bit_rate = 1000000;
            uint size_max = (uint)Math.Max(size.Width, size.Height);
            if (size_max >= CAConstants.MOVIE_SIZE_4K().Width)
            {
                bit_rate = 35000000;
            } else if (size_max >= CAConstants.MOVIE_SIZE_2K().Width)
            {
                bit_rate = 10000000;
            } else if (size_max >= CAConstants.MOVIE_SIZE_1080p().Width)
            {
                bit_rate = 8000000;
            } else if (size_max >= CAConstants.MOVIE_SIZE_720p().Width)
            {
                bit_rate = 5000000;
            } else if (size_max > CAConstants.MOVIE_SIZE_360p().Width)
            {
                bit_rate = 2000000;
            }
            return bit_rate;
        }

        /// <summary>
        /// Only WMV and AVI get their own extensions; MP4, AV1, HEVC, VP9 and any other value all
        /// produce "mp4".
        /// </summary>
        private string GetFileExtensionForMovieFormat(CAMovieFormat movieFormat)
        {
            switch (movieFormat)
            {
                case CAMovieFormat.MP4:
                    return "mp4";
                case CAMovieFormat.AV1:
                    return "mp4";
                case CAMovieFormat.WMV:
                    return "wmv";
                case CAMovieFormat.HVEC:
                    return "mp4";
                case CAMovieFormat.VP9:
                    return "mp4";
                case CAMovieFormat.AVI:
                    return "avi";
                default:
                    return "mp4";
            }
        }
        
        /// <summary>
        /// Uses the same longer-side thresholds as CalculateBitrate to choose a preset quality.
        /// </summary>
        private VideoEncodingQuality GetVideoEncodingQualityFromSize(CASize size)
        {
            var resolution = (uint)Math.Max(size.Width, size.Height);
            // Determine encoding quality based on video resolution
            if (resolution >= CAConstants.MOVIE_SIZE_4K().Width)
            {
                return VideoEncodingQuality.Uhd2160p;
            }
            else if (resolution >= CAConstants.MOVIE_SIZE_2K().Width)
            {
                // 2K sizes share the 2160p preset with 4K.
                return VideoEncodingQuality.Uhd2160p;
            } 
            else if (resolution >= CAConstants.MOVIE_SIZE_1080p().Width)
            {
                return VideoEncodingQuality.HD1080p;
            }
            else if (resolution >= CAConstants.MOVIE_SIZE_720p().Width)
            {
                return VideoEncodingQuality.HD720p;
            }
            else if (resolution > CAConstants.MOVIE_SIZE_360p().Width)
            {
                return VideoEncodingQuality.Vga;
            }
            
            // Default for any other camera natives resolution
            return VideoEncodingQuality.HD1080p;
        }

        /// <summary>
        /// Builds the profile from the size-derived quality; ExportInternal afterwards overwrites
        /// its video dimensions, frame rate and bitrate.
        /// </summary>
        private MediaEncodingProfile GetMediaEncodingProfileForMovieFormat(CAMovieFormat movieFormat)
        {
            VideoEncodingQuality encodingQuality = GetVideoEncodingQualityFromSize(this.size);

            switch (movieFormat)
            {
                case CAMovieFormat.AV1:
                    var av1 = MediaEncodingProfile.CreateMp4(encodingQuality);
                    // AV1 keeps the MP4 container and swaps only the video subtype.
                    av1.Video.Subtype = "AV01"; // AV1
                    return av1;
                case CAMovieFormat.WMV:
                    // WMV doesn't support higher resolutions, downgrade to highest supported quality
                    if (encodingQuality == VideoEncodingQuality.Uhd2160p || encodingQuality == VideoEncodingQuality.Uhd4320p)
                    {
                        encodingQuality = VideoEncodingQuality.HD1080p;
                    }
                    DLog.Debug($"WMV profile for {this.size.Width}x{this.size.Height}, quality {encodingQuality}");
                    var wmv = MediaEncodingProfile.CreateWmv(encodingQuality);
                    return wmv;
                case CAMovieFormat.HVEC:
                    return MediaEncodingProfile.CreateHevc(encodingQuality);
                case CAMovieFormat.VP9:
                    // VP9, like AV1, is an MP4 profile with only the video subtype replaced.
                    var vp9 = MediaEncodingProfile.CreateMp4(encodingQuality);
                    vp9.Video.Subtype = "VP90"; // WebM
                    return vp9;
                case CAMovieFormat.AVI:
                    return MediaEncodingProfile.CreateAvi(encodingQuality);
                
                case CAMovieFormat.MP4:
                default:
                    return MediaEncodingProfile.CreateMp4(encodingQuality);
            }
        }
    }
}
