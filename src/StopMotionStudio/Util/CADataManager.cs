/*
 * Keeps user settings in one static dictionary that is loaded lazily from a plist file in the
 * local folder. Every public method first ensures the dictionary exists, then reads or changes it
 * under a single lock. Each change writes the whole dictionary back to the file at once. Typed
 * getters return the caller's default when a key is absent or its value does not fit the requested
 * type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using calvirix.stopmotionstudio.util;

namespace StopMotionStudio.Util
{
    public static class CADataManager
    {
        private static readonly string PlistName = "UserSettings.plist";
        private static readonly object _lock = new object();
        /// <summary>
        /// Stays null until the first access; after that it is never null again.
        /// </summary>
        private static Dictionary<string, object> _settings;

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once loaded, the inner one stops
        /// two threads loading twice. A missing file or a failed load leaves an empty dictionary,
        /// so later callers never see null.
        /// </summary>
        private static void EnsureInitialized()
        {
            if (_settings == null)
            {
                lock (_lock)
                {
                    if (_settings == null)
                    {
                        try
                        {
                            string path = Path.Combine(CAFileManager.GetLocalFolderPath(), PlistName);
                            if (File.Exists(path))
                            {
                                _settings = CAFileManager.GetDictonaryFromFile(path);
                            }
                        }
                        catch (Exception ex)
                        {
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
        /// Callers hold _lock, so the dictionary is not changed while it is written out.
        /// </summary>
        private static void SaveInternal()
        {
            string path = Path.Combine(CAFileManager.GetLocalFolderPath(), PlistName);
            CAFileManager.WriteDictonaryToFile(_settings, path);
        }

        public static bool BoolValueForKey(string key, bool defaultValue)
        {
            EnsureInitialized();
            lock (_lock)
            {
                // Only a stored bool counts; a string "true" or the number 1 yields the default.
                if (_settings.TryGetValue(key, out object val) && val is bool b) return b;
                return defaultValue;
            }
        }

        public static int IntValueForKey(string key, int defaultValue)
        {
            EnsureInitialized();
            lock (_lock)
            {
                if (_settings.TryGetValue(key, out object val))
                {
                    // Convert accepts other numeric types and numeric strings, for example a
                    // stored 3.7 gives 4; overflowing or unparseable values fall back to the
                    // default.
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
                if (_settings.TryGetValue(key, out object val))
                {
                    // Same conversion rule as the int getter, with the Int64 range.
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
                if (_settings.TryGetValue(key, out object val))
                {
                    // Numeric strings are parsed with Convert's culture rules; failures return the
                    // default.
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
                // Only an actual string is returned; other stored types yield the default.
                if (_settings.TryGetValue(key, out object val) && val is string s) return s;
                return defaultValue;
            }
        }

        /// <summary>
        /// Value comes first, key second. A null value removes the key, and the file is rewritten
        /// only if something was removed.
        /// </summary>
        public static void SetObject(object o, string key)
        {
            if (string.IsNullOrEmpty(key)) return;
            EnsureInitialized();
            lock (_lock)
            {
                if (o == null)
                {
                    // Nothing is saved when the key was already absent.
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
                if (_settings.Remove(key))
                {
                    SaveInternal();
                }
            }
        }

        /// <summary>
        /// Saves even when the dictionary was already empty, leaving an empty file on disk.
        /// </summary>
        public static void Clear()
        {
            EnsureInitialized();
            lock (_lock)
            {
                _settings.Clear();
                SaveInternal();
            }
        }
    }
}
