/*
 * Plays short UI sound effects by mapping each UISound value to a WAV file under Assets/audio in
 * the app's base directory and passing the resolved path to the Win32 PlaySound function. Each
 * path is resolved once and cached, with misses cached as null, so a missing file is not checked
 * again. PreloadAll fills the cache ahead of time, but Play works without it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using UISound = Stop_Motion_Studio.UI.UISound;

namespace Stop_Motion_Studio.UI
{
    public static class CAUISoundPlayer
    {
        /// <summary>
        /// Sounds with no entry here resolve to null, and Play does nothing for them.
        /// </summary>
        private static readonly IReadOnlyDictionary<UISound, string> _soundFiles = new Dictionary<UISound, string>
        {
            { UISound.Trash,        "trash.wav" },
            { UISound.CameraTimer,  "beep.wav" },
            { UISound.CameraClick,  "camera_click.wav" },
            { UISound.CameraShutter,"camera_shutter.wav" },
            { UISound.CameraError,  "camera_error.wav" },
        };

        /// <summary>
        /// Every read and write of this cache happens under _lock.
        /// </summary>
        private static readonly Dictionary<UISound, string> _pathCache = new();
        private static readonly object _lock = new();

        private const uint SND_FILENAME = 0x00020000;
        private const uint SND_ASYNC    = 0x00000001;
        private const uint SND_NODEFAULT= 0x00000002;
        private const uint SND_NOWAIT   = 0x00002000;

        [DllImport("winmm.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool PlaySound(string? pszSound, nint hmod, uint fdwSound);

        /// <summary>
        /// Play a UI sound asynchronously. Fire-and-forget.
        /// </summary>
        public static void Play(UISound sound)
        {
            string? path = ResolvePath(sound);
            if (path == null) return;

            // SND_ASYNC returns at once, SND_NODEFAULT suppresses the system default sound on
            // failure, and SND_NOWAIT skips playback if the driver is busy.
            PlaySound(path, nint.Zero,
                SND_FILENAME | SND_ASYNC | SND_NODEFAULT | SND_NOWAIT);
        }

        /// <summary>
        /// Stop any currently playing sound.
        /// </summary>
        public static void Stop()
        {
            // A null sound name stops the sound this process is currently playing.
            PlaySound(null, nint.Zero, SND_NODEFAULT);
        }
        
        public static void PreloadAll()
        {
            foreach (UISound sound in Enum.GetValues<UISound>())
            {
                ResolvePath(sound);
            }
        }

        private static string? ResolvePath(UISound sound)
        {
            lock (_lock)
            {
                // Cached nulls also hit here. For example, if camera_error.wav is absent, the
                // first call stores null and later calls return it without touching the disk.
                if (_pathCache.TryGetValue(sound, out string? cached))
                    return cached;

                try
                {
                    if (!_soundFiles.TryGetValue(sound, out string? fileName))
                    {
                        _pathCache[sound] = null;
                        return null;
                    }

                    string path = Path.Combine(AppContext.BaseDirectory, "Assets", "audio", fileName);
                    // A file that appears after its first lookup stays unseen for the life of the
                    // process, because the cache is never cleared.
                    string? result = File.Exists(path) ? path : null;
                    _pathCache[sound] = result;
                    return result;
                }
                catch
                {
                    // Any exception is cached as a miss, so Play silently skips that sound from
                    // then on.
                    _pathCache[sound] = null;
                    return null;
                }
            }
        }
    }
}
