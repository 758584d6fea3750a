/*
 * Records from the audio capture device into memory as 16-bit stereo 44.1 kHz PCM WAV, then copies
 * the recording to a file or measures its most recent loudness. InitializeAsync must finish before
 * StartCapturingAudioAsync is called. IsRecording makes a second start, or a stop while idle, do
 * nothing. Each start creates a new in-memory stream and a cloned handle to it. SaveToFileAsync
 * and GetVolumeLevelAsync both read through that clone, so the last recording can still be read
 * after stopping, until the next start or Dispose.
 */
using System;
using System.Threading.Tasks;
using Windows.Media.Capture;
using Windows.Media.Core;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Windows.Storage.Streams;

using calvirix.stopmotionstudio.log;

namespace StopMotionStudio.FrameEditor
{
    public sealed class CAAudioRecorder : IDisposable
    {
        // Properties
        private MediaCapture _capture = new MediaCapture();
        private InMemoryRandomAccessStream _memoryStream;
        private IRandomAccessStream _stream;
        public bool IsRecording { get; private set; }

        // Methods
        public async Task InitializeAsync()
        {
            try
            {
                var settings = new MediaCaptureInitializationSettings
                {
                    StreamingCaptureMode = StreamingCaptureMode.Audio
                };
                // Failures are logged and then rethrown, so callers still see the exception.
                await _capture.InitializeAsync(settings);
                return;
            }
            catch (Exception exception)
            {
                DLog.Error("Failed to initialize audio capture: {0}", exception.Message);
                throw;
            }
        }

        public async Task StartCapturingAudioAsync()
        {
            if (IsRecording)
            {
                return;
            }
            try
            {
                var profile = MediaEncodingProfile.CreateWav(AudioEncodingQuality.Medium);
                // Sets the format to 44100 Hz, 2 channels and 16 bits, which GetVolumeLevelAsync
                // hard-codes when it sizes its window.
                profile.Audio = AudioEncodingProperties.CreatePcm(44100, 2, 16);

                _memoryStream = new InMemoryRandomAccessStream();
                // Capture writes into _memoryStream, while this clone, with its own position,
                // serves saving and level metering.
                _stream = _memoryStream.CloneStream();

                await _capture.StartRecordToStreamAsync(profile, _memoryStream);
                // IsRecording is set only after the start succeeds, so a failed start leaves it
                // false.
                IsRecording = true;
            }
            catch (Exception ex)
            {
                DLog.Error("CAAudioRecorder: Failed to start recording: {0}", ex.Message);
                IsRecording = false;
                throw;
            }
        }

        public async Task StopCapturingAudioAsync()
        {
            if (!IsRecording) return;
            try
            {
                // The finally block clears IsRecording even if stopping throws, so a later start
                // is not blocked.
                await _capture.StopRecordAsync();
            }
            finally
            {
                IsRecording = false;
            }
        }

        /// <summary>
        /// Copies the whole recorded stream from position zero into the file. It throws
        /// InvalidOperationException if no recording has been started.
        /// </summary>
        public async Task SaveToFileAsync(StorageFile recordFile)
        {
            if (_stream == null)
            {
                throw new InvalidOperationException("No recording data available to save.");
            }
            try
            {
                using (var outputStream = await recordFile.OpenAsync(FileAccessMode.ReadWrite))
                {
                    // Zurück zum Anfang des Streams
                    _stream.Seek(0);

                    // Stream in die Datei kopieren
                    await RandomAccessStream.CopyAsync(_stream, outputStream);

                    // Buffer leeren
                    await outputStream.FlushAsync();
                }
            }
            catch (Exception ex)
            {
                DLog.Error("Failed to save audio file: {0}", ex.Message);
                throw;
            }
        }

        public async Task<double> GetVolumeLevelAsync()
        {
            if (_stream == null || !_stream.CanRead || _stream.Size == 0)
            {
                return 0;
            }

            try
            {
                const int sampleRate = 44100;
                const int channels = 2;
                const int bytesPerSample = 2;
                const int frameSize = channels * bytesPerSample;
                const double windowSeconds = 0.1;

                // 44100 × 0.1 gives 4410 frames, and 4410 × 4 bytes gives a window of 17640 bytes.
                int samplesNeeded = (int)Math.Round(sampleRate * windowSeconds);
                int bytesNeeded = samplesNeeded * frameSize;

                long totalSize = (long)_stream.Size;
                if (bytesNeeded > totalSize)
                {
                    // A shorter stream is rounded down to whole frames, so 10003 bytes becomes
                    // 10000.
                    bytesNeeded = (int)(totalSize - (totalSize % frameSize));
                }

                if (bytesNeeded <= 0)
                {
                    return 0;
                }

                byte[] buffer = new byte[bytesNeeded];
                // The read starts bytesNeeded before the end, so only the newest audio is
                // measured.
                using (var inputStream = _stream.GetInputStreamAt((ulong)(totalSize - bytesNeeded)))
                using (var reader = new DataReader(inputStream))
                {
                    await reader.LoadAsync((uint)bytesNeeded);
                    reader.ReadBytes(buffer);
                }

                double sumSquares = 0;
                // Every 2 bytes are read as one signed 16-bit sample, and both channels are
                // treated alike when squares are summed.
                for (int i = 0; i < bytesNeeded; i += 2)
                {
                    short sample = BitConverter.ToInt16(buffer, i);
                    sumSquares += (double)sample * sample;
                }

                // Root mean square over all samples in the window, ranging from 0 for silence up
                // to 32768.
                return Math.Sqrt(sumSquares / (bytesNeeded / 2));
            }
            catch (Exception)
            {
                // Any read failure reports 0, the same as silence.
                return 0;
            }
        }

        /// <summary>
        /// The null-conditional calls let Dispose run on a recorder that never started recording.
        /// </summary>
        public void Dispose()
        {
            _memoryStream?.Dispose();
            _stream?.Dispose();
            _capture?.Dispose();
        }
    }
}
