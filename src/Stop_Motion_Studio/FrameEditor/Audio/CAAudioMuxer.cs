/*
 * Mixes every audio clip placed on the project's frames into one 16-bit stereo 44.1 kHz PCM WAV
 * file. PrepareForProject and SetOutputFile must be called before MuxAudioAsync. MuxAudioAsync
 * first asks PrepareAudio for the clips and their start times. PrepareWaveAudioAsync then makes
 * sure each clip has a cached wave file, with effects rendered. The mix loop works in 200 ms
 * buffers: it opens a clip's stream once its start time is reached, adds gain-scaled samples into
 * a 64-bit fixed-point buffer, clamps the sum and writes it. OpenStreamFromClip fills the header
 * and data caches during the loop, and they are cleared once the mix finishes without throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using Stop_Motion_Studio.FrameEditor;
using Stop_Motion_Studio.FrameEditor.Audio.Filter;
using Stop_Motion_Studio.Util;
using StopMotionStudio.FrameEditor;
using StopMotionStudio.Util;
using Windows.ApplicationModel.Background;
using Windows.Storage;

namespace Stop_Motion_Studio.FrameEditor.Audio
{
    class CAAudioMuxer
    {
        private const int GlobalSampleRate = 44100;
        private const int GlobalChannels = 2;
        private const int GlobalBits = 16;
        private const int GlobalTypeSize = 2;
        /// <summary>
        /// Each output frame is one 16-bit sample per channel, so 2 * 2 = 4 bytes.
        /// </summary>
        private const int BytesPerFrame = GlobalChannels * GlobalTypeSize;

        private StorageFile mOutputFile = null;
        private CAProject mProject = null;
        /// <summary>
        /// When false, MuxAudioAsync adds 70,000 ms to the project duration, so the output runs on
        /// past the end of the movie.
        /// </summary>
        public bool isClipToMovieLength = false;

        public void PrepareForProject(CAProject project)
        {
            this.mProject = project;
        }

        public void SetOutputFile(StorageFile outputFile)
        {
            this.mOutputFile = outputFile;
        }

        /// <summary>
        /// Walks the expanded frame list and takes the first frame that carries each clip as that
        /// clip's start. It writes the start time back onto the clip as TimeIndexInAudioTrack. A
        /// clip already in the list is skipped, so a clip shared by many frames is placed once.
        /// </summary>
        private List<CAAudioClip> PrepareAudio()
        {
            List<CAAudioClip> audioClips = new List<CAAudioClip>();

            int fps = mProject.FPS;
            List<CAFrame> frameList = this.mProject.GetFrameList().GetExpandedFrameList();
            for (int i = 0; i < frameList.Count; i++)
            {
                CAFrame frame = frameList[i];
                if (frame.Audio != null)
                {
                    CAAudioClip audio = frame.Audio;
                    if (!audioClips.Contains(audio))
                    {
                        // Example: at 12 fps, frame index 5 gives 1000 / 12 * 5 = 416.67, which
                        // rounds to 417 ms.
                        int time = (int)Math.Round((1000f / fps) * i);
                        time = Math.Max(time, 0);

                        // Integer division floors to a multiple of 100 ms, so 417 becomes 400 and
                        // 1999 becomes 1900.
                        time = (time / 100) * 100; //round

                        audio.TimeIndexInAudioTrack = time;
                        audioClips.Add(audio);
                    }
                }
            }

            audioClips.Sort(new Comparison<CAAudioClip>((lhs, rhs) =>
            {
                return lhs.TimeIndexInAudioTrack > rhs.TimeIndexInAudioTrack ? 1 : 0;
            }));
            return audioClips;

        }


        /// <summary>
        /// Groups clips by source file so each file is converted once, with at most min(4,
        /// processor count) groups running at the same time. Each group gets its base wave, renders
        /// each distinct effect file once, then fills in Duration for clips that have none. Errors
        /// other than cancellation are logged per group and swallowed, so one bad file does not
        /// stop the others; the method returns true unless it is cancelled.
        /// </summary>
        private async Task<bool> PrepareWaveAudioAsync(List<CAAudioClip> audioClips, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            List<IGrouping<string, CAAudioClip>> fileGroups = audioClips.GroupBy(c => c.FileName).ToList();

            SemaphoreSlim semaphore = new SemaphoreSlim(Math.Min(4, Environment.ProcessorCount));

            // Select is lazy; the group tasks only start when Task.WhenAll enumerates them below.
            IEnumerable<Task> processingTasks = fileGroups.Select(async group =>
            {
                // Waiting happens before the try, so a cancellation during the wait throws without
                // reaching the finally and never releases a slot it did not take.
                await semaphore.WaitAsync(ct);

                try
                {
                    ct.ThrowIfCancellationRequested();

                    var firstClip = group.First();

                    StorageFile baseWav = await this.GetWaveFileforAudioClip(firstClip, ct);
                    if (baseWav == null)
                    {
                        // Returning here still runs the finally, so the semaphore slot is freed.
                        return;
                    }

                    // Grouping by rendered file name means clips with the same rendered output are
                    // filtered only once.
                    var effectGroups = group.Where(c => c.HasRenderedAudio)
                                            .GroupBy(c => c.FileNameForRenderedAudio);

                    foreach (var effectGroup in effectGroups)
                    {
                        await this.ApplyAudioEffectAsync(baseWav, effectGroup.First(), ct);
                    }

                    CAAudioWAVFile waveFile = new CAAudioWAVFile();
                    // Durations are read from the unprocessed base wave, not from a rendered file.
                    if (await waveFile.LoadAsync(baseWav))
                    {
                        foreach (var clip in group)
                        {
                            ct.ThrowIfCancellationRequested();
                            if (clip.Duration <= 0)
                            {
                                clip.Duration = waveFile.Duration;
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Rethrown so the general catch below does not swallow cancellation.
                    throw;
                }
                catch (Exception ex)
                {
                    DLog.Debug($"Error processing file group {group.Key}: {ex}");
                }
                finally
                {
                    // Releasing in finally frees the slot even when a group fails.
                    semaphore.Release();
                }
            });

            try
            {
                await Task.WhenAll(processingTasks);
            }
            catch (OperationCanceledException)
            {
                DLog.Debug("PrepareWaveAudioAsync was cancelled.");
                throw;
            }

            return true;
        }

        /// <summary>
        /// Returns the cached wave for the clip's source file if there is one. Otherwise it posts a
        /// progress message and converts the project file into a new cache file.
        /// </summary>
        private async Task<StorageFile> GetWaveFileforAudioClip(CAAudioClip audioClip, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();

            StorageFile cachedWaveFile = await CAAudioController.GetWaveFileFromCache(audioClip.FileName);
            if (cachedWaveFile != null)
            {
                return cachedWaveFile;
            }

            DLog.Debug("Start converting audio clip to wave file: " + audioClip.FileName);
            CANotificationManager.PostNotification(this, "NotificationDidUpdateProgress", new Dictionary<string, object>
            {
                ["message"] = "Preparing " + audioClip.Name
            });

            StorageFile audioFile = await this.mProject.GetFile(audioClip.FileName);

            StorageFile cachedWaveFile0 = await CAAudioController.CreateWaveFileInCache(audioClip.FileName);
            CAAudioImportTask importTask = new CAAudioImportTask(null);
            bool success = await importTask.WriteWAVAudioTrack(audioFile, cachedWaveFile0, ct);

            DLog.Debug($"Audio clip converted to wave file: {audioClip.FileName} with result {success}");
            // When conversion reports failure, the new cache file is removed and no file is
            // returned.
            if (!success)
            {
                await cachedWaveFile0.DeleteAsync();
                return null;
            }
            return cachedWaveFile0;
        }

        private async Task<bool> ApplyAudioEffectsToClipsAsync(List<CAAudioClip> audioClips, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();

            foreach (CAAudioClip audioClip in audioClips)
            {
                ct.ThrowIfCancellationRequested();

                StorageFile cachedWaveFile = await CAAudioController.GetWaveFileFromCache(audioClip.FileName);
                if (cachedWaveFile == null)
                {
                    continue;
                }

                await this.ApplyAudioEffectAsync(cachedWaveFile, audioClip, ct);
            }

            return true;
        }

        /// <summary>
        /// Returns the given wave unchanged when the clip has no rendered audio. Otherwise it
        /// filters the wave into the cache file for FileNameForRenderedAudio and returns that file.
        /// If creating the rendered file returns null, a plain cache file with that name is used
        /// instead. The filter's success flag is only logged.
        /// </summary>
        private async Task<StorageFile> ApplyAudioEffectAsync(StorageFile waveFile, CAAudioClip audioClip, CancellationToken ct = default)
        {
            if (audioClip.HasRenderedAudio)
            {
                ct.ThrowIfCancellationRequested();

                StorageFile fileRendered = await CAAudioController.CreateRenderedWaveFileInCache(audioClip.FileNameForRenderedAudio);
                if (fileRendered == null)
                {
                    fileRendered = await CAAudioController.CreateWaveFileInCache(audioClip.FileNameForRenderedAudio);
                }

                DLog.Debug("Apply audio effect to clip: " + audioClip.FileName);
                CAAudioFilter filter = new CAAudioFilter();
                bool success = await filter.ApplyFilterAsync(waveFile, fileRendered, audioClip.Effect, (float)audioClip.Pitch, ct);
                DLog.Debug($"Audio effect applied to wave file: {audioClip.FileName} with result {success}");
                return fileRendered;
            }

            return waveFile;
        }

        /// <summary>
        /// Returns false when no output file is set, and true after the WAV has been written.
        /// </summary>
        public async Task<bool> MuxAudioAsync(CancellationToken ct = default)
        {
            if (this.mOutputFile == null)
            {
                return false;
            }
            ct.ThrowIfCancellationRequested();

            DLog.Debug("Start muxing audio.");
            CANotificationManager.PostNotification(this, "NotificationDidUpdateProgress", new Dictionary<string, object>
            {
                ["message"] = "Start muxing audio."
            });

            // The mix loop only ever checks the head of this list, so the clips must be in
            // ascending start order.
            List<CAAudioClip> audioClips = this.PrepareAudio().OrderBy(c => c.TimeIndexInAudioTrack).ToList();
            // Example: a 10,000 ms movie with isClipToMovieLength false gives 80,000 ms.
            int durationInMs = this.mProject.DurationInMiliseconds + (this.isClipToMovieLength?0: 70_000);
            // The long cast matters here: 44100 * 80,000 = 3,528,000,000, which overflows an int.
            // That gives 3,528,000 frames and a dataLength of 14,112,000 bytes.
            long totalFrames = (GlobalSampleRate * (long)durationInMs) / 1000;
            long dataLength = totalFrames * BytesPerFrame;

            DLog.Debug("Start PrepareWaveAudioAsync");
            await PrepareWaveAudioAsync(audioClips, ct);

            DLog.Debug("Start Applying audio effects");

            int frameSamples = 200;
            // 44100 * 200 / 1000 = 8820 frames per buffer, which is 35,280 bytes; mixBuffer holds
            // 17,640 interleaved samples.
            int framesPerBuffer = GlobalSampleRate * frameSamples / 1000;
            int bufferSizeBytes = framesPerBuffer * BytesPerFrame;

            long[] mixBuffer = new long[framesPerBuffer * GlobalChannels];
            byte[] clipReadBuffer = new byte[bufferSizeBytes];
            byte[] finalWriteBuffer = new byte[bufferSizeBytes];

            List<CAAudioPCMStream> activeStreams = new List<CAAudioPCMStream>();
            List<CAAudioPCMStream> finishedStreams = new List<CAAudioPCMStream>();

            int currentFrame = 0;
            var nextProgress = 0L;
            using (FileStream output = new FileStream(this.mOutputFile.Path, FileMode.Create, FileAccess.Write))
            {
                // The header is written before any samples, using the length computed up front.
                CAAudioWAVFile.WriteWaveHeader(output, dataLength, GlobalSampleRate, GlobalChannels, GlobalBits);

                try
                {
                while (currentFrame < totalFrames)
                {

                    // nextProgress starts at 0, so the first pass posts progress; after that it is
                    // posted at most about once per second of Stopwatch time.
                    if (Stopwatch.GetTimestamp() > nextProgress)
                    {
                        nextProgress = Stopwatch.GetTimestamp() + Stopwatch.Frequency;
                        double progress = currentFrame / (double)totalFrames;
                        CANotificationManager.PostNotification(this, "NotificationDidUpdateProgress", new Dictionary<string, object> { { "progress", progress } });
                    }

                    // Mixing adds with +=, so the buffer has to start at zero on every pass.
                    Array.Clear(mixBuffer, 0, mixBuffer.Length);
                    finishedStreams.Clear();

                    // Clips start only on buffer boundaries. For example, a clip at 100 ms is
                    // skipped by the 0 ms buffer and opens with the buffer at 200 ms.
                    double currentTimeMs = currentFrame * 1000.0 / GlobalSampleRate;

                    while (audioClips.Count > 0 && audioClips[0].TimeIndexInAudioTrack <= currentTimeMs)
                    {
                        CAAudioClip clip = audioClips[0];
                        audioClips.RemoveAt(0);

                        // If the stream is null (missing cache file, zero length or a load error),
                        // the clip has already been removed and is dropped.
                        CAAudioPCMStream newStream = await OpenStreamFromClip(clip, GlobalSampleRate, BytesPerFrame);
                        if (newStream != null)
                        {
                            // Example: 400 ms gives 17,640 frames. CalculateCurrentGain measures
                            // elapsed time from this frame, not from the buffer where the stream
                            // actually opened.
                            newStream.StartFrame = (long)(clip.TimeIndexInAudioTrack * (double)GlobalSampleRate / 1000.0);
                            // An End of -1 means the clip plays to the end of the wave.
                            newStream.TotalDurationMs = clip.End == -1 ? newStream.wavFileDuration - clip.Begin : clip.End - clip.Begin;
                            activeStreams.Add(newStream);
                        }
                    }

                    // Mixa le tracce attive
                    foreach (var stream in activeStreams)
                    {
                        // Near the end of a clip, the read is cut to the bytes left before
                        // endOffset, rounded down to whole frames. For example, 10 bytes left
                        // becomes 8.
                        int bytesToRead = bufferSizeBytes;
                        if (stream.endOffset > 0)
                        {
                            long remaining = stream.endOffset - stream.position;
                            if (remaining < bytesToRead) bytesToRead = (int)(remaining - (remaining % BytesPerFrame));
                        }

                        // A read that returns nothing marks the stream as finished below.
                        int bytesRead = (bytesToRead > 0) ? stream.inputStream.Read(clipReadBuffer, 0, bytesToRead) : 0;
                        // samplesRead counts stereo frames of 4 bytes each, not single samples.
                        int samplesRead = bytesRead / GlobalChannels / GlobalTypeSize;

                        if (samplesRead <= 0)
                        {
                            finishedStreams.Add(stream);
                            continue;
                        }

                        // Gain is held in 16.16 fixed point, so 1.0 becomes 65536. It is computed
                        // at both ends of this read and ramped linearly between them.
                        int startGainScaled = (int)(CalculateCurrentGain(stream, currentFrame, GlobalSampleRate) * 65536.0f);
                        int endGainScaled = (int)(CalculateCurrentGain(stream, currentFrame + samplesRead, GlobalSampleRate) * 65536.0f);
                        // Integer division truncates toward zero. For example, a fade from 65536
                        // to 0 over 8820 frames gives -65536 / 8820 = -7.43, which becomes -7.
                        int gainStep = (endGainScaled - startGainScaled) / samplesRead;

                        int currentGainScaled = startGainScaled;

                        for (int s = 0; s < samplesRead; s++)
                        {
                            for (int ch = 0; ch < GlobalChannels; ch++)
                            {
                                int globalIndex = (s * GlobalChannels) + ch;
                                int bIndex = globalIndex * GlobalTypeSize;

                                // Rebuilds a little-endian signed 16-bit sample; the short cast
                                // restores its sign.
                                short sample = (short)(clipReadBuffer[bIndex] | (clipReadBuffer[bIndex + 1] << 8));
                                // The long accumulator keeps sample times gain, summed over many
                                // streams, from overflowing.
                                mixBuffer[globalIndex] += (long)sample * currentGainScaled;
                            }
                            currentGainScaled += gainStep;
                        }

                        // position counts bytes read since the clip's Begin offset and is compared
                        // against endOffset.
                        stream.position += bytesRead;

                        // A stream with endOffset 0 ends only when a read comes back empty.
                        if (stream.endOffset > 0 && stream.position >= stream.endOffset)
                        {
                            finishedStreams.Add(stream);
                        }
                    }

                    // Cleanup degli stream finiti
                    foreach (var stream in finishedStreams)
                    {
                        // Streams are removed after the loop over activeStreams, because changing
                        // a list while enumerating it throws.
                        stream.inputStream.Dispose();
                        activeStreams.Remove(stream);
                    }

                    // Clipping e scrittura
                    for (int i = 0; i < mixBuffer.Length; i++)
                    {
                        // Shifting right by 16 undoes the fixed-point gain scale. Clamping then
                        // keeps loud sums from wrapping around into the opposite sign.
                        long mix = mixBuffer[i] >> 16;
                        if (mix > short.MaxValue) mix = short.MaxValue;
                        else if (mix < short.MinValue) mix = short.MinValue;

                        short peak = (short)mix;

                        int bIndex = i * GlobalTypeSize;
                        // The sample is written back little-endian, low byte first.
                        finalWriteBuffer[bIndex] = (byte)(peak & 0xFF);
                        finalWriteBuffer[bIndex + 1] = (byte)((peak >> 8) & 0xFF);
                    }

                    output.Write(finalWriteBuffer, 0, finalWriteBuffer.Length);
                    currentFrame += framesPerBuffer;
                }
                }
                finally
                {
                    // Disposes streams that are still open when the loop ends or throws.
                    foreach (var stream in activeStreams)
                    {
                        stream.inputStream.Dispose();
                    }
                    activeStreams.Clear();
                }
            }

            // Clearing the caches makes the next mux reload the files from disk.
            _headerCache.Clear();
            _dataCache.Clear();

            DLog.Debug("End muxing audio.");

            return true;
        }

        /// <summary>
        /// Both caches are keyed by the rendered file name when the clip has rendered audio, and by
        /// the source name otherwise. The header cache holds loaded WAV files; the data cache holds
        /// the full sample data of short files.
        /// </summary>
        private Dictionary<string, CAAudioWAVFile> _headerCache = new Dictionary<string, CAAudioWAVFile>();
        private Dictionary<string, byte[]> _dataCache = new Dictionary<string, byte[]>();
        /// <summary>
        /// Holds one clip's reading state while it is being mixed.
        /// </summary>
        private class CAAudioPCMStream
        {
            public BinaryReader inputStream;
            public float volume;
            /// <summary>
            /// endOffset is the clip's length in bytes; position is the number of bytes consumed so
            /// far.
            /// </summary>
            public int endOffset;
            public int position;
            public long StartFrame { get; internal set; }
            public int TotalDurationMs { get; internal set; }
            public int wavFileDuration;
            public CAAudioClip audioClip;
        }

        /// <summary>
        /// Multiplies the clip volume by a fade-in ramp over the first FadeIn ms and a fade-out
        /// ramp over the last FadeOut ms of TotalDurationMs. Example: at volume 1 with FadeIn 500
        /// and 250 ms elapsed, the gain is 0.5. With a 2000 ms clip, FadeOut 400 and 1900 ms
        /// elapsed, the fade-out factor is 100 / 400 = 0.25. When both ramps apply, their factors
        /// multiply.
        /// </summary>
        private float CalculateCurrentGain(CAAudioPCMStream stream, long globalFrame, int sampleRate)
        {
            var clip = stream.audioClip;

            // Calcola in millisecondi quanto tempo è passato DA QUANDO È INIZIATO MATEMATICAMENTE IL CLIP
            double elapsedMs = (globalFrame - stream.StartFrame) * 1000.0 / sampleRate;

            float currentGain = (float)clip.Volume;

            // Gestione Fade-In (l'inizio delle attività del brano)
            double fadeInDuration = clip.FadeIn;
            if (fadeInDuration > 0 && elapsedMs < fadeInDuration)
            {
                currentGain *= (float)(elapsedMs / fadeInDuration);
            }

            // Gestione Fade-Out (la fine delle attività)
            double fadeOutDuration = clip.FadeOut;
            double totalClipDurationMs = stream.TotalDurationMs;

            if (fadeOutDuration > 0 && elapsedMs > (totalClipDurationMs - fadeOutDuration))
            {
                double timeRemaining = totalClipDurationMs - elapsedMs;
                currentGain *= (float)(timeRemaining / fadeOutDuration);
            }

            // Past the clip's end, the time left goes negative; clamping turns that into silence.
            return currentGain < 0f ? 0f : currentGain;
        }

        private float XalculateCurrentGain(CAAudioPCMStream stream, long globalFrame, int sampleRate)
        {
            var clip = stream.audioClip;
            // Calcola il tempo trascorso (in millisecondi) da quando è iniziato questo clip
            double clipStartTimeMs = (double)clip.TimeIndexInAudioTrack * sampleRate / 1000.0;
            double elapsedMs = (globalFrame - clipStartTimeMs) * 1000.0 / sampleRate;

            var totalClipDurationMs = clip.End == -1 ? stream.wavFileDuration - clip.Begin : clip.End - clip.Begin;
            float currentGain = (float)clip.Volume;

            // Applica Fade-In
            if (clip.FadeIn > 0 && elapsedMs < clip.FadeIn)
            {
                float fadeInMultiplier = (float)(elapsedMs / clip.FadeIn);
                currentGain *= Math.Max(0f, fadeInMultiplier);
            }

            // Applica Fade-Out
            if (clip.FadeOut > 0 && elapsedMs > (totalClipDurationMs - clip.FadeOut))
            {
                float timeLeft = (float)((totalClipDurationMs - elapsedMs) / clip.FadeOut);
                currentGain *= Math.Max(0f, timeLeft);
            }

            return Math.Max(0f, currentGain);
        }

        /// <summary>
        /// Uses the rendered wave when the clip has one, falling back to the source wave. Each
        /// header is loaded once per cache key. Files under 10,000 ms are read fully into memory,
        /// and each clip gets its own MemoryStream over the shared bytes; longer files are read
        /// through GetReaderAsync from clip.Begin. Returns null when no file is found, loading
        /// fails, the length is zero or less, or any exception occurs (it is logged).
        /// </summary>
        private async Task<CAAudioPCMStream> OpenStreamFromClip(CAAudioClip clip, int globalSampleRate, int bytesPerFrame)
        {
            try
            {
                string cacheKey = clip.HasRenderedAudio ? clip.FileNameForRenderedAudio : clip.FileName;

                if(!_headerCache.ContainsKey(cacheKey))
                {
                    var storageFile = (clip.HasRenderedAudio ? await CAAudioController.GetRenderedWaveFileFromCache(clip.FileNameForRenderedAudio) : null) ??
                        await CAAudioController.GetWaveFileFromCache(clip.FileName);
                    if (storageFile == null) return null;

                    CAAudioWAVFile audioWavFile = new CAAudioWAVFile();

                    if (!await audioWavFile.LoadAsync(storageFile)) return null;
                    _headerCache[cacheKey] = audioWavFile;
                }
                var wavFile = _headerCache[cacheKey];
                CAAudioPCMStream pcmStream = new CAAudioPCMStream();
                pcmStream.audioClip = clip;
                pcmStream.volume = (float)clip.Volume;
                pcmStream.wavFileDuration = wavFile.Duration;
                // Utilizziamo il BinaryReader dell'audio genitore dando il begin
                if (wavFile.Duration < 10000) // meno di 10 secondi
                {
                    if(!_dataCache.ContainsKey(cacheKey))
                    {
                        using(var reader = await wavFile.GetReaderAsync(0))
                        {
                            _dataCache[cacheKey] = reader.ReadBytes(wavFile.DataSize);
                        }
                    }
                    var dataCache = _dataCache[cacheKey];
                    var memoryStream = new MemoryStream(dataCache);
                    // Clamping the seek means a Begin past the end of the data gives empty reads,
                    // so the stream finishes on its first read.
                    memoryStream.Seek(Math.Min(wavFile.GetDataOffsetForMs(clip.Begin), memoryStream.Length), SeekOrigin.Begin);
                    pcmStream.inputStream = new BinaryReader(memoryStream);
                }
                else
                {
                    pcmStream.inputStream = await wavFile.GetReaderAsync(clip.Begin);
                }
                

                // Example: Begin 500, End -1 and a 3000 ms file give 2500 ms.
                int lenMs = clip.End == -1 ? wavFile.Duration - clip.Begin : clip.End - clip.Begin;
                if (lenMs <= 0) return null;

                // Example: 44100 * 2.5 * 4 = 441,000 bytes.
                pcmStream.endOffset = (int)(globalSampleRate * (lenMs / 1000.0) * bytesPerFrame);
                pcmStream.position = 0;
                return pcmStream;
            }
            catch (Exception ex)
            {
                DLog.Exception(ex);
                return null;
            }
        }
    }
}
