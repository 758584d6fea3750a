/*
 * Exports the project as a PDF flip book, one page per sampled frame, into a freshly cleaned
 * render cache folder, and returns the file's path. Frames are thinned to at most 50 evenly spaced
 * positions and rendered at 300 DPI for the millimetre page size. Each rendered image is drawn
 * scaled to fit the page, aligned to the left border and centred vertically. An empty project
 * throws, and nothing is caught, so cancellation and other errors reach the caller.
 */
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Stop_Motion_Studio.Filter;
using Stop_Motion_Studio.Share;
using StopMotionStudio.Filter;
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;

namespace Stop_Motion_Studio.Share
{
    class CAExportFlipBook : CAExport
    {
        /// <summary>
        /// Page size in millimetres; it sets both the PDF page dimensions and the render
        /// resolution.
        /// </summary>
        public CASize size;
        /// <summary>
        /// Millimetres kept free on the page's right side; zero or negative values mean no margin.
        /// </summary>
        public double thumbMarginWidth;
        /// <summary>
        /// Millimetres of border on each side of the image; zero or negative values mean no border.
        /// </summary>
        public double broderWidth;

        internal CAExportFlipBook(CAProject project) : base(project)
        {
        }

        public override async Task<string?> Export(System.Threading.CancellationToken ct = default)
        {
            var validProjectName = CAFileManager.MakeValidFileName(this.mProject.Name);
            var fileName = string.Format("{0}.{1}", validProjectName, "pdf");
            var frames = this.mProject.GetFrameList().GetExpandedFrameListWithoutCaptureFrame();
            int MAX_FRAMES = 50;
            int count = frames.Count;
            if (count <= 0) throw new InvalidOperationException("No frames found in project.");
            
            // Sampling example: 120 frames give offset 2 and 50 renders at indices 0, 2, … 98, so
            // the highest index always stays below count.
            var offset = count > MAX_FRAMES ? (count / MAX_FRAMES) : 1;
            int renderCount = Math.Min(MAX_FRAMES, count);

            StorageFolder tempFolder = await CAExport.GetCleanRenderCacheFolderAsync();
            StorageFile flipbookFile = await tempFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
            PdfDocument document = new PdfDocument();
            document.Info.Title = this.mProject.Name;

            ct.ThrowIfCancellationRequested();

                double marginInPixel = this.thumbMarginWidth > 0 ? XUnit.FromMillimeter(this.thumbMarginWidth).Point : 0;
                double borderWidth = this.broderWidth > 0 ? XUnit.FromMillimeter(this.broderWidth).Point : 0;
                
                // Calculate render size based on millimetres at 300 DPI
                double width = size.Width / 25.4 * 300d;
                double height = size.Height / 25.4 * 300d;
                // At 300 DPI, a 60 mm edge becomes 60 / 25.4 × 300 ≈ 708.7 pixels.
                CASize imageSize = new CASize(width, height);

                var filterString = this.mProject.Filter;
                var filter = filterString != null ? CAFilterFactory.GetFilter(filterString) : null;
                CARenderImageProducer renderProducer = new CARenderImageProducer(this.mProject, filter, false);

                await renderProducer.Prepare();
                ct.ThrowIfCancellationRequested();

                for (int i = 0; i < renderCount; i++)
                {
                    ct.ThrowIfCancellationRequested();
                    
                    int currentFrame = (i * offset);
                    var frame = frames[currentFrame];
                    var rendered = await renderProducer.GetRenderedImageFileForFrame(frame, imageSize, i, renderCount);

                    // Pages are added, and progress advances, only for frames that rendered, so
                    // the page count can fall short of renderCount.
                    if (rendered != null)
                    {
                        DLog.Debug($"CAImagesExportRenderer: Render frame {i}");
                        
                        // Add a page
                        PdfPage page = document.AddPage();
                        page.Width = XUnit.FromMillimeter(size.Width);
                        page.Height = XUnit.FromMillimeter(size.Height);

                        // Get an XGraphics object for drawing
                        using (XGraphics gfx = XGraphics.FromPdfPage(page))
                        {
                            // Load image
                            using (XImage image = XImage.FromFile(rendered.Path))
                            {
                                double pageWidth = page.Width.Point;
                                double pageHeight = page.Height.Point;

                                // The margin is taken once and the border twice: a 100 mm page
                                // (283.46 pt) with a 10 mm margin and a 2 mm border leaves 283.46
                                // − 28.35 − 11.34 ≈ 243.8 pt.
                                double contentWidth = pageWidth - marginInPixel - (borderWidth * 2);
                                double contentHeight = pageHeight - (borderWidth * 2);

                                double imageWidth = image.PixelWidth;
                                double imageHeight = image.PixelHeight;

                                // The smaller ratio fits the image inside the content box while
                                // keeping its aspect ratio.
                                double ratio = Math.Min(contentWidth / imageWidth, contentHeight / imageHeight);
                                double targetWidth = imageWidth * ratio;
                                double targetHeight = imageHeight * ratio;
                                
                                // Left-aligning at the border leaves the margin as blank space to
                                // the right of the image.
                                double targetX = borderWidth;
                                double targetY = (pageHeight - targetHeight) / 2;

                                // Draw image
                                gfx.DrawImage(image, targetX, targetY, targetWidth, targetHeight);
                            }
                        }
                        UpdateProgress((float)(i + 1) / renderCount);
                    }
                }

                // PdfSharp writes straight to the StorageFile's path, which was created empty
                // above.
                document.Save(flipbookFile.Path);
                
            return flipbookFile.Path;
        }
    }
}
