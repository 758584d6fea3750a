using System;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using StopMotionStudio.Util;
using StopMotionStudio.FrameEditor;
using Windows.ApplicationModel.DataTransfer.DragDrop.Core;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Stop_Motion_Studio.FrameEditor;
using System.IO;
using System.Linq;
using Stop_Motion_Studio.FrameEditor.Audio;

namespace Stop_Motion_Studio.FrameEditor.Audio
{
    /// <summary>
    /// Supplies waveform peaks for a time range from the cached mixed track, with one sample about
    /// every 5 ms.
    /// </summary>
    public class CAAudioWaveDataProvider
    {
        private short[] mWaveformData; // dati originali dell'intero file, un elemento ogni 5ms circa
        private int mDurationinMS;     // durata totale in millisecondi
        
        /// <summary>
        /// Imposta i dati waveform (es. letti da file o generati)
        /// </summary>
        /// <param name="data">Array di short presi ogni 5ms circa</param>
        public void SetWaveformData(short[] data)
        {
            mWaveformData = data;
        }

        /// <summary>
        /// Restituisce i dati waveform tra due millisecondi.
        /// </summary>
        /// <param name="fromMS">Inizio in millisecondi</param>
        /// <param name="toMS">Fine in millisecondi</param>
        /// <returns>Array short dei campioni richiesti</returns>
        public short[] GetWaveformData(int fromMS, int toMS)
        {
            // Returns an empty array until UpdateWaveformData has loaded a track with a positive
            // duration.
            if (mWaveformData == null || mDurationinMS <= 0 || fromMS >= toMS)
                return Array.Empty<short>();

            // Clampa input
            fromMS = Math.Max(0, Math.Min(fromMS, mDurationinMS));
            toMS = Math.Max(0, Math.Min(toMS, mDurationinMS));

            if (fromMS >= toMS)
                return Array.Empty<short>();

            // Calcola percentuale in indice dell'array
            double scale = (double)mWaveformData.Length / mDurationinMS;

            // Usa Floor per inizio e Ceiling per fine, evita sforamenti
            int startIndex = (int)Math.Floor(fromMS * scale);
            int endIndex = (int)Math.Ceiling(toMS * scale);

            // The start index is capped at the last sample and the end index at the array length,
            // so Array.Copy stays within bounds.
            startIndex = Math.Max(0, Math.Min(startIndex, mWaveformData.Length - 1));
            endIndex = Math.Max(0, Math.Min(endIndex, mWaveformData.Length));

            int length = endIndex - startIndex;
            if (length <= 0) return Array.Empty<short>();

            short[] result = new short[length];
            Array.Copy(mWaveformData, startIndex, result, 0, length);

            return result;
        }

        /// <summary>
        /// Reloads the duration and waveform only when the cached audio.wav exists; otherwise the
        /// previous data is kept.
        /// </summary>
        public async Task UpdateWaveformData()
        {
            StorageFolder cacheFolder = await CAAudioController.GetAudioCacheFolder();
            string fileName = "audio.wav";
            if(File.Exists(Path.Combine(cacheFolder.Path, fileName)))
            {
                StorageFile file = await cacheFolder.GetFileAsync(fileName);
                mDurationinMS = (int)(await file.Properties.GetMusicPropertiesAsync()).Duration.TotalMilliseconds;
                var waveformData = new CAWaveformGenerator();
                // Samples the file from 0 ms in 5 ms steps.
                mWaveformData = await waveformData.GetFromWaveAudioFileAsync(file, 0, 5);
            }
        }
    }
}
