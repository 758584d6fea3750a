/*
 * Runs the audio effect pipeline and also serves as the base class of the per-sample filters.
 * ApplyFilterAsync reads a WAV file's whole data chunk and splits it, as interleaved 16-bit
 * stereo, into two float arrays. Each array goes through its own filter chain chosen by effect
 * number, and the result is converted back and written as 44100 Hz 16-bit stereo. Subclasses
 * override Next, and Process feeds every sample through Next in order, writing results back into
 * the same array. Effect 20 skips the float path and reverses whole 4-byte frames instead.
 */
using calvirix.stopmotionstudio.log;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;


namespace Stop_Motion_Studio.FrameEditor.Audio.Filter
{
    class CAAudioFilter
    {
        protected int maxSampleLength = 79200000;

        /// <summary>
        /// Receives whole percentages as this instance's Process advances.
        /// </summary>
        public Action<int>? UpdateProgressListener = null;

        public async Task<bool> ApplyFilterAsync(StorageFile inFile, StorageFile outFile, int effect, double pitch, CancellationToken ct = default)
        {
            var sw = Stopwatch.StartNew();
            // Effect 20 goes straight to the byte-level reverse; pitch and ct play no part there,
            // and only the filter path logs its elapsed time.
            if (effect == 20)
            {
                return await Reverse(inFile, outFile);
            }
            else
            {
                bool result = await ApplyFilter(inFile, effect, (float)pitch, outFile, ct);
                sw.Stop();
                DLog.Debug($"Filter took {sw.Elapsed.TotalMilliseconds:F2} ms");
                return result;
            }
        }

        /// <summary>
        /// Reverses a little endian byte buffer in place
        /// </summary>
        /// <param name="buffer"></param>
        private void ReverseByteBuffer(byte[] buffer)
        {
            // Frames are swapped from both ends toward the middle, so frame order reverses while
            // each frame keeps its left and right bytes in order. With 12 bytes, the first pass
            // swaps frames 0 and 2, then both indexes meet at byte 4 and the middle frame stays.
            const int bytesPerSample = 4;
            for (var i = 0; i < buffer.Length / 2; i += bytesPerSample)
            {
                int l2rSample = i;
                int r2lSample = buffer.Length - bytesPerSample - i;
                if (r2lSample <= l2rSample)
                {
                    // We've reached halfway
                    break;
                }
                byte leftByte0 = buffer[l2rSample];
                byte leftByte1 = buffer[l2rSample + 1];
                byte leftByte2 = buffer[l2rSample + 2];
                byte leftByte3 = buffer[l2rSample + 3];

                buffer[l2rSample] = buffer[r2lSample];
                buffer[l2rSample + 1] = buffer[r2lSample + 1];
                buffer[l2rSample + 2] = buffer[r2lSample + 2];
                buffer[l2rSample + 3] = buffer[r2lSample + 3];

                buffer[r2lSample] = leftByte0;
                buffer[r2lSample + 1] = leftByte1;
                buffer[r2lSample + 2] = leftByte2;
                buffer[r2lSample + 3] = leftByte3;
            }
        }

        /// <summary>
        /// The fixed 4-byte frame and the fixed stereo output header assume 16-bit stereo input;
        /// load and read failures propagate, otherwise the result is true.
        /// </summary>
        private async Task<bool> Reverse(StorageFile wavFile, StorageFile outFile, CancellationToken ct = default)
        {
            CAAudioWAVFile wavFileP = new CAAudioWAVFile();
            await wavFileP.LoadAsync(wavFile);
            // Get the PCM16 data from the file.
            using BinaryReader reader = await wavFileP.GetReaderAsync();
            byte[] pcmData = reader.ReadBytes(wavFileP.DataSize);
            ReverseByteBuffer(pcmData);
            CAAudioWAVFile saveFile = new CAAudioWAVFile();
            await saveFile.SaveWAVFileAsync(outFile, pcmData, ct);


            return true;

        }


        /// <summary>
        /// Splits interleaved little-endian 16-bit stereo into two arrays scaled into [-1, 1); the
        /// bytes of a trailing incomplete frame are ignored.
        /// </summary>
        private (float[] left, float[] right) ConvertToStereoFloat(byte[] pcmData)
        {
            int sampleCount = pcmData.Length / 4; // 2 bytes left + 2 bytes right per sample
            var left = new float[sampleCount];
            var right = new float[sampleCount];

            float scale = 1f / 32768f;

            for (int i = 0; i < sampleCount; i++)
            {
                int offset = i * 4;
                // The high byte shifted left is combined with the low byte, and the short cast
                // restores the sign: 0x00, 0x80 gives -32768, which is -1.0, and 0xFF, 0x7F gives
                // 32767, about 0.99997.
                short l = (short)(pcmData[offset + 1] << 8 | (pcmData[offset + 0] & 0xFF));
                left[i] = l * scale;

                short r = (short)(pcmData[offset + 3] << 8 | (pcmData[offset + 2] & 0xFF));
                right[i] = r * scale;
            }

            return (left, right);
        }

        /// <summary>
        /// Scales by 32767 and clamps before casting, so values pushed past ±1 by gain or reverb
        /// saturate instead of wrapping; the output length follows the left array.
        /// </summary>
        private byte[] ConvertToByteStereo(float[] left, float[] right)
        {
            var bytes = new byte[left.Length * 4]; // 2 bytes per sample per channel

            for (int i = 0; i < left.Length; i++)
            {
                short l = (short)Math.Clamp(left[i] * 32767f, short.MinValue, short.MaxValue);
                bytes[i * 4 + 0] = (byte)(l & 0xFF);
                bytes[i * 4 + 1] = (byte)((l >> 8) & 0xFF);

                short r = (short)Math.Clamp(right[i] * 32767f, short.MinValue, short.MaxValue);
                bytes[i * 4 + 2] = (byte)(r & 0xFF);
                bytes[i * 4 + 3] = (byte)((r >> 8) & 0xFF);
            }

            return bytes;
        }


        /// <summary>
        /// Writes modified audio data based on an sound effect to a specified wave file output stream.
        /// It takes in input the wav file to be applied with an audio effect and writes
        /// transformed samples to an specified ouput stream. The output can then be saved to disk.
        /// </summary>
        private async Task<bool> ApplyFilter(StorageFile wavFile, int effect, float pitch, StorageFile outFile, CancellationToken ct = default)
        {

            // Cancellation is checked before each costly stage: loading, reading, every filter,
            // and the final write.
            ct.ThrowIfCancellationRequested();

            CAAudioWAVFile wavFileP = new CAAudioWAVFile();
            bool isLoaded = await wavFileP.LoadAsync(wavFile);

            ct.ThrowIfCancellationRequested();

            // Get the PCM16 data from the file.
            using BinaryReader reader = await wavFileP.GetReaderAsync();
            byte[] pcmData = reader.ReadBytes(wavFileP.DataSize);

            // Convert PCM16 values to floating point.
            var (left, right) = ConvertToStereoFloat(pcmData);

            var leftSide = left;
            var rightSide = right;

            // Each channel gets its own filter instances because filters keep running state
            // between samples, which must not carry from the left channel into the right.
            var leftFilters = GetFilterChainForEffect(effect);
            var rightFilters = GetFilterChainForEffect(effect);
            if (Math.Abs(pitch) > 100)
            {
                // A shift factor is appended after the effect's own filters: pitch 400 gives 400 /
                // 2000 + 1 = 1.2, and pitch -200 gives 0.9. Values within ±100 add no shift.
                float newPitchShift = pitch / 2000f + 1f;
                leftFilters.Add(new CAAudioPitchShiftFilter(newPitchShift));
                rightFilters.Add(new CAAudioPitchShiftFilter(newPitchShift));
            }

            // Filters run in list order, each taking the previous filter's output array.
            foreach (var f in leftFilters)
            {
                ct.ThrowIfCancellationRequested();
                leftSide = f.Process(leftSide, ct);
            }

            foreach (var f in rightFilters)
            {
                ct.ThrowIfCancellationRequested();
                rightSide = f.Process(rightSide, ct);
            }

            ct.ThrowIfCancellationRequested();

            // Convert back from float to PCM16.
            CAAudioWAVFile savedFile = new CAAudioWAVFile();
            byte[] effectApplied = ConvertToByteStereo(leftSide, rightSide);
            await savedFile.SaveWAVFileAsync(outFile, effectApplied, ct);

            // LoadAsync throws rather than returning false, so a completed run returns true.
            return isLoaded;
        }

        /// <summary>
        /// Processes a single input sample.
        /// </summary>
        /// <param name="lInSample">Signal of the input audio sample.</param>
        /// <returns>Modified audio samples.</returns>
        protected virtual float Next(float lInSample)
        {
            // The default passes samples unchanged, so a plain CAAudioFilter in a chain leaves the
            // audio as it is.
            return lInSample;
        }

        /// <summary>
        /// Works in place and returns the same array. Progress is reported at every tenth of the
        /// length, so 1000 samples give a step of 100 and reports of 0, 10, … 90, never 100. Arrays
        /// shorter than 10 would give a step of 0, which is reset to 1 so the modulo never divides
        /// by zero.
        /// </summary>
        protected virtual float[] Process(float[] inputBuffer, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();

            int progressStep = inputBuffer.Length / 10;
            if (progressStep == 0) progressStep = 1;

            for (int i = 0; i < inputBuffer.Length; i++)
            {
                float sample = inputBuffer[i];
                sample = Next(sample);
                inputBuffer[i] = sample;

                // Only report progress at intervals to avoid UI spam
                if (i % progressStep == 0)
                {
                    // Cancellation is checked only at these progress points, so the loop reacts
                    // within one tenth of the buffer.
                    ct.ThrowIfCancellationRequested();
                    float progress = (float)i / inputBuffer.Length;
                    UpdateProgress((int)(progress * 100));
                }
            }
            return inputBuffer;
        }

        /// <summary>
        /// Builds a new list of new filter instances on every call. A number without a case gives
        /// an empty list, leaving only the float conversion and any pitch shift. ApplyFilterAsync
        /// routes 20 to Reverse before this method is reached.
        /// </summary>
        private List<CAAudioFilter> GetFilterChainForEffect(int effect)
        {
            List<CAAudioFilter> toReturn = new List<CAAudioFilter>();

            switch (effect)
            {
                case 1: // Weltraum
                    toReturn.Add(new CAAudioPitchShiftFilter(0.9f));
                    toReturn.Add(new CAAudioReverbFilter(0.25f, 1000));
                    toReturn.Add(new CAAudioReverbFilter(0.25f, 1000));
                    toReturn.Add(new CAAudioReverbFilter(0.25f, 1000));
                    toReturn.Add(new CAAudioPhaseFilter(1000));
                    break;
                case 2: // Kaputt
                    toReturn.Add(new CAAudioNoiseFilter(0.025f));
                    toReturn.Add(new CAAudioDistortFilter(0.15f));
                    break;
                case 3: // Auf den Mond
                    toReturn.Add(new CAAudioReverbFilter(0.25f, 2000));
                    toReturn.Add(new CAAudioGainFilter(5f));
                    toReturn.Add(new CAAudioNoiseFilter(0.05f));
                    break;
                case 4: // Geisterhaus
                    toReturn.Add(new CAAudioReverbFilter(0.25f, 1000));
                    toReturn.Add(new CAAudioReverbFilter(0.25f, 5000));
                    toReturn.Add(new CAAudioReverbFilter(0.25f, 10000));
                    break;
                case 5: // Vampir
                    toReturn.Add(new CAAudioReverbFilter(0.25f, 1000));
                    toReturn.Add(new CAAudioReverbFilter(0.85f, 100));
                    toReturn.Add(new CAAudioPhaseFilter(100));
                    toReturn.Add(new CAAudioGainFilter(0.5f));
                    break;
                case 6: // Monster
                    toReturn.Add(new CAAudioPitchShiftFilter(1.15f));
                    toReturn.Add(new CAAudioPhaseFilter(10));
                    toReturn.Add(new CAAudioReverbFilter(0.1f, 2000));
                    toReturn.Add(new CAAudioReverbFilter(0.2f, 2000));
                    toReturn.Add(new CAAudioReverbFilter(0.3f, 2000));
                    toReturn.Add(new CAAudioLowPassFilter(0.7f));
                    break;
                case 7: // erst grosser Raum
                    toReturn.Add(new CAAudioReverbFilter(0.25f, 10000));
                    toReturn.Add(new CAAudioPhaseFilter(100));
                    break;
                case 8: // erst Flange
                    toReturn.Add(new CAAudioReverbFilter(0.5f, 1000));
                    toReturn.Add(new CAAudioPhaseFilter(500));
                    break;
                case 9: // erst Spinne + Echo
                    toReturn.Add(new CAAudioPitchShiftFilter(1.15f));
                    toReturn.Add(new CAAudioReverbFilter(0.25f, 1000));
                    toReturn.Add(new CAAudioPhaseFilter(100));
                    toReturn.Add(new CAAudioPhaseFilter(50));
                    toReturn.Add(new CAAudioLowPassFilter(0.7f));
                    break;
                case 10:
                    toReturn.Add(new CAAudioPitchShiftFilter(0.9f));
                    toReturn.Add(new CAAudioPhaseFilter(500));
                    toReturn.Add(new CAAudioReverbFilter(0.25f, 1000));
                    toReturn.Add(new CAAudioReverbFilter(0.25f, 5000));
                    toReturn.Add(new CAAudioReverbFilter(0.25f, 10000));
                    break;
                case 11: // erst warmify
                    toReturn.Add(new CAAudioWarmifyFilter(0.7f, 0.5f));
                    break;
                case 12: // erst vangogh
                    toReturn.Add(new CAAudioPhaseFilter(20));
                    toReturn.Add(new CAAudioReverbFilter(0.8f, 1000));
                    toReturn.Add(new CAAudioReverbFilter(0.25f, 2000));
                    break;
                case 13: // erst bubbles
                    toReturn.Add(new CAAudioPhaseFilter(10));
                    toReturn.Add(new CAAudioReverbFilter(0.1f, 2000));
                    toReturn.Add(new CAAudioReverbFilter(0.2f, 2000));
                    toReturn.Add(new CAAudioReverbFilter(0.3f, 2000));
                    break;
                case 14: // erst chipmunk
                    toReturn.Add(new CAAudioPitchShiftFilter(1.2f));
                    toReturn.Add(new CAAudioDistortFilter(0.025f));
                    toReturn.Add(new CAAudioGainFilter(10f));
                    break;
                case 15: // erst lofi
                    toReturn.Add(new CAAudioWarmifyFilter(0.75f, 0.1f));
                    toReturn.Add(new CAAudioGainFilter(0.1f));
                    break;
                case 16: // erst jitleyC
                    toReturn.Add(new CAAudioCutOutFilter(3, 250));
                    toReturn.Add(new CAAudioReverbFilter(0.001f, 100));
                    break;
                case 17: // erst werewolf
                    toReturn.Add(new CAAudioPhaseFilter(2500));
                    toReturn.Add(new CAAudioPhaseFilter(500));
                    toReturn.Add(new CAAudioPhaseFilter(50));
                    toReturn.Add(new CAAudioPitchShiftFilter(1.2f));
                    break;
                case 18: // erst telephone
                    toReturn.Add(new CAAudioReverbFilter(0.7f, 10000));
                    break;
                case 19: // erst stadium
                    toReturn.Add(new CAAudioReverbFilter(0.8f, 1000));
                    break;
                case 20:
                    toReturn.Add(new CAAudioReverseFilter());
                    break;

                default: // no effect
                    break;
            }

            return toReturn;
        }

        /// <summary>
        /// With no listener set, the null-conditional call does nothing.
        /// </summary>
        protected void UpdateProgress(int progress)
        {
            this.UpdateProgressListener?.Invoke(progress);
        }




    }




}
