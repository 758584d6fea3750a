/*
 * Holds the key names and file names used for stopmotion project metadata, plus factory methods
 * for preset movie frame sizes. Code that reads or writes a project's meta file and project.json
 * looks up values by these strings, so changing a string value breaks existing files.
 */
using calvirix.stopmotionstudio.util;
using System;

namespace calvirix.stopmotionstudio
{
    class CAConstants
    {
        /** Base YES. */
        public const Boolean YES = true;
        /** Base NO. */
        public const Boolean NO = false;
        /** Stopmotion Metafile for Stopmotion Projects. */
        public const String META_RECORD_CREATED_ON_SYSTEM = "META_RECORD_CREATED_ON_SYSTEM";
        public const String FILENAME_RECORD_META = "stopmotion.meta";
        public const String FILENAME_PROJECT_JSON = "project.json";
        /// <summary>
        /// Key styles are mixed: some values equal their constant names and others differ, so match
        /// stored data on the string value, not the identifier.
        /// </summary>
        public const String META_PRODUCT_VERSION = "ProductVersion";
        public const String META_RECORD_NAME = "RecordName";
        public const String META_RECORD_DATE_CREATED = "RecordDateCreated";
        public const String META_RECORD_FPS = "RecordFPS";
        public const String META_RECORD_THUMB_FRAME_ID = "META_RECORD_THUMB_FRAME_ID";
        public const String META_RECORD_CURRENT_FRAME_INDEX = "CurrentFrameIndex";
        public const String META_RECORD_NUMBER_OF_FRAMES = "RecordNumberOfFrames";
        /// <summary>
        /// The constant names leave out the _INDEX suffix that the stored key strings carry.
        /// </summary>
        public const String META_RECORD_THEME_FADE_IN = "META_RECORD_THEME_FADE_IN_INDEX";
        public const String META_RECORD_THEME_FADE_OUT = "META_RECORD_THEME_FADE_OUT_INDEX";
        public const String META_RECORD_ASPECT_RATIO_MASK = "META_RECORD_ASPECT_RATIO_MASK";
        public const String META_RECORD_ASPECT_RATIO_MASK_FORMAT = "META_RECORD_ASPECT_RATIO_MASK_FORMAT";
        /// <summary>
        /// This constant is stored under "RecordStoreImageQuality".
        /// </summary>
        public const String META_RECORD_QUALITY = "RecordStoreImageQuality";
        public const String META_RECORD_MOVIE_FILTER = "META_RECORD_FILTER_NAME";
        public const String META_RECORD_FOREGROUND = "META_RECORD_FOREGROUND";
        public const String META_RECORD_DATE_MODIFIED = "RecordDateModified";
        public const String META_RECORD_ASPECT_RATIO_MASK_NAME = "META_RECORD_ASPECT_RATIO_MASK_NAME";
        public const String META_PLAY_ASLOOP = "PlayAsLoop";
        public const String META_PLAY_LASTFRAMESONLY = "PlayLastFramesOnly";
       
        /// <summary>
        /// Unlike the other keys, this one starts in lowercase, so keep its casing exactly as
        /// written.
        /// </summary>
        public const String META_PLAY_PREVIEW_QUALITY = "previewQuality";

        public const String META_MEDIA_NAMES = "META_MEDIA_NAMES";

        // Defaults
        public static CASize MOVIE_SIZE_640x480() { return new CASize(640, 480); }
        /// <summary>
        /// Each preset builds a new CASize on every call instead of returning a shared field.
        /// </summary>
        public static CASize MOVIE_SIZE_360p() { return new CASize(640, 360); }
        public static CASize MOVIE_SIZE_540p() { return new CASize(960, 540); }
        public static CASize MOVIE_SIZE_720p() { return new CASize(1280, 720); }
        public static CASize MOVIE_SIZE_1080p() { return new CASize(1920, 1080); }
        /// <summary>
        /// The cinema presets keep the usual width and crop the height: 1920/816 and 1280/544 both
        /// come to about 2.35.
        /// </summary>
        public static CASize MOVIE_SIZE_1080p_CINEMA() { return new CASize(1920, 816); }
        public static CASize MOVIE_SIZE_720p_CINEMA() { return new CASize(1280, 544); }
        /// <summary>
        /// This is the 720p preset with width and height swapped.
        /// </summary>
        public static CASize MOVIE_SIZE_720p_PORTRAIT() { return new CASize(720, 1280); }
        /// <summary>
        /// 960/720 gives exactly 4:3.
        /// </summary>
        public static CASize MOVIE_SIZE_4to3() { return new CASize(960, 720); }
        /// <summary>
        /// 1280/688 is about 1.86 and 1920/1038 about 1.85, close to the ratio in the names.
        /// </summary>
        public static CASize MOVIE_SIZE_185to1_720() { return new CASize(1280, 688); }
        public static CASize MOVIE_SIZE_185to1_1080() { return new CASize(1920, 1038); }
        public static CASize MOVIE_SIZE_1280x1280() { return new CASize(1280, 1280); }
        public static CASize MOVIE_SIZE_640x640() { return new CASize(640, 640); }
        public static CASize MOVIE_SIZE_4K() { return new CASize(3840, 2160); }
        public static CASize MOVIE_SIZE_2K() { return new CASize(2560, 1440); }
        /// <summary>
        /// Same 640x360 dimensions as MOVIE_SIZE_360p, under a separate name.
        /// </summary>
        public static CASize MOVIE_SIZE_GIF_MEDIUM() { return new CASize(640, 360); }
        /// <summary>
        /// Returns a width and height of 0, so code using it must not divide by either dimension.
        /// </summary>
        public static CASize MOVIE_SIZE_ANY() { return new CASize(0, 0); }

        /// <summary>
        /// These keys carry a _NAME suffix, so they are distinct from META_RECORD_FOREGROUND above.
        /// </summary>
        public const String META_RECORD_BACKGROUND_NAME = "META_RECORD_BACKGROUND_NAME";
        public const String META_RECORD_FOREGROUND_NAME = "META_RECORD_FOREGROUND_NAME";

    }
}
