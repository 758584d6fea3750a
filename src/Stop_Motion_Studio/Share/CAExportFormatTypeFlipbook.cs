/*
 * Describes a flipbook export. It builds the list of user-selectable options (paper size,
 * orientation, thumb space and border) once, and later turns the selected values into a configured
 * CAExportFlipBook renderer. GetFormatOptions caches the list in formatOptions, and PrepareExport
 * reads that list by position, so GetFormatOptions must run first and the option order must match
 * the indices read there. Each option's selected item carries its value as the item identifier,
 * which PrepareExport unboxes to the type it was created with.
 */
using System.Collections.Generic;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;

namespace Stop_Motion_Studio.Share
{
    class CAExportFormatTypeFlipbook : CAExportFormat
    {
        /// <summary>
        /// Null until the first GetFormatOptions call; later calls return this same list, so
        /// selections made on it persist.
        /// </summary>
        protected List<CAExportFormatOptions> formatOptions = null;

        internal CAExportFormatTypeFlipbook(CAProject project)
            : base(project)
        {
        }

        public override List<CAExportFormatOptions> GetFormatOptions()
        {
            if (formatOptions != null)
            {
                return formatOptions;
            }

            formatOptions = new List<CAExportFormatOptions>();

            // aspect options.
            List<CASelectionItem> aspects = AspectItems();
            // Takes the first aspect entry as the default, which assumes AspectItems returns at
            // least one item.
            CASelectionItem defaultAspect = aspects[0];
            new CAExportFormatOptions(
                CALocalize.Localize("Aspect Ratio"),
                new CAColorIcon
                {
                    Icon = CAIconProvider.CAIcon.AspectRatio,
                    color = CAColor.SytemIndigo
                },
                aspects,
                defaultAspect);


            // size options.
            List<CASelectionItem> sizes = new List<CASelectionItem>();
            // The A-series entries use the ISO dimensions in millimetres, width before height, and
            // no entry here is wider than it is tall.
            sizes.Add(new CASelectionItem(new CASize(148, 210), null, CALocalize.Localize("A5")));
            sizes.Add(new CASelectionItem(new CASize(105, 148), null, CALocalize.Localize("A6")));
            sizes.Add(new CASelectionItem(new CASize(74, 105), null, CALocalize.Localize("A7")));
            sizes.Add(new CASelectionItem(new CASize(100, 100), null, CALocalize.Localize("Square Letter")));
            sizes.Add(new CASelectionItem(new CASize(139.7, 215.9), null, CALocalize.Localize("Half Letter")));
            sizes.Add(new CASelectionItem(new CASize(108.05, 139.7), null, CALocalize.Localize("Quarter Letter")));
            // Index 2 makes A7 (74 × 105) the default paper size.
            CASelectionItem defaultSize = sizes[2];

            CAExportFormatOptions optSize = new CAExportFormatOptions(
                 CALocalize.Localize("Paper Size"),
                 new CAColorIcon
                 {
                     Icon = CAIconProvider.CAIcon.Book,
                     color = CAColor.SytemBlue
                 },
                 sizes,
                 defaultSize);

            formatOptions.Add(optSize);

            // orienation
            List<CASelectionItem> orientation = new List<CASelectionItem>();
            // The identifier is a bool that PrepareExport reads to decide whether to swap width
            // and height.
            CASelectionItem landScapeSelection = new CASelectionItem(true)
            {
                Label = CALocalize.Localize("Landscape")
            };
            orientation.Add(landScapeSelection);
            CASelectionItem portraitSelection = new CASelectionItem(false)
            {
                Label = CALocalize.Localize("Portrait")
            };
            orientation.Add(portraitSelection);
            CASelectionItem defaultOrientation = orientation[0];

            CAExportFormatOptions pageAlign = new CAExportFormatOptions(
                CALocalize.Localize("Orientation"),
                new CAColorIcon
                {
                    Icon = CAIconProvider.CAIcon.Rotate,
                    color = CAColor.SytemCyan
                },
                orientation,
                defaultOrientation);

            formatOptions.Add(pageAlign);

            // thumbmarginwidth
            List<CASelectionItem> thumbsizes = new List<CASelectionItem>();
            // The d suffix stores these values as boxed doubles; PrepareExport unboxes them with a
            // (double) cast, which would throw InvalidCastException on a boxed int.
            thumbsizes.Add(new CASelectionItem(0d, null, CALocalize.Localize("None")));
            thumbsizes.Add(new CASelectionItem(10d, null, CALocalize.Localize("Small")));
            thumbsizes.Add(new CASelectionItem(15d, null, CALocalize.Localize("Medium")));
            thumbsizes.Add(new CASelectionItem(20d, null, CALocalize.Localize("Large")));
            CASelectionItem defaultThumb = thumbsizes[0];

            CAExportFormatOptions thumbsize = new CAExportFormatOptions(
                 CALocalize.Localize("Thumb Space"),
                new CAColorIcon
                {
                    Icon = CAIconProvider.CAIcon.Mirror,
                    color = CAColor.Grey
                },
                thumbsizes,
                defaultThumb);

            formatOptions.Add(thumbsize);

            // broderwidth
            List<CASelectionItem> bordersizes = new List<CASelectionItem>();
            // Border widths follow the same boxed-double rule, and None (0) is the default.
            bordersizes.Add(new CASelectionItem(0d, null, CALocalize.Localize("None")));
            bordersizes.Add(new CASelectionItem(5d, null, CALocalize.Localize("Small")));
            bordersizes.Add(new CASelectionItem(10d, null, CALocalize.Localize("Medium")));
            bordersizes.Add(new CASelectionItem(15d, null, CALocalize.Localize("Large")));

            CASelectionItem defaultBorder = bordersizes[0];
            CAExportFormatOptions bordersize = new CAExportFormatOptions(
                 CALocalize.Localize("Border"),
                   new CAColorIcon
                   {
                       Icon = CAIconProvider.CAIcon.Mirror,
                       color = CAColor.Grey
                   },
                   bordersizes,
                   defaultBorder);

            formatOptions.Add(bordersize);

            return formatOptions;
        }

        /// <summary>
        /// Supplies the share-format descriptor whose title and image the format chooser shows for
        /// this export.
        /// </summary>
        public override CAShareFormat GetShareFormat()
        {
            return new CAShareFormatFlipBook();
        }

        public override CAExport PrepareExport()
        {
            CAExportFlipBook renderer = new CAExportFlipBook(mProject);
            // Position 0 is the paper size, because the list is built in the order size,
            // orientation, thumb space, border. If GetFormatOptions was never called,
            // formatOptions is null and this line throws.
            CASize size = (CASize)formatOptions[0].Selected.Identifier;
            bool isLandScape = (bool)formatOptions[1].Selected.Identifier;
            // Landscape swaps the portrait dimensions, so the default A7 of 74 × 105 becomes 105 ×
            // 74.
            if (isLandScape)
            {
                size = new CASize(size.Height, size.Width);
            }

            renderer.size = size;
            // Thumb space and border are passed through unchanged from the selected identifiers.
            renderer.thumbMarginWidth = (double)formatOptions[2].Selected.Identifier;
            renderer.broderWidth = (double)formatOptions[3].Selected.Identifier;

            return renderer;
        }
    }
}
