/*
 * Describes the export formats a project can be shared as, and turns the user's choices for a
 * format into an export object. Each `CAExportFormat` subclass pairs a display descriptor
 * (`CAShareFormat`: localized title plus glyph string) with a `PrepareExport` that builds the
 * matching `CAExport`. The movie format builds four option groups once and caches them. The
 * chooser view edits the `Selected` items in that cached list, and `PrepareExport` reads them back
 * by fixed position to set the movie's size, format and watermark. Sizes are derived from a
 * 720-pixel base scaled by quality, capped per quality tier, then rounded to even numbers.
 */
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.FrameEditor.ProjectSettings;
using Stop_Motion_Studio.Util;
using System;
using System.Collections.Generic;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;

namespace Stop_Motion_Studio.Share
{
    /// <summary>
    /// Display descriptor for an export format; the base returns the localized-free title "Unknown"
    /// and no glyph, and subclasses return a localized title and a fixed glyph string.
    /// </summary>
    class CAShareFormat
    {
        public virtual string GetTitle()
        {
            return "Unknown";
        }

        public virtual string GetImage()
        {
            return null;
        }
    }

    class CAShareFormatMovie: CAShareFormat
    {
        public override string GetTitle()
        {
            return CALocalize.Localize("Movie");
        }

        public override string GetImage()
        {
            return "\uE02C";
        }
    }
    class CAShareFormatGIF : CAShareFormat
    {
        public override string GetTitle()
        {
            return CALocalize.Localize("Animated GIF");
        }

        public override string GetImage()
        {
            return "\uE251";
        }
    }
    class CAShareFormatProject : CAShareFormat
    {
        public override string GetTitle()
        {
            return CALocalize.Localize("Project");
        }

        public override string GetImage()
        {
            return "\uE2C7";
        }
    }
    class CAShareFormatAllImages: CAShareFormat
    {
        public override string GetTitle()
        {
            return CALocalize.Localize("All Images");
        }

        public override string GetImage()
        {
            return "\uE3B6";
        }
    }

    class CAShareFormatFlipBook : CAShareFormat
    {
        public override string GetTitle()
        {
            return CALocalize.Localize("Flipbook");
        }

        public override string GetImage()
        {
            return "\uE0E0";
        }
    }

    /// <summary>
    /// Base export format bound to one project; the defaults give a generic descriptor, no export
    /// and an empty option list, so a subclass that doesn't override `GetFormatOptions` shows no
    /// options.
    /// </summary>
    class CAExportFormat
    {
        protected CAProject mProject;

        public CAExportFormat(CAProject project)
        {
            this.mProject = project;
        }

        /// <summary>
        /// Scales `size` so its long side lands on `max` (ceilinged), e.g. 1080x720 with max 1280
        /// gives aspect 1.5, no cap hit, then width forced to 1280 and height 853.33, ceilinged to
        /// 854; square sizes are only shrunk, never enlarged.
        /// </summary>
        public CASize LimitMaxSizeTo(int max, int maxShort, CASize size)
        {
            double aspectRatio = size.Width / size.Height;
            var ret = size;
            if (size.Width > max)
            {
                ret = new CASize(max, max * (1 / aspectRatio));
            }
            if (size.Height > max)
            {
                ret = new CASize(max * aspectRatio, max);
            }

            // Runs even when neither side exceeded `max`, so a non-square size smaller than the
            // cap is enlarged until its long side equals `max`.
            if (aspectRatio > 1 && ret.Width != max)
            {
                ret = new CASize(max, max * (1 / aspectRatio));
            }
            else if (aspectRatio < 1 && ret.Height != max)
            {
                ret = new CASize(max * aspectRatio, max);
            }
            // Rounds both sides up to whole pixels after the fractional scaling above.
            ret = new CASize(Math.Ceiling(ret.Width), Math.Ceiling(ret.Height));
            return ret;
        }

        public virtual CAShareFormat GetShareFormat()
        {
            return new CAShareFormat();
        }

        /// <summary>
        /// Base returns null; callers get a real export only from subclasses that override this.
        /// </summary>
        public virtual CAExport PrepareExport()
        {
            return null;
        }

        public virtual List<CAExportFormatOptions> GetFormatOptions() {
            return new List<CAExportFormatOptions>();
        }

        /// <summary>
        /// Quality choices in SD, HD, HQ, UHDTV4K order; each item's identifier is the quality
        /// enum, which `GetFormatOptions` matches against the project and `PrepareExport` casts
        /// back.
        /// </summary>
        public static List<CASelectionItem> QualityItems()
        {
            List<CASelectionItem> ret = new List<CASelectionItem>();

            CASelectionItem quality1 = new CASelectionItem(CAProject.CAProjectStoreImageQuality.SD);
            quality1.Label = CALocalize.Localize("Low Quality");
            quality1.Imagelabel = "SD";
            ret.Add(quality1);

            CASelectionItem quality2 = new CASelectionItem(CAProject.CAProjectStoreImageQuality.HD);
            quality2.Label = CALocalize.Localize("Full HD Quality");
            quality2.Imagelabel = "HD";
            ret.Add(quality2);

            CASelectionItem quality3 = new CASelectionItem(CAProject.CAProjectStoreImageQuality.HQ);
            quality3.Label = CALocalize.Localize("Best HD Quality");
            quality3.Imagelabel = "HQ";
            ret.Add(quality3);

            CASelectionItem quality4 = new CASelectionItem(CAProject.CAProjectStoreImageQuality.UHDTV4K);
            quality4.Label = CALocalize.Localize("UHDTV 4k Quality");
            quality4.Imagelabel = "4K";
            ret.Add(quality4);

            return ret;
        }

        /// <summary>
        /// Builds one item per key in the order list from `CAAspectRatioOptions`, labelled with the
        /// localized key.
        /// </summary>
        public static List<CASelectionItem> AspectItems()
        {
            List<CASelectionItem> items = new List<CASelectionItem>();
            var ratios = new CAAspectRatioOptions().GetAspectRatios();
            var order = new CAAspectRatioOptions().GetAspectRatioOrder();
            foreach (string ratioKey in order)
            {
                CASelectionItem item = new CASelectionItem(ratioKey);
                double ratio;
                // When the key has a ratio, the identifier becomes that double, which the movie
                // format later casts to `double`; otherwise the identifier is left as the
                // constructor set it.
                if (ratios.TryGetValue(ratioKey, out ratio))
                {
                    item.Identifier = ratio;
                }
                item.Label = CALocalize.Localize(ratioKey);
                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Container format choices; MP4 is first and so becomes the default selection in the movie
        /// options.
        /// </summary>
        public static List<CASelectionItem> FormatItems()
        {
            List<CASelectionItem> ret = new List<CASelectionItem>();

            CASelectionItem quality1 = new CASelectionItem(CAMovieFormat.MP4);
            quality1.Label = CALocalize.Localize("MP4");
            ret.Add(quality1);

            CASelectionItem quality2 = new CASelectionItem(CAMovieFormat.AVI);
            quality2.Label = CALocalize.Localize("AVI");
            ret.Add(quality2);

            CASelectionItem quality3 = new CASelectionItem(CAMovieFormat.WMV);
            quality3.Label = CALocalize.Localize("WMV");
            ret.Add(quality3);

            CASelectionItem quality4 = new CASelectionItem(CAMovieFormat.VP9);
            quality4.Label = CALocalize.Localize("VP9");
            ret.Add(quality4);

            CASelectionItem quality5 = new CASelectionItem(CAMovieFormat.HVEC);
            quality5.Label = CALocalize.Localize("HVEC");
            ret.Add(quality5);

            CASelectionItem quality6 = new CASelectionItem(CAMovieFormat.AV1);
            quality6.Label = CALocalize.Localize("AV1");
            ret.Add(quality6);

            return ret;
        }
    }

    /// <summary>
    /// Movie export whose options are built once per instance and cached, so choices made in the
    /// chooser persist across format switches.
    /// </summary>
    class CAExportFormatTypeMovie : CAExportFormat
    {
        List<CAExportFormatOptions> formatOptions = null;

        internal CAExportFormatTypeMovie(CAProject project) : base(project)
        {
        }

        /// <summary>
        /// Starts from 720 on the short side, e.g. aspect 1.5 gives 1080x720, aspect 0.5 gives
        /// 720x1440, aspect 1 gives 720x720, then scales and caps by quality.
        /// </summary>
        private CASize GetSize(CAProject.CAProjectStoreImageQuality quality, double aspectRatio)
        {
            CASize ret;

            if (aspectRatio > 1)
            {
                ret = new CASize(720 * aspectRatio, 720);
            }
            else if (aspectRatio == 1)
            {
                ret = new CASize(720, 720);
            } 
            else
            {
                ret = new CASize(720, 720 * (1 / aspectRatio));
            }

            // Self scale
            if (quality == CAProject.CAProjectStoreImageQuality.HD || quality == CAProject.CAProjectStoreImageQuality.HQ)
            {
                // HD/HQ: 1.5x then long side set to 1920, e.g. 1080x720 becomes 1620x1080 and then
                // 1920x1280.
                ret = new CASize(ret.Width * 1.5, ret.Height * 1.5);
                ret = LimitMaxSizeTo(1920, 1080, ret);
            }
            else if (quality == CAProject.CAProjectStoreImageQuality.UHDTV4K || quality == CAProject.CAProjectStoreImageQuality.UHDTV4KPlus)
            {
                // 4K tiers: 3x then long side set to 3840, e.g. 1080x720 becomes 3240x2160 and
                // then 3840x2560.
                ret = new CASize(ret.Width * 3, ret.Height * 3);
                ret = LimitMaxSizeTo(3840, 2880, ret);
            }
            else
            {
                // Other qualities cap at 1280, e.g. 720x1440 exceeds on height and becomes
                // 640x1280; 720x720 stays as is.
                ret = LimitMaxSizeTo(1280, 1080, ret);
            }

            // Rounds each side to the nearest even number, e.g. 853.5 would become 854.
            return new CASize(2 * Math.Round(ret.Width / 2), 2 * Math.Round(ret.Height / 2));
        }

        public override CAShareFormat GetShareFormat()
        {
            return new CAShareFormatMovie();
        }

        /// <summary>
        /// Reads the four option groups by position, so their order here must match the order
        /// `GetFormatOptions` adds them: aspect ratio, quality, format, watermark.
        /// </summary>
        public override CAExport PrepareExport()
        {
            var ret = new CAExportMovie(this.mProject);
            if (this.formatOptions == null)
            {
                this.formatOptions = this.GetFormatOptions();
            }
            // Casts assume each selected identifier has the type its list put there: double ratio,
            // quality enum, `CAMovieFormat` and bool.
            var aspectRatio = (double)this.formatOptions[0].Selected.Identifier;
            var quality = (CAProject.CAProjectStoreImageQuality)this.formatOptions[1].Selected.Identifier;
            ret.size = this.GetSize(quality, aspectRatio);
            ret.isWatermark = (bool)this.formatOptions[3].Selected.Identifier;
            var format = (CAMovieFormat)this.formatOptions[2].Selected.Identifier;
            ret.movieFormat = format;
            return ret;
        }

        /// <summary>
        /// Returns the cached list on later calls, keeping the same `CAExportFormatOptions` objects
        /// the chooser's combo boxes write to.
        /// </summary>
        public override List<CAExportFormatOptions> GetFormatOptions()
        {
            if (this.formatOptions != null)
            {
                return this.formatOptions;
            }
            this.formatOptions = new List<CAExportFormatOptions>();
            // Aspect Ratio
            List<CASelectionItem> aspectRatioItems = CAExportFormat.AspectItems();
            CASelectionItem aspectRatioItem = aspectRatioItems[0];
            bool isMask = this.mProject.IsMask;
            double maskRatio = this.mProject.MaskRatio;
            // For a masked project, preselects the first aspect item whose ratio nearly equals the
            // mask ratio; otherwise, or with no match, the first aspect item stays selected.
            if (isMask)
            {
                foreach (CASelectionItem item in aspectRatioItems)
                {
                    if (CAMath.CompareNearlyEqual((double)item.Identifier, maskRatio))
                    {
                        aspectRatioItem = item;
                        break;
                    }
                }
            }
            CAExportFormatOptions aspectRatio = new CAExportFormatOptions(CALocalize.Localize("Aspect Ratio"), new CAColorIcon() { Icon = CAIconProvider.CAIcon.AspectRatio, color = CAColor.SytemIndigo }, aspectRatioItems, aspectRatioItem);
            this.formatOptions.Add(aspectRatio);

            // Quality
            List<CASelectionItem> qualityItems = CAExportFormat.QualityItems();

            CAProject.CAProjectStoreImageQuality currentQuality = this.mProject.StoreImageQuality;

            CASelectionItem qualityItem = qualityItems[0];
            // Preselects the project's stored quality; a quality with no item here, such as
            // UHDTV4KPlus, falls back to the first item (SD).
            foreach (CASelectionItem item in qualityItems)
            {
                if ((CAProject.CAProjectStoreImageQuality)item.Identifier == currentQuality)
                {
                    qualityItem = item;
                    break;
                }
            }
            CAExportFormatOptions quality = new CAExportFormatOptions(CALocalize.Localize("Quality"), new CAColorIcon() { Icon = CAIconProvider.CAIcon.Quality4K, color = CAColor.SytemCyan }, qualityItems, qualityItem);
            this.formatOptions.Add(quality);

            // Share Format
            List<CASelectionItem> shareFormatItems = CAExportFormat.FormatItems();
            CASelectionItem shareFormatItem = shareFormatItems[0];

            CAExportFormatOptions shareFormat = new CAExportFormatOptions(CALocalize.Localize("Format"), new CAColorIcon() { Icon = CAIconProvider.CAIcon.File, color = CAColor.Grey }, shareFormatItems, shareFormatItem);
            this.formatOptions.Add(shareFormat);

            // Watermark
            List<CASelectionItem> watermarkItems = new List<CASelectionItem>();
            CASelectionItem watermarkNone = new CASelectionItem(false);
            watermarkNone.Label = CALocalize.Localize("None");
            watermarkItems.Add(watermarkNone);
            CASelectionItem watermarkYes = new CASelectionItem(true);
            watermarkYes.Label = CALocalize.Localize("Made with");
            watermarkYes.Imagelabel = "N";
            watermarkItems.Add(watermarkYes);
            // Watermark defaults to the `false` item labelled "None".
            CASelectionItem watermarkItem = watermarkItems[0];


            CAExportFormatOptions watermark = new CAExportFormatOptions(CALocalize.Localize("Watermark"), new CAColorIcon() { Icon = CAIconProvider.CAIcon.Watermark, color = CAColor.Grey }, watermarkItems, watermarkItem);
            this.formatOptions.Add(watermark);

            return this.formatOptions;
        }
    }

    /// <summary>
    /// Project export has no options; it exports the whole project.
    /// </summary>
    class CAExportFormatTypeProject : CAExportFormat
    {
        internal CAExportFormatTypeProject(CAProject project) : base(project)
        {
        }

        public override CAShareFormat GetShareFormat()
        {
            return new CAShareFormatProject();
        }

        public override CAExport PrepareExport()
        {
            return new CAExportProject(this.mProject);
        }
    }

    /// <summary>
    /// Exports every image as a zip; uses the base's empty option list.
    /// </summary>
    class CAExportFormatTypeAllImages: CAExportFormat
    {
        internal CAExportFormatTypeAllImages(CAProject project) : base(project)
        {
        }

        public override CAShareFormat GetShareFormat()
        {
            return new CAShareFormatAllImages();
        }

        public override CAExport PrepareExport()
        {
            return new CAExportAllImagesAsZip(this.mProject);
        }
    }
}
