/*
 * Reads a RIFF/WAVE header to learn the sample format, the data size and where the audio bytes
 * begin, then hands out readers positioned inside that audio data. It also writes PCM bytes behind
 * a newly built 44-byte header. LoadAsync must run first, because it stores the file and fills the
 * format properties and the data offset that GetReaderAsync and GetDataOffsetForMs rely on. The
 * header is parsed on a stream that is closed when loading ends, so each GetReaderAsync call opens
 * a new stream that the caller then owns.
 */
using Stop_Motion_Studio.FrameEditor.Audio;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;

namespace Stop_Motion_Studio.FrameEditor.Audio
{
    class CAAudioWAVFile
    {
        /// <summary>
        /// Absolute byte position of the first audio byte, captured right after the data chunk
        /// header; it stays 0 until LoadAsync finds that chunk.
        /// </summary>
        private long _dataOffset = 0;
        private StorageFile _audioFile = null;

        /// <summary>
        /// Length in whole milliseconds, rounded down, computed once by LoadAsync.
        /// </summary>
        public int Duration { get; private set; }

        /// <summary>
        /// Byte count declared in the data chunk header, taken as given and not compared with the
        /// real file length.
        /// </summary>
        public int DataSize { get; private set; }

        public short NumChannels { get; private set; }

        public int SampleRate { get; private set; }

        public short BitsPerSample { get; private set; }

        /// <summary>
        /// Returns a <see cref="BinaryReader"/>, positioned at the start of the audio data, and the corresponding
        /// information about the audio data.
        /// The caller is responsible for calling Dispose() on the returned object (which will also close the stream)
        /// when done.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public async Task<BinaryReader> GetReaderAsync(int startAtMs = 0)
        {
            if (_audioFile == null)
            {
                throw new InvalidOperationException("File not loaded.");
            }
            // Use .NET streams for asynchronous reads.
            var stream = await _audioFile.OpenStreamForReadAsync();
            BinaryReader reader = new BinaryReader(stream);
            // Seeks to the data start plus a frame-aligned offset, so reading begins on a whole
            // frame at or before the requested time.
            reader.BaseStream.Seek(_dataOffset + GetDataOffsetForMs(startAtMs), SeekOrigin.Begin);
            return reader;
        }

        /// <summary>
        /// Converts a time into a byte offset inside the audio data; zero or negative times give 0.
        /// </summary>
        public long GetDataOffsetForMs(int ms)
        {


            if (ms <= 0) return 0;

            // Bytes per frame across all channels; integer division turns 16 bits into 2 bytes, so
            // 16-bit stereo gives 4. While the format fields are still 0 this is 0, and the modulo
            // below throws DivideByZeroException for any positive ms.
            long bytesPerSample = NumChannels * (BitsPerSample / 8);
            long pos = (long)(SampleRate * (ms / 1000.0) * bytesPerSample);

            // Rounds down to a frame boundary and caps the result at DataSize. At 44100 Hz, 16-bit
            // stereo and 1500 ms: 44100 × 1.5 × 4 = 264600, already a multiple of 4, so 264600 is
            // returned unless DataSize is smaller.
            pos = Math.Min(pos - (pos % bytesPerSample), DataSize);
            return pos;
        }

        /// <summary>
        /// Loads the WAV header of the <see cref="StorageFile"/> and provides audio data information to the caller.
        /// </summary>
        /// <param name="audioFile"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<bool> LoadAsync(StorageFile audioFile)
        {
            if (audioFile == null)
            {
                throw new Exception("Invalid file.");
            }
            this._audioFile = audioFile;

            string contentType = audioFile.ContentType;
            // The file is rejected only when neither the content type nor the .wav extension
            // matches; either one alone is enough.
            if (!(contentType.Equals("audio/wav", StringComparison.OrdinalIgnoreCase) || contentType.Equals("audio/x-wav", StringComparison.OrdinalIgnoreCase)) &&
                !audioFile.FileType.Equals(".wav", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Invalid file format. [" + audioFile.Name + "]");
            }

            using (Stream stream = await audioFile.OpenStreamForReadAsync())
            using (BinaryReader reader = new BinaryReader(stream))
            {

                // The RIFF header is the "RIFF" tag, a 32-bit size that is skipped, then the
                // "WAVE" tag; ReadChars decodes these ASCII tags one byte per char.
                string riff = new string(reader.ReadChars(4));
                reader.ReadInt32(); // File size
                string wave = new string(reader.ReadChars(4));

                if (riff != "RIFF" || wave != "WAVE")
                    throw new Exception("Invalid WAV file format.");

                bool fmtFound = false;
                bool dataFound = false;

                // Parse chunks
                for (int i = 0; i < 10 && (!fmtFound || !dataFound); i++)  // Max 10 chunks
                {
                    // Each pass reads an 8-byte chunk header, a 4-char id and a 32-bit size, and
                    // the loop stops once both fmt and data are found; after ten chunks without
                    // both, the check below throws.
                    string chunkName = new string(reader.ReadChars(4));
                    int chunkSize = reader.ReadInt32();

                    // The id is "fmt " with a trailing space, which Trim removes.
                    if (chunkName.Trim() == "fmt")
                    {
                        // Read format chunk
                        reader.ReadInt16(); // Audio format (1 = PCM)
                        // These fields and the skipped format code fill the 16 bytes of a basic
                        // PCM fmt chunk; extra bytes in a larger chunk are skipped so the next
                        // read lands on a chunk header.
                        NumChannels = reader.ReadInt16();
                        SampleRate = reader.ReadInt32();
                        reader.ReadInt32(); // Byte rate
                        reader.ReadInt16(); // Block align
                        BitsPerSample = reader.ReadInt16();

                        // Skip remaining fmt chunk
                        if (chunkSize > 16)
                            reader.BaseStream.Seek(chunkSize - 16, SeekOrigin.Current);

                        fmtFound = true;
                    }
                    else if (chunkName.Trim() == "data")
                    {
                        DataSize = chunkSize;
                        // Only the payload's start position is recorded here; the payload itself
                        // is not read.
                        _dataOffset = reader.BaseStream.Position;
                        dataFound = true;
                    }
                    else
                    {
                        // Skip unknown chunks
                        reader.BaseStream.Seek(chunkSize, SeekOrigin.Current);
                    }
                }

                if (!fmtFound || !dataFound)
                    throw new Exception("Required WAV chunks (fmt/data) missing.");

                // Calculate duration
                double durationSeconds = DataSize / (SampleRate * NumChannels * (BitsPerSample / 8.0));
                // Bytes divided by bytes per second, with 8.0 keeping the division floating point.
                // For example, 1,764,000 bytes at 44100 Hz 16-bit stereo is 1,764,000 / 176,400 =
                // 10 s, so Duration becomes 10000.
                Duration = (int)Math.Floor(durationSeconds * 1000);

                // Debug output
                calvirix.stopmotionstudio.log.DLog.Debug($"Wave loaded: {audioFile.Name} {SampleRate}Hz, {NumChannels}ch, {Duration}ms");

                // Every failure above throws, so a completed load always returns true.
                return true;
            }
        }

        /// <summary>
        /// The header is fixed at 44100 Hz, 16 bits and 2 channels whatever the source format was,
        /// so callers must pass interleaved 16-bit stereo at that rate.
        /// </summary>
        public async Task SaveWAVFileAsync(StorageFile outFile, byte[] pcmData, CancellationToken ct = default)
        {
            using (Stream os = await outFile.OpenStreamForWriteAsync())
            {
                // Truncating first keeps an older, longer file from leaving trailing bytes after
                // the new data.
                os.SetLength(0); // clear existing bytes

                int sampleRate = 44100;
                int bitsPerSample = 16;
                int channels = 2;

                WriteWaveHeader(os, pcmData.Length, sampleRate, channels, bitsPerSample);
                await os.WriteAsync(pcmData, 0, pcmData.Length);
                await os.FlushAsync();
            }
        }

        // Helper methods
        public static void WriteWaveHeader(Stream os, long dataLength, int sampleRate, int channelCount, int bitsPerSample)
        {
            // Writes the 44-byte PCM header at the stream's current position, and the dataLength
            // audio bytes must follow it. leaveOpen keeps the stream usable after the writer is
            // disposed, and UTF-8 writes the ASCII tags as one byte per char.
            using (var writer = new BinaryWriter(os, System.Text.Encoding.UTF8, leaveOpen: true))
            {
                writer.Write("RIFF".ToCharArray());
                // The RIFF size counts everything after this field, the 36 remaining header bytes
                // plus the data, so 1000 data bytes give 1036.
                writer.Write((int)(dataLength + 36));
                writer.Write("WAVE".ToCharArray());
                writer.Write("fmt ".ToCharArray());
                writer.Write(16); // Subchunk1Size for PCM
                writer.Write((short)1); // AudioFormat PCM = 1
                writer.Write((short)channelCount);
                writer.Write(sampleRate);
                // For 44100 Hz, 2 channels and 16 bits this is 176400 bytes per second, and the
                // block align written next is 2 × 16 / 8 = 4 bytes per frame.
                int byteRate = sampleRate * channelCount * bitsPerSample / 8;
                writer.Write(byteRate);
                writer.Write((short)(channelCount * bitsPerSample / 8));
                writer.Write((short)bitsPerSample);
                writer.Write("data".ToCharArray());
                writer.Write((int)dataLength);
            }
        }
    }
}
