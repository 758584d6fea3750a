/*
 * Builds a short array of absolute sample amplitudes for drawing a WAV file's waveform.
 * GetFromWaveAudioFileAsync loads the header through CAAudioWAVFile and opens a reader at the
 * audio data. GetFromAudioDataFromStream then reads the bytes, and DownSample picks evenly spaced
 * 16-bit values. Any exception on that path is logged and becomes an empty array. Two private
 * helpers store and read such arrays as raw bytes in a "wavecache" folder, named by the audio
 * file's base name plus ".waveform".
 */
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage;

namespace Stop_Motion_Studio.FrameEditor.Audio
{
    class CAWaveformGenerator
    {
        private const string CACHEFOLDER_NAME = "wavecache";

        /// <summary>
        /// When framesInMs is above 0 the point count becomes Duration / framesInMs, so 10000 ms /
        /// 40 gives 250 points. A clip shorter than framesInMs gives 0, which makes the downsampler
        /// throw and the method return an empty array.
        /// </summary>
        public async Task<short[]> GetFromWaveAudioFileAsync(StorageFile audioFile, int numberOfSamples = 1000, int framesInMs = 0)
        {
            short[]? waveFileGainData = null;

            if (waveFileGainData != null)
            {
                DLog.Debug("Load waveform data from cache from file. [" + audioFile.Name + "]");
                return waveFileGainData;
            }

            DLog.Debug("Start generating waveform data for file. [" + audioFile.Name + "]");

            try
            {
                // Open audio stream
                CAAudioWAVFile wavFile = new CAAudioWAVFile();
                await wavFile.LoadAsync(audioFile);

                if (framesInMs > 0)
                {
                    numberOfSamples = wavFile.Duration / framesInMs;
                }
                // Get the PCM16 data from the file.
                using BinaryReader reader = await wavFile.GetReaderAsync(0);
                // The reader owns the file stream and disposes it when the method leaves.
                waveFileGainData = GetFromAudioDataFromStream(reader, wavFile.DataSize, numberOfSamples);

                DLog.Debug("End generating waveform data for file. [" + audioFile.Name + "]");

                return waveFileGainData;
            }
            catch (Exception e)
            {
                // Failures are logged rather than rethrown, so an empty result can mean either an
                // error or no audio.
                DLog.Error($"Failed to generate waveform for {audioFile.Name}: {e.Message}");
                return new short[0];
            }

        }

        /// <summary>
        ///  Check if the waveform gains are already calculated and have been cached to the device's filesystem.
        /// </summary>
        /// <param name="waveFile"></param>
        /// <returns></returns>
        private async Task<short[]?> LoadWaveGainDataFromCache(StorageFile waveFile)
        {
            StorageFolder cacheFolder = await CAFileManager.GetCacheFolderWithNameAsync(CACHEFOLDER_NAME);
            string waveformName = CAFileManager.GetBaseName(waveFile.Name) + ".waveform";
            // A missing or empty cache file yields null.
            if (File.Exists(Path.Combine(cacheFolder.Path, waveformName)))
            {
                StorageFile file = await cacheFolder.GetFileAsync(waveformName);
                byte[] bytes = File.ReadAllBytes(file.Path);
                if (bytes == null || bytes.Length == 0)
                {
                    return null;
                }
                // Each pair of bytes becomes one short in the machine's byte order, mirroring how
                // the save helper wrote them.
                short[] data = new short[bytes.Length / 2];
                Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);
                return data;
            }
            return null;

        }

        /// <summary>
        /// Saves waveform gains to the cache.
        /// </summary>
        /// <param name="waveFile"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private async Task SaveWaveGainDataToCache(StorageFile waveFile, short[] data)
        {
            try
            {
                var cacheFolder = await CAFileManager.GetCacheFolderWithNameAsync(CACHEFOLDER_NAME);
                string waveformName = CAFileManager.GetBaseName(waveFile.Name) + ".waveform";
                // ReplaceExisting overwrites an earlier entry with the same base name; errors are
                // logged and swallowed, so a failed save never reaches the caller.
                StorageFile file = await cacheFolder.CreateFileAsync(waveformName, CreationCollisionOption.ReplaceExisting);
                byte[] save = new byte[data.Length * 2];
                Buffer.BlockCopy(data, 0, save, 0, save.Length);
                await FileIO.WriteBytesAsync(file, save);
            }
            catch(Exception e)
            {
                DLog.Error("Could not save waveform cache: " + e.Message);
            }
        }

        /// <summary>
        /// Treats every two bytes as one 16-bit sample whatever channel count the header declared,
        /// so stereo left and right values are sampled alike. A null reader or a non-positive count
        /// throws, and empty data yields an empty array.
        /// </summary>
        private short[] GetFromAudioDataFromStream(BinaryReader reader, long dataLength, int numberOfSamples)
        {
            // Type defined as a WAV file with 1 channel at 16 bits per sample and 44,100 Hz.
            // This corresponds to the audio digital media type MFAudioFormat_PCM.
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));
            if (dataLength <= 0)
                return Array.Empty<short>();

            if (numberOfSamples <= 0)
                throw new ArgumentOutOfRangeException(nameof(numberOfSamples));

            // Two bytes per 16-bit mono sample
            long totalSamples = dataLength / 2;
            // The step spreads the points across all samples: 1,764,000 bytes hold 882,000
            // samples, so 1000 points give a step of 882.
            if (totalSamples == 0)
                return Array.Empty<short>();

            // Step size so we end at the last sample
            double step = (double)totalSamples / numberOfSamples;

            // If small enough, read all and downsample.
            if (dataLength <= 52_428_800)
            {
                // Up to 52,428,800 bytes (50 × 1024 × 1024) the whole data chunk is read at once;
                // if the file ends early, ReadBytes returns fewer bytes and the slice shrinks to
                // match.
                var allBytes = reader.ReadBytes((int)dataLength);
                ReadOnlySpan<short> src = System.Runtime.InteropServices.MemoryMarshal.Cast<byte, short>(allBytes);
                return DownSample(src.Slice(0, allBytes.Length / 2), step, numberOfSamples);
            }
            else
            {
                var start = reader.BaseStream.Position;
                // Above that size, reading stops after the last sample DownSample will touch. With
                // step 882 and 1000 points, floor(999 × 882) = 881118, so the last byte offset is
                // 1,762,236 and 1,762,238 bytes are read.
                long lastByteOffset = (long)(Math.Floor((numberOfSamples - 1) * step) * 2);
                long toRead = Math.Min(dataLength, lastByteOffset + 2);

                var buffer = new byte[toRead];
                var read = reader.BaseStream.Read(buffer, 0, (int)toRead);
                // Any shortfall throws, and the caller's catch turns it into an empty array.
                if (read < toRead)
                    throw new EndOfStreamException("Could not read the expected number of bytes.");

                ReadOnlySpan<short> src = System.Runtime.InteropServices.MemoryMarshal.Cast<byte, short>(buffer);
                return DownSample(src.Slice(0, buffer.Length / 2), step, numberOfSamples);
            }



        }

        /// <summary>
        /// Slot i takes the absolute value of the sample at floor(i × step); slots whose index
        /// falls past the source keep their default 0.
        /// </summary>
        private static short[] DownSample(ReadOnlySpan<short> src, double step, int targetCount)
        {
            var outBuf = new short[targetCount];
            for (int i = 0; i < targetCount; i++)
            {
                long sIndex = (long)Math.Floor(i * step);
                if (sIndex >= src.Length) break;
                int v = src[(int)sIndex];
                // abs with clamp to avoid overflow for -32768
                outBuf[i] = SafeAbs(v);
            }
            return outBuf;
        }

        private static short SafeAbs(int v)
        {
            // Math.Abs(-32768) is 32768, which would wrap back to -32768 when cast to short, so it
            // is clamped to 32767.
            if (v == short.MinValue) return short.MaxValue; // clamp abs(-32768)
            return (short)Math.Abs(v);
        }

    }

}
