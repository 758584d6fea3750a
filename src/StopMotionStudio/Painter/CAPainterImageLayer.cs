/*
 * Provides a painter layer that draws a single bitmap, optionally run through a named filter, onto
 * a Win2D CanvasControl inside a centred grid. SetImage, SetFilter and Load all go through
 * BakeCanvasBitmap. That method turns the source bitmap into a cached GPU CanvasBitmap, which
 * OnDraw, RenderThumbnail and Rasterize then draw. The source SoftwareBitmap is never filtered in
 * place, so changing the filter always starts again from the unfiltered image. Encoding writes the
 * filter name, the "FRAME" marker for the plain image type, and PNG bytes on request.
 */
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Stop_Motion_Studio.Filter;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;

namespace StopMotionStudio.Painter
{
    internal class CAPainterImageLayer : CAPainterMediaLayer
    {
        protected Grid mGrid;
        protected CanvasControl mCanvasControl;
        /// <summary>
        /// mBitmap holds the unfiltered source, and mCanvasBitmap holds the filtered and converted
        /// copy that is actually drawn.
        /// </summary>
        protected SoftwareBitmap mBitmap;
        private CanvasBitmap mCanvasBitmap;
        private string mFilterName;

        public CAPainterImageLayer(CASize size) : base(size)
        {
            this.Background = new SolidColorBrush(Colors.Transparent);

            mGrid = new Grid();
            mGrid.HorizontalAlignment = HorizontalAlignment.Center;
            mGrid.VerticalAlignment = VerticalAlignment.Center;
            mGrid.Width = size.Width;
            mGrid.Height = size.Height;
            mGrid.Background = new SolidColorBrush(Colors.Transparent);
            mGrid.CenterPoint = new Vector3((float)(size.Width / 2), (float)(size.Height / 2), 0);

            this.Children.Add(mGrid);

            mCanvasControl = new CanvasControl();
            mCanvasControl.HorizontalAlignment = HorizontalAlignment.Stretch;
            mCanvasControl.VerticalAlignment = VerticalAlignment.Stretch;
            // The canvas ignores hit tests, so pointer input reaches the grid and the layer
            // beneath it.
            mCanvasControl.IsHitTestVisible = false;
            mCanvasControl.Draw += OnDraw;
            mGrid.Children.Add(mCanvasControl);

            EncodeDefault();
        }

        public override FrameworkElement GetElementToTransform()
        {
            return mGrid;
        }

        private void OnDraw(CanvasControl sender, CanvasDrawEventArgs args)
        {
            // The canvas is cleared first so that, with no bitmap baked, the layer stays
            // transparent.
            args.DrawingSession.Clear(Colors.Transparent);

            if (mCanvasBitmap == null)
            {
                return;
            }

            // The image is stretched to the control's actual size, with no aspect-ratio
            // correction.
            args.DrawingSession.DrawImage(mCanvasBitmap, new Rect(0, 0, sender.ActualWidth, sender.ActualHeight));
        }

        /// <summary>
        /// This method rebuilds mCanvasBitmap from mBitmap and mFilterName. With no source bitmap
        /// it returns and leaves any earlier cached bitmap in place.
        /// </summary>
        private void BakeCanvasBitmap()
        {
            if (mBitmap == null)
            {
                return;
            }

            CanvasDevice device = CanvasDevice.GetSharedDevice();

            SoftwareBitmap useSoftwareBitmap = this.mBitmap;
            if (!string.IsNullOrEmpty(mFilterName))
            {
                // The copy keeps mBitmap unfiltered, so a later filter change or a cleared filter
                // starts from the original. An unknown filter name leaves the copy unchanged.
                useSoftwareBitmap = SoftwareBitmap.Copy(this.mBitmap);
                StopMotionStudio.Filter.CABitmapFilter filter = CAFilterFactory.GetFilter(mFilterName);
                if (filter != null)
                {
                    filter.Process(useSoftwareBitmap);
                }
            }

            // The bitmap is converted to BGRA8 premultiplied before the CanvasBitmap is created.
            // The old CanvasBitmap is disposed only after that conversion.
            SoftwareBitmap sbmp = SoftwareBitmap.Convert(useSoftwareBitmap, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
            this.mCanvasBitmap?.Dispose();
            this.mCanvasBitmap = CanvasBitmap.CreateFromSoftwareBitmap(device, sbmp);

            // Invalidate makes the control raise Draw again so it shows the new bitmap.
            this.mCanvasControl?.Invalidate();

            OnPropertyChanged();
        }

        /// <summary>
        /// The baked bitmap is scaled to exactly width by height at 96 DPI, for example 1920x1080
        /// into 160x160 with no letterboxing. The result is null if nothing has been baked yet.
        /// </summary>
        public override async Task<ImageSource> RenderThumbnail(int width, int height)
        {
            if (mCanvasBitmap == null)
            {
                return null;
            }

            CanvasDevice device = CanvasDevice.GetSharedDevice();
            using (CanvasRenderTarget rt = new CanvasRenderTarget(device, width, height, 96))
            {
                using (CanvasDrawingSession ds = rt.CreateDrawingSession())
                {
                    ds.Clear(Colors.Transparent);
                    ds.DrawImage(mCanvasBitmap, new Rect(0, 0, width, height));
                }

                SoftwareBitmap sbmp = await SoftwareBitmap.CreateCopyFromSurfaceAsync(rt, BitmapAlphaMode.Premultiplied);
                SoftwareBitmapSource bmpSource = new SoftwareBitmapSource();
                await bmpSource.SetBitmapAsync(sbmp);

                return bmpSource;
            }
        }

        public override Task<CanvasRenderTarget> Rasterize()
        {
            if (mCanvasBitmap == null)
            {
                return Task.FromResult<CanvasRenderTarget>(null);
            }

            CanvasDevice device = CanvasDevice.GetSharedDevice();
            // The target takes the grid's current size, set by the constructor or by SetImageSize,
            // at 96 DPI. It is returned without being disposed.
            CanvasRenderTarget rt = new CanvasRenderTarget(device, (float)mGrid.Width, (float)mGrid.Height, 96);
            using (CanvasDrawingSession ds = rt.CreateDrawingSession())
            {
                ds.Clear(Colors.Transparent);
                ds.DrawImage(mCanvasBitmap, new Rect(0, 0, mGrid.Width, mGrid.Height));

                return Task.FromResult<CanvasRenderTarget>(rt);
            }
        }

        /// <summary>
        /// This only resizes the grid and the canvas and moves the pivot back to the centre. The
        /// cached bitmap is not rebaked, and OnDraw stretches it to the new size.
        /// </summary>
        public void SetImageSize(CASize size)
        {
            mGrid.Width = size.Width;
            mGrid.Height = size.Height;
            mGrid.CenterPoint = new Vector3((float)(size.Width / 2), (float)(size.Height / 2), 0);
            mCanvasControl.Width = size.Width;
            mCanvasControl.Height = size.Height;
        }

        /// <summary>
        /// Setting the image bakes it at once with the current filter.
        /// </summary>
        internal void SetImage(SoftwareBitmap image)
        {
            this.mBitmap = image;
            BakeCanvasBitmap();
        }

        public void SetFilter(string filter)
        {
            // The new filter is applied to the current source right away, and an empty or null
            // name bakes the unfiltered image.
            this.mFilterName = filter;
            BakeCanvasBitmap();
        }

        public string GetFilter()
        {
            return this.mFilterName;
        }

        /// <summary>
        /// The image returned is the unfiltered source, not the filtered bitmap that is drawn.
        /// </summary>
        public SoftwareBitmap GetImage()
        {
            return this.mBitmap;
        }

        public override async Task Load(Dictionary<string, object> dict)
        {
            await base.Load(dict);

            if (dict.ContainsKey("image-data"))
            {
                // The embedded PNG is baked with the filter already set, because "filtername" is
                // read only after this step.
                SoftwareBitmap sbmp = await CAFileManager.GetSoftwareBitmapFromPngData(dict["image-data"] as byte[]);
                SetImage(sbmp);
            }

            if (dict.ContainsKey("filtername"))
            {
                // The filter name is stored without baking, and the final bake below applies it.
                this.mFilterName = System.Convert.ToString(dict["filtername"]);
            }

            if (dict.ContainsKey("image"))
            {
                string filename = System.Convert.ToString(dict["image"]);
                // "FRAME" marks an image supplied from outside. Any other value is looked up as an
                // asset file, and a missing file is only logged.
                if (filename.CompareTo("FRAME") != 0)
                {
                    string filePath = CAFileManager.GetAssetFile(filename);
                    if (System.IO.File.Exists(filePath))
                    {
                        SoftwareBitmap sbmp = await CAFileManager.GetSoftwareBitmapFromFileAsync(filePath);
                        SetImage(sbmp);
                    }
                    else
                    {
                        calvirix.stopmotionstudio.log.DLog.Debug("Image file not found: " + filename);
                    }
                }
            }

            // The final bake applies the loaded filter to whichever image was set last. If no
            // image was loaded, the cached bitmap stays as it was.
            this.BakeCanvasBitmap();
        }

        public override async Task<Dictionary<string, object>> Encode(bool withData = false)
        {
            Dictionary<string, object> dict = await base.Encode();

            if (!string.IsNullOrEmpty(this.mFilterName))
            {
                dict.Add("filtername", this.mFilterName);
            }

            // Only the plain Image type writes the "FRAME" marker. A subclass that reports another
            // type does not write it.
            if (this.GetPainterLayerType() == CAPainterLayerType.Image)
            {
                dict.Add("image", "FRAME");
            }

            if (withData == true)
            {
                // The PNG bytes are added only if the conversion returned data.
                byte[] data = await CAFileManager.GetPngDataFromSoftwareBitmap(this.mBitmap);
                if (data != null)
                {
                    dict.Add("image-data", data);
                }
            }

            return dict;
        }

        public override CAPainterLayerType GetPainterLayerType()
        {
            return CAPainterLayerType.Image;
        }

        public override string GetDefaultLayerName()
        {
            return "Frame";
        }

        public override Stop_Motion_Studio.Util.CAIconProvider.CAIcon GetLayerIcon()
        {
            return Stop_Motion_Studio.Util.CAIconProvider.CAIcon.FrameSelected;
        }

        public override bool CanCopy()
        {
            return false;
        }

        public override bool CanDelete()
        {
            return true;
        }
    }
}
