/*
 * Keeps user settings in one process-wide dictionary. It is loaded lazily from a plist in the
 * local folder and written back whole whenever a setter changes it. Every accessor first calls
 * EnsureInitialized and then reads or writes under the shared lock, so the dictionary is created
 * once and then only touched while locked. Typed getters return the caller's default when a key is
 * absent or its value doesn't fit the type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Windows.Storage;

using calvirix.stopmotionstudio.util;

namespace StopMotionStudio.Util
{
    public static class CADataManager
    {
        static readonly string PlistName = "UserSettings.plist";
        static Dictionary<string, object> _settings;
        static readonly object _lock = new object();

        /// <summary>
        /// Uses double-checked locking. The unlocked null test skips the lock once loaded, and the
        /// second test inside the lock stops two threads from both loading.
        /// </summary>
        static void EnsureInitialized()
        {
            if (_settings == null)
            {
                lock (_lock)
                {
                    if (_settings == null)
                    {
                        try
                        {
                            var path = Path.Combine(CAFileManager.GetLocalFolderPath(), PlistName);
                            if (File.Exists(path))
                            {
                                _settings = CAFileManager.GetDictonaryFromFile(path);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A load error is only logged. The dictionary then starts empty, and
                            // the next save writes only the keys set from then on.
                            Console.WriteLine("CADataManager: Load failed: " + ex.Message);
                        }

                        if (_settings == null)
                        {
                            _settings = new Dictionary<string, object>();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Callers hold _lock while this runs, so the dictionary can't change mid-write. Write
        /// errors are not caught and reach the setter's caller.
        /// </summary>
        static void SaveInternal()
        {
            var path = Path.Combine(CAFileManager.GetLocalFolderPath(), PlistName);
            CAFileManager.WriteDictonaryToFile(_settings, path, false);
        }

        #region Accessors
        public static bool BoolValueForKey(string key, bool defaultValue)
        {
            EnsureInitialized();
            lock (_lock)
            {
                // Requires an actual boxed bool with no conversion, so a stored string "true" or a
                // number 1 yields the default.
                return (_settings.TryGetValue(key, out var val) && val is bool b) ? b : defaultValue;
            }
        }

        public static int IntValueForKey(string key, int defaultValue)
        {
            EnsureInitialized();
            lock (_lock)
            {
                if (_settings.TryGetValue(key, out var val))
                {
                    // Convert parses strings and rounds fractions: a stored 3.7 gives 4 and "12"
                    // gives 12. An unparsable string or an out-of-range value throws, and the
                    // catch returns the default.
                    try { return Convert.ToInt32(val); } catch { return defaultValue; }
                }
                return defaultValue;
            }
        }

        public static long LongValueForKey(string key, long defaultValue)
        {
            EnsureInitialized();
            lock (_lock)
            {
                if (_settings.TryGetValue(key, out var val))
                {
                    // Overflow, such as a stored 1e20, or an unparsable value falls back to the
                    // default.
                    try { return Convert.ToInt64(val); } catch { return defaultValue; }
                }
                return defaultValue;
            }
        }

        public static double DoubleValueForKey(string key, double defaultValue)
        {
            EnsureInitialized();
            lock (_lock)
            {
                if (_settings.TryGetValue(key, out var val))
                {
                    try { return Convert.ToDouble(val); } catch { return defaultValue; }
                }
                return defaultValue;
            }
        }

        public static string StringValueForKey(string key, string defaultValue)
        {
            EnsureInitialized();
            lock (_lock)
            {
                return (_settings.TryGetValue(key, out var val) && val is string s) ? s : defaultValue;
            }
        }

        public static void SetObject(object o, string key)
        {
            // A null or empty key is ignored silently and nothing is loaded or saved.
            if (string.IsNullOrEmpty(key)) return;
            EnsureInitialized();
            lock (_lock)
            {
                // Passing null acts as a removal, and the file is rewritten only if the key was
                // actually present.
                if (o == null)
                {
                    if (_settings.Remove(key)) SaveInternal();
                }
                else
                {
                    _settings[key] = o;
                    SaveInternal();
                }
            }
        }

        public static void RemoveObjectForKey(string key)
        {
            if (string.IsNullOrEmpty(key)) return;
            EnsureInitialized();
            lock (_lock)
            {
                if (_settings.Remove(key)) SaveInternal();
            }
        }

        public static void Clear()
        {
            EnsureInitialized();
            lock (_lock)
            {
                _settings.Clear();
                // Saves even when the dictionary was already empty, leaving an empty settings
                // file.
                SaveInternal();
            }
        }
        #endregion
    }
}
