/*
 * Represents one stop-motion project stored as a folder on disk, with a metadata dictionary
 * (stopmotion.meta) and a frame list (frames.meta). Most properties read and write metadata keys
 * through a few small helpers, and fall back to fixed defaults while no metadata is loaded.
 * LoadAsync reads the metadata first and then the frame list, trying a .bak copy of each file if
 * the main file cannot be read, and restores the playhead from CurrentFrameIndex. Save writes the
 * frame list and then the metadata, and compares MD5 hashes against the last load or save to
 * decide whether to stamp a new modified date. CreateAsync builds default metadata and an empty
 * frame list, creates a uniquely named folder when no path was given, and then saves.
 */
using System.Collections.Generic;
using System;
using Windows.Foundation;
using Windows.Storage;
using System.Threading.Tasks;
using Windows.UI.Input.Inking;
using Windows.Graphics.Imaging;
using Windows.Management.Deployment;
using System.Linq;
using calvirix.stopmotionstudio.log;
using Microsoft.UI.Xaml.Media;
using System.IO;
using Windows.Storage.Streams;
using Windows.Storage.Pickers;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Security.Cryptography;
using System.ComponentModel;
using Stop_Motion_Studio.FrameEditor.ProjectSettings;
using Stop_Motion_Studio.Capture;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Util;

namespace calvirix.stopmotionstudio.project
{
    /// <summary>
    /// Holds a project folder path, its metadata and its frame list. Members that need metadata
    /// mostly return defaults or do nothing while _metadata is null.
    /// </summary>
    public class CAProject : INotifyPropertyChanged
    {
        /// <summary>
        /// Null for a project with no folder yet. Saving then returns early, and the bitmap loaders
        /// throw FileNotFoundException.
        /// </summary>
        private string _projectPath;
        /// <summary>
        /// Null until CreateAsync or LoadMetaDataAsync fills it. It is written to stopmotion.meta.
        /// </summary>
        private Dictionary<string, object> _metadata;
        private const string FILENAME_RECORD_FRAMES = "frames.meta";
        private CAFrameList _frameList;
        /// <summary>
        /// MD5 of the frame list and metadata as last loaded or saved. A null value makes
        /// SaveMetadata stamp RecordDateModified.
        /// </summary>
        private string hashFrameList;
        private string hashMetaData;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Project Creation

        /// <summary>
        /// Metadata and an empty frame list are set before Save so there is something to write. A
        /// folder is created only when the constructor received a null path, and the default name
        /// is used when name is null.
        /// </summary>
        public async Task CreateAsync(string name = null)
        {
            _metadata = CreateMetaData();
            _frameList = new CAFrameList();

            if (_projectPath == null)
            {
                _projectPath = await CreateProjectPathForProject(name);
            }
            Save();
        }

        public string projectPath
        {
            get { return _projectPath; }
        }

        #endregion

        #region Project properties

        public BitmapImage ThumbnailImage
        {
            get
            {
                return GetThumbnailImage();
            }
        }

        /// <summary>
        /// Builds the image from whichever path GetThumbnailImagePath picks, so it can be the
        /// bundled placeholder asset.
        /// </summary>
        public BitmapImage GetThumbnailImage()
        {
            string path = GetThumbnailImagePath();
            BitmapImage image = new BitmapImage();
            image.UriSource = new Uri(path);
            return image;
        }

        /// <summary>
        /// Returns the Path of the ThumbImage file
        /// </summary>
        /// <returns>Absolute path of file</returns>
        public string GetThumbnailImagePath()
        {
            // Tries sources in this order: preview-<id>.jpg for the frame ID that UpdateThumbnail
            // stored, then thumb.jpg, then the bundled EmptyProject.png. For example, the ID "abc"
            // gives "<project>/preview-abc.jpg". That path is returned without checking that the
            // file exists.
            string thumbID = GetValueForKey("META_RECORD_THUMB_FRAME_ID") as string;
            if (thumbID != null)
            {
                //with new frame model based naming
                string path = string.Format("preview-{0}.jpg", thumbID);
                return System.IO.Path.Combine(_projectPath, path);
            }
            else
            {
                // Only this fallback checks that the file exists before using it.
                if (File.Exists(GetFilePath("thumb.jpg")))
                {
                    return System.IO.Path.Combine(_projectPath, "thumb.jpg");
                }
                else
                {
                    return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "images", "EmptyProject.png");
                }
            }
        }

        /// <summary>
        /// Uses the stored defaultProjectName setting when there is one, otherwise a localized
        /// fallback title.
        /// </summary>
        public static string GetDefaultName()
        {
            return CADataManager.StringValueForKey("defaultProjectName", CALocalize.Localize("My Stop Motion Movie"));
        }

        /// <summary>
        /// Derived from the folder name without its extension, so "Film.stopmotion" gives "Film".
        /// The setter does nothing; Rename is how the name changes.
        /// </summary>
        public string Name
        {
            get
            {
                if (_projectPath != null)
                {
                    return Path.GetFileNameWithoutExtension(_projectPath);
                }
                else
                {
                    return GetDefaultName();
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// Returns null for a valid name, otherwise a localized message for the first rule that
        /// fails. The checks run in order: blank, shorter than 3 characters, "." or "..", a
        /// forbidden character, and a trailing period. For example, "ab" fails on length, "My:Film"
        /// fails on the colon and "Film." fails on the trailing period.
        /// </summary>
        public static string ValidationNameWithError(string trimmedName)
        {
            // Check name length.
            int kMinNameLength = 3;

            if (string.IsNullOrWhiteSpace(trimmedName))
            {
                return CALocalize.Localize("Please enter a title for your movie.");
            }
            else if (trimmedName.Length < kMinNameLength)
            {
                return string.Format(CALocalize.Localize("Your movie title needs to be at least %d characters long."), kMinNameLength);
            }

            // Check for . and ..
            if (trimmedName == ".." || trimmedName == ".")
            {
                return "Name can’t be “.” or “..”";
            }

            // Check for illegal characters.
            char[] kIllegalCharacters = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };
            // IndexOfAny returns -1 only when none of the listed characters appears.
            if (trimmedName.IndexOfAny(kIllegalCharacters) != -1)
            {
                return string.Format(CALocalize.Localize("The title cannot contain any of the following characters: %@."), "/ \\ : * ? \" < > |");
            }

            // Check for trailing dot.
            if (trimmedName.EndsWith("."))
            {
                return CALocalize.Localize(@"The title cannot end with a period.");
            }

            return null;
        }

        /// <summary>
        /// sets or gets the fade in index of the movie
        /// </summary>
        public int FadeIn
        {
            get
            {
                if (_metadata == null)
                {
                    return 0;
                }

                // Convert.ToInt16 accepts any numeric type the stored value was read back as. A
                // missing key gives 0, and the setter is ignored while no metadata is loaded.
                object value = GetValueForKey("META_RECORD_THEME_FADE_IN_INDEX");
                if (value != null)
                {
                    return Convert.ToInt16(value);
                }
                return 0;
            }
            set
            {
                if (_metadata != null)
                {
                    SetValueForKey(value, "META_RECORD_THEME_FADE_IN_INDEX");
                }
            }
        }

        /// <summary>
        /// sets or gets the fade out index of the movie
        /// </summary>
        public int FadeOut
        {
            get
            {
                if (_metadata == null)
                {
                    return 0;
                }

                // Same rules as FadeIn, under its own key.
                object value = GetValueForKey("META_RECORD_THEME_FADE_OUT_INDEX");
                if (value != null)
                {
                    return Convert.ToInt16(value);
                }
                return 0;

            }
            set
            {
                if (_metadata != null)
                {
                    SetValueForKey(value, "META_RECORD_THEME_FADE_OUT_INDEX");
                }
            }
        }

        /// <summary>
        /// The getter ignores the stored mask flag and compares MaskRatio with 16/9, so a ratio of
        /// 2.35 reads as true. The setter only writes the flag.
        /// </summary>
        public bool IsMask
        {
            get { return !CAMath.CompareNearlyEqual(16.0 / 9, MaskRatio); }
            set
            {
                if (_metadata != null)
                {
                    SetValueForKey(value, "META_RECORD_ASPECT_RATIO_MASK");
                }
            }
        }

        public double MaskRatio
        {
            get
            {
                // When _metadata is null, these helpers only return defaults, because GetMetaData
                // is null.
                if (_metadata == null)
                {
                    if (GetBoolValueForKey("META_RECORD_ASPECT_RATIO_MASK", false) == false)
                    {
                        return 16.0d / 9d;
                    }
                    return GetFloatValueForKey("META_RECORD_ASPECT_RATIO_MASK_FORMAT", 16.0f / 9.0f);
                }

                object value = GetValueForKey("META_RECORD_ASPECT_RATIO_MASK_FORMAT");
                if (value != null)
                {
                    return Convert.ToDouble(value);
                }
                return 16.0d / 9.0d;
            }
        }

        /// <summary>
        /// Reading returns "16:9" when no name is stored. Setting a name stores it, then stores the
        /// ratio that CAAspectRatioOptions gives for it, then updates the mask flag from that
        /// ratio.
        /// </summary>
        public string MaskRatioName
        {
            get
            {
                return GetStringValueForKey("META_RECORD_ASPECT_RATIO_MASK_NAME", "16:9");
            }
            set
            {
                string valueString = value;
                SetValueForKey(valueString, "META_RECORD_ASPECT_RATIO_MASK_NAME");
                CAAspectRatioOptions options = new CAAspectRatioOptions();
                double ratio = options.GetAspectRatio(valueString);
                SetValueForKey(ratio, "META_RECORD_ASPECT_RATIO_MASK_FORMAT");
                // A ratio other than 16:9 is a mask, as in CreateMetaData and the IsMask getter.
                IsMask = !CAMath.CompareNearlyEqual(ratio, 16.0d / 9.0d);
            }
        }

        /// <summary>
        /// Stored as an int under RecordStoreImageQuality. The order matters because
        /// GetProjectImageSize compares values with &gt;=.
        /// </summary>
        public enum CAProjectStoreImageQuality
        {
            SD = 0,
            HD,
            HQ,
            UHDTV4K,
            UHDTV4KPlus,
        }

        public CAProjectStoreImageQuality StoreImageQuality
        {
            get
            {
                if (_metadata == null)
                {
                    return CAProjectStoreImageQuality.HD;
                }

                object value = GetValueForKey("RecordStoreImageQuality");
                if (value != null)
                {
                    return (CAProjectStoreImageQuality)Convert.ToInt32(value);
                }
                return CAProjectStoreImageQuality.HD;
            }
            set
            {
                if (_metadata != null)
                {
                    SetValueForKey((int)value, "RecordStoreImageQuality");
                }
            }

        }

        /// <summary>
        /// Picks a base size: 720p for SD, 1080p for HD and HQ, and 4K for UHDTV4K and UHDTV4KPlus.
        /// It then reshapes that base to the mask ratio while keeping the same pixel area: width =
        /// sqrt(W*H*ratio) and height = width/ratio. For a 1920 by 1080 base and ratio 1.0, the
        /// area 2073600 gives 1440 by 1440; with ratio 16/9 the same base comes back as 1920 by
        /// 1080.
        /// </summary>
        public CASize GetProjectImageSize()
        {
            //overwrite size with project settings
            CASize size = CAConstants.MOVIE_SIZE_1080p();
            CAProjectStoreImageQuality quality = StoreImageQuality;
            if (quality >= CAProjectStoreImageQuality.UHDTV4K)
            {
                size = CAConstants.MOVIE_SIZE_4K();
            }

            if (quality == CAProjectStoreImageQuality.SD)
            {
                size = CAConstants.MOVIE_SIZE_720p();
            }

            double ratio = MaskRatio;

            double AH = Math.Sqrt(size.Width * size.Height * ratio);
            double BH = AH / ratio;
            size = new CASize(Math.Round(AH), Math.Round(BH));
            return size;
        }

        public string Filter
        {
            get
            {
                if (_metadata == null)
                {
                    return null;
                }
                // The as cast yields null when the key is missing or holds a non-string. Setting
                // null removes the key through SetValueForKey.
                return GetValueForKey("META_RECORD_FILTER_NAME") as string;
            }
            set
            {
                if (_metadata != null)
                {
                    SetValueForKey(value, "META_RECORD_FILTER_NAME");
                }
            }
        }

        public string Foreground
        {
            get
            {
                if (_metadata == null)
                {
                    return null;
                }
                // Same rules as Filter, under the foreground key.
                return GetValueForKey("META_RECORD_FOREGROUND_NAME") as string;
            }
            set
            {
                if (_metadata != null)
                {
                    SetValueForKey(value, "META_RECORD_FOREGROUND_NAME");
                }
            }
        }

        public string Background
        {
            get
            {
                if (_metadata == null)
                {
                    return null;
                }

                // Returns null while no metadata is loaded. With metadata, "background_44.jpg" is
                // used when the key is missing or not a string.
                return GetStringValueForKey("META_RECORD_BACKGROUND_NAME", "background_44.jpg");
            }
            set
            {
                if (_metadata != null)
                {
                    SetValueForKey(value, "META_RECORD_BACKGROUND_NAME");
                }
            }
        }

        /// <summary>
        /// Writes the bitmap as a JPEG into the project folder at the given quality and size. It
        /// returns true once the awaited save finishes.
        /// </summary>
        public async Task<bool> WriteSoftwareBitmapToFileAsJpeg(SoftwareBitmap image, CASize size, double quality, string fileName)
        {
            await CAFileManager.SaveSoftwareBitmapToFileAsync(image, Path.Combine(_projectPath, fileName), CACaptureImageFormatDefinition.CACaptureImageFormat.JPEG, quality, size);

            return true;
        }

        public int FPS
        {
            get
            {

                if (_metadata == null)
                {
                    return 5;
                }

                int fps = 5;

                // The indexer needs the RecordFPS key to exist (CreateMetaData adds it). Any
                // stored numeric type is converted.
                object value = _metadata["RecordFPS"];
                if (value != null)
                {
                    fps = Convert.ToInt32(value);
                }

                // Values below 1 are logged and replaced by 5, so a stored 0 reads as 5.
                if (fps < 1)
                {
                    DLog.Debug("Error. FPS should not be 0.");
                    fps = 5;
                }

                return fps;
            }
            set
            {
                // Without metadata there is nothing to store the value in.
                if (_metadata == null)
                {
                    return;
                }
                // Stores the value without validation, unlike the other setters, which go through
                // SetValueForKey. The getter later replaces values below 1.
                _metadata["RecordFPS"] = value;
            }
        }

        public double CreatedDate
        {
            get
            {
                if (_metadata == null)
                {
                    return 0;
                }
                // Holds the value that CAUtil.TimeWithIntervalSince1970 gave at creation. The
                // indexer needs the key to exist.
                object value = _metadata["RecordDateCreated"];
                if (value != null)
                {
                    return Convert.ToDouble(value);
                }
                return 0;
            }
        }

        public double ModifiedDate
        {
            get
            {
                if (_metadata == null)
                {
                    return 0;
                }
                // Falls back to the creation value when RecordDateModified has never been written.
                object value = _metadata["RecordDateCreated"];
                if (_metadata.ContainsKey("RecordDateModified"))
                    value = _metadata["RecordDateModified"];
                if (value != null)
                {
                    return Convert.ToDouble(value);
                }
                return 0;
            }
        }

        public int NumberOfFrames
        {
            get
            {
                if (_metadata == null)
                {
                    return 0;
                }
                try
                {
                    // The unboxing cast works only for a boxed int. A missing key or any other
                    // stored type lands in the catch and gives 0.
                    return (int)_metadata["RecordNumberOfFrames"];
                }
                catch
                {
                    return 0;
                }
            }
        }

        public int DurationInMiliseconds
        {
            get
            {
                // Uses the live expanded frame list, not the stored count. It rounds to whole
                // milliseconds and then up to whole seconds. For example, 12 frames at 5 fps give
                // 2.4 s, which becomes 2400 ms, then 2.4, then ceil 3, and the result is 3000.
                int fps = FPS;
                float floatDurationSeconds = GetFrameList().GetExpandedFrameList().Count / (float)fps;
                int duration = (int)Math.Round(floatDurationSeconds * 1000);
                double intDuration = (float)duration / 1000;
                int exportDuration = ((int)Math.Ceiling(intDuration)) * 1000;
                return exportDuration;
            }
        }


        public double Duration
        {
            get
            {
                if (_metadata == null)
                {
                    return 0;
                }
                int frames = 0;
                try
                {
                    // Uses the frame count stored at the last save, not the live frame list. If
                    // that count is missing or not an int, the duration is 0.
                    frames = (int)_metadata["RecordNumberOfFrames"];
                }
                catch
                {
                    return 0;
                }
                object value = _metadata["RecordFPS"];
                double fps = 5;
                // Only a boxed double or int is taken as the frame rate; any other type keeps 5.
                // For example, 12 frames with RecordFPS 5 give 2.4 seconds, with no rounding.
                if (value is double)
                {
                    fps = (double)value;
                }
                if (value is int)
                {
                    fps = (int)value;
                }
                double retVal = frames / fps;
                return retVal;
            }
        }

        /// <summary>
        /// Clearing the metadata hash makes SaveMetadata treat the metadata as changed, so
        /// RecordDateModified is stamped even if nothing else differs.
        /// </summary>
        public void forceUpdateModifiedDateAfterImport()
        {
            hashMetaData = null;
            Save();
        }

        public String ProjectDetails
        {
            get
            {
                try
                {
                    // Gives "<pretty modified date> - <duration>", or only the date when the
                    // duration is 0. Any exception from the formatting helpers yields an empty
                    // string.
                    String modified = CAUtil.GetPrettyDate(CAUtil.DateTimeWithIntervalSince1970(this.ModifiedDate));
                    double numberOfSeconds = Duration;

                    // there are no images in the but could be a camera placeholder in project
                    if (numberOfSeconds == 0.0f)
                    {
                        return String.Format("{0}", modified);
                    }

                    String duration = CAUtil.FormatDurationFromSeconds(numberOfSeconds);

                    return String.Format("{0} - {1}", modified, duration);
                }
                catch
                {
                }
                return "";
            }
        }
        #endregion

        #region Metadata

        /// <summary>
        /// Returns defaultValue when there is no metadata, when the key is missing, or when the
        /// value is not a string.
        /// </summary>
        private string GetStringValueForKey(string key, string defaultValue)
        {
            Dictionary<string, object> metadata = GetMetaData();
            if (metadata != null)
            {
                if (metadata.TryGetValue(key, out var withFilter) && withFilter is string metaMaskName)
                {
                    return metaMaskName;
                }
            }

            return defaultValue;
        }
        /// <summary>
        /// The shown caller, MaskRatio, reaches this only while _metadata is null, where it returns
        /// defaultValue.
        /// </summary>
        private float GetFloatValueForKey(string key, float defaultValue)
        {
            Dictionary<string, object> metadata = GetMetaData();
            if (metadata != null)
            {
                if (metadata.ContainsKey(key))
                {
                    return (float)metadata[key];
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns defaultValue unless the key holds a boxed bool.
        /// </summary>
        private bool GetBoolValueForKey(string key, bool defaultValue)
        {
            var metadata = this.GetMetaData();
            if (metadata != null)
            {
                if (metadata.TryGetValue(key, out var value) && value is bool boolValue)
                {
                    return boolValue;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Returns null both for a missing key and for absent metadata, so callers cannot tell the
        /// two cases apart.
        /// </summary>
        private object GetValueForKey(string key)
        {
            Dictionary<string, object> metadata = GetMetaData();
            if (metadata == null)
            {
                return null;
            }
            if (metadata.ContainsKey(key))
            {
                return metadata[key];
            }
            return null;

        }

        /// <summary>
        /// A null value deletes the key rather than storing null. The metadata must be loaded,
        /// because the dictionary is used without a null check. Note the argument order: value
        /// first, then key.
        /// </summary>
        private void SetValueForKey(object value, string key)
        {
            Dictionary<string, object> metadata = GetMetaData();
            if (value == null)
            {
                metadata.Remove(key);
                return;
            }
            metadata[key] = value;
        }

        /// <summary>
        /// Returns the live dictionary, so any changes through it change the project's metadata
        /// directly.
        /// </summary>
        private Dictionary<string, object> GetMetaData()
        {
            return _metadata;
        }

        /// <summary>
        /// Builds defaults from the stored app settings: frame rate 5 and quality 1 (HD) unless
        /// settings say otherwise.
        /// </summary>
        private Dictionary<string, object> CreateMetaData()
        {
            Dictionary<string, object> metadata = new Dictionary<string, object>();
            metadata.Add("ProductVersion", 5.0d);
            metadata.Add("RecordDateCreated", CAUtil.TimeWithIntervalSince1970(DateTime.Now));
            metadata.Add("RecordName", GetDefaultName());
            metadata.Add("RecordFPS", CADataManager.IntValueForKey("defaultProjectFPS", 5));
            //default values
            metadata.Add("RecordStoreImageQuality", CADataManager.IntValueForKey("defaultProjectQuality", 1));
            int metadataStopmotionAspectRatio = CADataManager.IntValueForKey("defaultProjectAspectRatio", 0);
            // Settings 0 to 5 map to an unmasked 16/9, or to a mask at 2.35, 1.0, 9/16 (0.5625),
            // 4/3 or 1.85. Any other value adds neither key, so MaskRatio falls back to 16/9.
            switch (metadataStopmotionAspectRatio)
            {
                case 0:
                    metadata.Add("META_RECORD_ASPECT_RATIO_MASK", false);
                    metadata.Add("META_RECORD_ASPECT_RATIO_MASK_FORMAT", 16.0d / 9.0d);
                    break;
                case 1:
                    metadata.Add("META_RECORD_ASPECT_RATIO_MASK", true);
                    metadata.Add("META_RECORD_ASPECT_RATIO_MASK_FORMAT", 2.35d);
                    break;
                case 2:
                    metadata.Add("META_RECORD_ASPECT_RATIO_MASK", true);
                    metadata.Add("META_RECORD_ASPECT_RATIO_MASK_FORMAT", 1.0d);
                    break;
                case 3:
                    metadata.Add("META_RECORD_ASPECT_RATIO_MASK", true);
                    metadata.Add("META_RECORD_ASPECT_RATIO_MASK_FORMAT", 9.0d / 16.0d);
                    break;
                case 4:
                    metadata.Add("META_RECORD_ASPECT_RATIO_MASK", true);
                    metadata.Add("META_RECORD_ASPECT_RATIO_MASK_FORMAT", 4.0d / 3.0d);
                    break;
                case 5:
                    metadata.Add("META_RECORD_ASPECT_RATIO_MASK", true);
                    metadata.Add("META_RECORD_ASPECT_RATIO_MASK_FORMAT", 1.85d);
                    break;
            }
            metadata.Add("META_RECORD_CREATED_ON_SYSTEM", "Windows");
            return metadata;
        }
        #endregion

        #region Projectdataprovider

        /// <summary>
        /// A folder containing project.json is rejected with CAProjectNewerFormatException. The
        /// metadata loads first because LoadFrameListAsync reads CurrentFrameIndex from it.
        /// </summary>
        public async Task LoadAsync()
        {
            if (IsNewerFormat(_projectPath))
                throw new CAProjectNewerFormatException();
            await LoadMetaDataAsync();

            await LoadFrameListAsync();
        }

        /// <summary>
        /// Static so a folder can be checked before a project is built. A null path gives false.
        /// </summary>
        public static bool IsNewerFormat(string projectPath)
        {
            return projectPath != null && System.IO.File.Exists(System.IO.Path.Combine(projectPath, "project.json"));
        }

        /// <summary>
        /// Only the frame list is dropped and the metadata stays. Afterwards, GetFrameList returns
        /// null for a saved project, and SaveMetadata keeps the stored thumbnail and frame count,
        /// until LoadAsync reads frames.meta again.
        /// </summary>
        public void Unload()
        {
            // remove framelist from memeory
            _frameList = null;
        }

        public async Task LoadMetaDataAsync()
        {
            // Already-loaded metadata is kept, so edits in memory are never replaced by the file.
            if (_metadata != null)
            {
                return;
            }

            _metadata = GetDictonaryFromFileOrBackup("stopmotion.meta");
            // When neither stopmotion.meta nor its backup can be read, _metadata stays null and no
            // hash is taken. Otherwise the hash of the loaded data becomes the baseline that
            // SaveMetadata compares against.
            if (_metadata == null && _projectPath != null)
            {
                return;
            }

            // save hash
            hashMetaData = CAUtil.md5Hash(_metadata);
        }

        /// <summary>
        /// A project with no folder always passes. With a folder, both the metadata and the frame
        /// list must be loaded, or an exception is thrown.
        /// </summary>
        public void Validate()
        {
            if (_projectPath == null)
            {
                return;
            }

            if (_metadata == null)
            {
                throw new Exception("Project meta data not found.");
            }

            if (_frameList == null)
            {
                throw new Exception("Project framelist data not found.");
            }
        }


        /// <summary>
        /// Does nothing if a frame list is already in memory. A project without a folder gets an
        /// empty list; otherwise frames.meta or its backup must be readable, or an exception is
        /// thrown.
        /// </summary>
        private async Task LoadFrameListAsync()
        {
            if (_frameList != null)
            {
                return;
            }

            object currentFrameIndex;
            if (_projectPath == null)
            {
                //new project
                _frameList = new CAFrameList();
            }
            else
            {
                Dictionary<string, object> metadict = GetDictonaryFromFileOrBackup(FILENAME_RECORD_FRAMES);
                if (metadict == null)
                {
                    throw new Exception("Project framelist data not found.");
                }
                _frameList = new CAFrameList(metadict);

                // save hash
                hashFrameList = CAUtil.md5Hash(metadict);
            }
            currentFrameIndex = GetValueForKey("CurrentFrameIndex");
            if (currentFrameIndex != null)
            {
                // Restores the playhead saved by UpdateThumbnail. The playhead moves only when a
                // frame comes back for that index; the unboxing cast needs a boxed int.
                int frameIndex = (int)currentFrameIndex;
                CAFrame frame = _frameList.GetFrameAtIndex(frameIndex);
                if (frame != null)
                {
                    _frameList.FrameAtPlayhead = frame;
                }
            }
        }

        /// <summary>
        /// Creates an empty list lazily only for projects without a folder. A saved project returns
        /// null until LoadAsync has run.
        /// </summary>
        public CAFrameList GetFrameList()
        {
            if (_frameList == null && _projectPath == null)
            {
                _frameList = new CAFrameList();
            }
            return _frameList;
        }
        private object lockThis = new object();

        #endregion

        #region Save

        /// <summary>
        /// The path may be null for a project not yet on disk. Nothing is read here; call LoadAsync
        /// or CreateAsync next.
        /// </summary>
        public CAProject(string filePath)
        {
            _projectPath = filePath;
        }

        private void SaveMetadata()
        {
            if (_projectPath == null)
            {
                return;
            }

            // If the metadata hash matches the baseline, the change is only logged. If it differs,
            // clearing the hash marks the metadata as changed.
            if (hashMetaData != null)
            {
                string currentHash = CAUtil.md5Hash(_metadata);
                if (hashMetaData.Equals(currentHash))
                {
                    DLog.Debug("No changes in meta data.");
                }
                else
                {
                    hashMetaData = null;
                }
            }

            // The date is stamped when the metadata changed or when SaveFrameList cleared
            // hashFrameList. This runs before the thumbnail and frame-count updates, so those
            // updates alone do not set a new date.
            if (hashMetaData == null || hashFrameList == null)
                SetValueForKey(CAUtil.TimeWithIntervalSince1970(DateTime.Now), "RecordDateModified");

            // Without a loaded frame list the stored thumbnail and frame count are kept.
            if (_frameList != null)
            {
                //Determine thumbnail frame
                UpdateThumbnail();

                SetValueForKey(_frameList.GetExpandedFrameList().Count, "RecordNumberOfFrames");
            }

            // App version and device are written on every save. The file is rewritten even when
            // nothing changed, and the new hash becomes the next baseline.
            SetValueForKey(CADevice.GetAppVersionInfo(), "Last modified with app version");
            SetValueForKey(CADevice.GetDeviceName(), "Last modified with device");

            //save frames
            writeDictonaryToFile(_metadata, "stopmotion.meta", IsSaveWithBackup: true);

            // save hash
            hashMetaData = CAUtil.md5Hash(_metadata);
        }

        /// <summary>
        /// Needs a non-null frame list and playhead frame. A capture placeholder is replaced by the
        /// first image frame for the thumbnail; if there is none, the stored thumbnail ID is left
        /// unchanged.
        /// </summary>
        private void UpdateThumbnail()
        {
            //Determine thumbnail frame
            CAFrame frame = _frameList.FrameAtPlayhead;
            if (frame.type == CAFrame.FrameType.FrameTypeCapture)
            {
                //We don't know when capture ends, rewind until image
                frame = _frameList.FindFirstOccurrenceOfFrameWithType(CAFrame.FrameType.FrameTypeImage);
            }

            if (frame != null)
            {
                //with new frame model based naming
                string path = frame.frameID;
                SetValueForKey(path, "META_RECORD_THUMB_FRAME_ID");
            }

            // The playhead index saved here is what LoadFrameListAsync uses to restore the
            // playhead.
            CAFrame activeFrame = _frameList.FrameAtPlayhead;
            int activeFrameIndex = _frameList.GetIndexOfFrame(activeFrame);
            SetValueForKey(activeFrameIndex, "CurrentFrameIndex");
        }

        /// <summary>
        /// The frame list is saved first because SaveFrameList sets hashFrameList, which
        /// SaveMetadata reads to decide whether to stamp the modified date.
        /// </summary>
        public void Save()
        {
            SaveFrameList();
        }

        /// <summary>
        /// Writes frames.meta with the backup flag whenever a frame list is loaded. The hash only
        /// decides whether hashFrameList is kept (when it matches) or cleared (when it differs or
        /// there is no baseline).
        /// </summary>
        private void SaveFrameList()
        {
            if (_projectPath == null)
            {
                return;
            }

            if (_frameList != null)
            {
                Dictionary<string, object> framelistdict = _frameList.Encode();
                writeDictonaryToFile(framelistdict, FILENAME_RECORD_FRAMES, true);

                string currentHash = CAUtil.md5Hash(framelistdict);
                if (hashFrameList != null && hashFrameList.Equals(currentHash))
                {
                    DLog.Debug("No changes in framelist.");
                }
                else
                {
                    hashFrameList = null;
                }
            }
            SaveMetadata();
        }

        #endregion

        #region Createdata

        /// <summary>
        /// Creates "&lt;name&gt;.stopmotion" in the library folder. GenerateUniqueName makes
        /// Windows pick a unique variant if that folder already exists, so the returned path may
        /// differ from the requested name.
        /// </summary>
        public static async Task<string> CreateProjectPathForProject(string name = null)
        {
            if (name == null)
            {
                name = CAProject.GetDefaultName();
            }

            CAProjects pm = CAProjects.Instance;
            StorageFolder library = await pm.GetLibraryPath();

            string ext = "stopmotion";
            string f = String.Format("{0}.{1}", name, ext);
            StorageFolder docFolder = (await library.CreateFolderAsync(f, CreationCollisionOption.GenerateUniqueName));

            DLog.Debug("Create project folder at path [" + docFolder.Path + "]");

            return docFolder.Path;
        }

        /// <summary>
        /// Reads a dictionary file through CAFileManager, with the path relative to the project
        /// folder.
        /// </summary>
        public Dictionary<string, object> GetDictonaryFromFile(string fileName)
        {
            return CAFileManager.GetDictonaryFromFile(System.IO.Path.Combine(_projectPath, fileName));
        }

        /// <summary>
        /// If the main file yields null, the same name with a .bak extension is tried, so
        /// "frames.meta" falls back to "frames.bak". Returns null when both fail.
        /// </summary>
        private Dictionary<string, object> GetDictonaryFromFileOrBackup(string fileName)
        {
            Dictionary<string, object> retval = GetDictonaryFromFile(fileName);
            if (retval != null)
            {
                return retval;
            }

            // failed to load, try loading .bak
            String bakPath = Path.ChangeExtension(fileName, ".bak");
            retval = GetDictonaryFromFile(bakPath);

            if (retval != null)
            {
                DLog.Debug(fileName + " unreadable, loaded its backup.");
            }

            return retval;
        }

        /// <summary>
        /// Does nothing without a project folder. The backup flag is passed on to CAFileManager
        /// unchanged.
        /// </summary>
        public void writeDictonaryToFile(Dictionary<string, object> dict, string fileName, Boolean IsSaveWithBackup = false)
        {
            if (_projectPath == null)
            {
                return;
            }

            CAFileManager.WriteDictonaryToFile(dict, System.IO.Path.Combine(_projectPath, fileName), IsSaveWithBackup);
        }

        /// <summary>
        /// Not an async method, so the missing-folder exception is thrown directly to the caller
        /// rather than stored in the returned task.
        /// </summary>
        public Task<BitmapImage> GetBitmapImageFromFile(string fileName, CASize size)
        {
            if (_projectPath == null)
            {
                throw new FileNotFoundException();
            }

            return CAFileManager.GetBitmapImageFromFile(System.IO.Path.Combine(_projectPath, fileName), size);
        }

        /// <summary>
        /// Same folder check as GetBitmapImageFromFile, returning a writable bitmap instead.
        /// </summary>
        public Task<WriteableBitmap> GetWritableBitmap(string fileName, CASize size)
        {
            if (_projectPath == null)
            {
                throw new System.IO.FileNotFoundException();
            }

            return CAFileManager.GetWriteableBitmapFromFile(System.IO.Path.Combine(_projectPath, fileName), size);
        }

        /// <summary>
        /// Same as the sized overload, but passes a null size to CAFileManager.
        /// </summary>
        public Task<BitmapImage> GetBitmapImageFromFile(string fileName)
        {
            if (_projectPath == null)
            {
                throw new FileNotFoundException();
            }

            return CAFileManager.GetBitmapImageFromFile(System.IO.Path.Combine(_projectPath, fileName), null);
        }

        /// <summary>
        /// Unlike the bitmap helpers, this has no folder check; Path.Combine throws
        /// ArgumentNullException when _projectPath is null.
        /// </summary>
        public async Task<StorageFile> GetFile(string fileName)
        {
            return await CAFileManager.GetFile(System.IO.Path.Combine(_projectPath, fileName));
        }

        /// <summary>
        /// Only builds the path; the file does not have to exist.
        /// </summary>
        public string GetFilePath(string fileName)
        {
            return System.IO.Path.Combine(_projectPath, fileName);
        }

        /// <summary>
        /// Copies by path, then opens the destination path that CopyFile returns as a StorageFile.
        /// </summary>
        public async Task<StorageFile> CopyFileFromExternal(string srcPath, string dstfilename)
        {
            var stgfile = await StorageFile.GetFileFromPathAsync(CAFileManager.CopyFile(srcPath, System.IO.Path.Combine(_projectPath, dstfilename)));
            return stgfile;
        }

        public async Task<StorageFile> CopyFileFromExternal(StorageFile srcFile, string dstfilename)
        {
            return await CAFileManager.CopyFile(srcFile, System.IO.Path.Combine(_projectPath, dstfilename));
        }

        /// <summary>
        /// Lists, through CAFileManager, the project-folder files whose names start with filter.
        /// </summary>
        public List<string> GetAllFilesStartsWidth(string filter)
        {
            List<string> files = CAFileManager.GetAllFilesStartsWith(_projectPath, filter);
            return files;
        }

        public async Task RemoveFile(string fileName)
        {
            await CAFileManager.RemoveFileAsync(System.IO.Path.Combine(_projectPath, fileName));
        }

        /// <summary>
        /// Adds the extension when it is missing, so "Film" becomes "Film.stopmotion". FailIfExists
        /// makes RenameAsync throw on a name clash, so true is returned only after a successful
        /// rename.
        /// </summary>
        public async Task<bool> Rename(string newname)
        {
            //make sure that name has the filetype
            if (!newname.EndsWith(".stopmotion"))
            {
                newname = newname + ".stopmotion";
            }

            StorageFolder currentFolder = await StorageFolder.GetFolderFromPathAsync(_projectPath);

            await currentFolder.RenameAsync(newname, NameCollisionOption.FailIfExists);
            // The stored path is taken back from the renamed folder so later file paths point to
            // it, and the Name change notification is raised.
            _projectPath = currentFolder.Path;
            currentFolder = null;
            OnPropertyChanged("Name");
            // renaming can fail if there is a folder with the same name
            return true;
        }

        #endregion

        #region StringName

        /// <summary>
        /// Keeps a display name per file in a nested dictionary under META_MEDIA_NAMES, creating it
        /// on first use. The metadata must be loaded, and the change is written on the next Save.
        /// </summary>
        public void SetNameForFile(String name, String fileName)
        {
            Dictionary<String, object> metadict = this.GetMetaData();
            if (metadict.ContainsKey(@"META_MEDIA_NAMES") == false)
            {
                metadict[@"META_MEDIA_NAMES"] = new Dictionary<String, object>();
            }

            ((Dictionary<String, object>)metadict[@"META_MEDIA_NAMES"])[fileName] = name;
        }

        /// <summary>
        /// Returns null when there is no metadata, no name map, a map of another type, or no entry
        /// for fileName.
        /// </summary>
        public String GetNameForFile(String fileName)
        {
            Dictionary<String, object> metadict = this.GetMetaData();
            if (metadict != null && metadict.ContainsKey(@"META_MEDIA_NAMES"))
            {
                if (metadict[@"META_MEDIA_NAMES"] is Dictionary<String, object> meta)
                {
                    if (meta.TryGetValue(fileName, out var value))
                    {
                        return value as String;
                    }
                }
            }

            return null;
        }

        #endregion

    }
}
