using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Graphics.Canvas;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage.Streams;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;


// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace StopMotionStudio.Painter
{
    /// <summary>
    /// Painter page
    /// </summary>
    public partial class CAPainterPage : Page
    {
        /// <summary>
        /// Add a layer with the clipboard content before a layer.
        /// Does nothing if the clipboard contains no layer.
        /// </summary>
        /// <param name="beforelayer">Inster position.</param>
        private async Task AddLayerFromPasteboardBeforeLayerAsync(CAPainterLayer beforelayer)
        {
            // check if pasteboard has a valid data
            DataPackageView contnet = Clipboard.GetContent();
            // The clipboard format id must match the one written in SetClipboardOfSelectedLayers,
            // or pasting finds nothing.
            if (!contnet.Contains("com.calvirix.layers.data"))
            {
                DLog.Debug("No valid pasteboard data.");
                return;
            }
            // get pasteboard data
            object data = await contnet.GetDataAsync("com.calvirix.layers.data");
            // Only a stream payload is read; any other object type under this format is ignored.
            IRandomAccessStream stream = data as IRandomAccessStream;
            if (stream == null)
            {
                DLog.Debug("Clipboard data is not in expected stream format.");
                return;
            }
            
            // get xml from pasteboard
            string xml;
            // Reading starts at position 0 regardless of the stream's current position, and the
            // whole stream is loaded at once.
            using (DataReader reader = new DataReader(stream.GetInputStreamAt(0)))
            {
                // The cast to UInt32 limits one read to 4 GiB; the buffer is sized from the same
                // Size value.
                await reader.LoadAsync((UInt32)stream.Size);
                byte[] buffer = new byte[stream.Size];
                reader.ReadBytes(buffer);
                xml = Encoding.UTF8.GetString(buffer);
            }

            // get dicitionary with infomations
            Dictionary<string, object> info = CAFileManager.GetDictonaryFromXML(xml);
            // A null dictionary means the XML could not be parsed, so nothing is pasted.
            if (info == null)
            {
                DLog.Debug("Failed to deserialize clipboard XML data.");
                return;
            }

            // get layer informations from clipborad
            object[] layerInfos = (object[])info["layer"];

            // add layer from clipboard
            List<object> layerMutable = new List<object>(layerInfos);
            for (int i = 0; i < layerMutable.Count; i++)
            {
                // load or create layers
                Dictionary<string, object> dLayer = layerMutable[i] as Dictionary<string, object>;
                // An Erase entry is loaded into the active layer instead of creating a new one,
                // and the return ends the paste, so entries after it are skipped.
                CAPainterLayer.CAPainterLayerType layertype = (CAPainterLayer.CAPainterLayerType)dLayer["layer-type"];

                // load current layer
                if (layertype == CAPainterLayer.CAPainterLayerType.Erase)
                {
                    await GetActiveLayer().Load(dLayer);
                    return;
                }
                else
                {
                    // create new layer and insert in canvas
                    CAPainterLayer layer = CreateLayerWithType(layertype);
                    // Types that CreateLayerWithType cannot build are skipped and the remaining
                    // entries still paste.
                    if (layer == null) continue;
                    await layer.Load(dLayer);
                    // The index is looked up on every pass, so each pasted layer goes right after
                    // beforelayer. With clipboard layers A then B, the result reads beforelayer,
                    // B, A. If beforelayer is not in the list, IndexOf gives -1 and the insert
                    // index becomes 0.
                    int index = GetLayers().IndexOf(beforelayer);
                    index++;
                    AddLayer(layer, index);
                }
            }
        }

        /// <summary>
        /// Being async void, callers cannot await completion, and errors before the clipboard call
        /// are not caught here.
        /// </summary>
        private async void SetClipboardOfSelectedLayers(List<CAPainterLayer> selectedLayers)
        {
            //Write the selected layer to the clipboard.

            // create xml with the selected layers informations
            List<object> layers = new List<object>();

            foreach (CAPainterLayer layer in selectedLayers)
            {
                // Layers that refuse copying are left out; if none remain, an empty "layer" list
                // is still written.
                if (layer.CanCopy() != true) continue;
                Dictionary<string, object> encodedLayer = await layer.Encode(true);
                layers.Add(encodedLayer);
            }
            string xml = CAFileManager.GetXMLFromDictionary(
                new Dictionary<string, object>() {
                    { "layer", layers}
                }
            );

            // clipboard data in a xml string (utf8)
            byte[] xmlData = Encoding.UTF8.GetBytes(xml);
            // The stream is handed to the clipboard package, so it is not disposed here.
            IRandomAccessStream stream = new InMemoryRandomAccessStream();
            
            // StoreAsync must finish before the writer is disposed, or the bytes may never reach
            // the stream.
            using (DataWriter writer = new DataWriter(stream.GetOutputStreamAt(0)))
            {
                writer.WriteBytes(xmlData);
                await writer.StoreAsync();
            }

            // create new datapackage with the data
            DataPackage dataPackage = new DataPackage();
            // Copy is the operation offered to paste targets.
            dataPackage.RequestedOperation = DataPackageOperation.Copy;  // this will enable copy
            // This is the same format id that AddLayerFromPasteboardBeforeLayerAsync checks for.
            dataPackage.SetData("com.calvirix.layers.data", stream);

            // write datapackage to the clipboard of the os
            try
            {
                // Clipboard failures are reported to the user here instead of being thrown to the
                // caller.
                await CAUtil.SetClipboardContentAsync(dataPackage);
            }
            catch (Exception e)
            {
                CAUtil.ShowErrorMessage(e, "CAProjectPainter", 1709);
            }
        }

        /// <summary>
        /// Rasterize the given layers. Will rasterize the layers in the given order in a image
        /// with the given size. Will use the opacity value of the layer.
        /// 
        /// Do not modify this image after rasterization.
        /// </summary>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image.</param>
        /// <param name="layers">List of laters.</param>
        /// <returns>Rasterisize image.</returns>
        async Task<Windows.Graphics.Imaging.SoftwareBitmap> RasterizeLayersAsync(int width, int height, List<CAPainterLayer> layers)
        {
            // The shared device is used so that the layer render targets come from the same device
            // as this target.
            CanvasDevice device = CanvasDevice.GetSharedDevice();
            using CanvasRenderTarget rasterizedImage = new CanvasRenderTarget(device, width, height, 96);
            using (CanvasDrawingSession session = rasterizedImage.CreateDrawingSession())
            {
                // Clearing to transparent leaves areas no layer covers empty in the result.
                session.Clear(Microsoft.UI.Colors.Transparent);
                // draw all layers in the session ob the bitmap
                foreach (CAPainterLayer layer in layers)
                {
                    // Only Collapsed layers are skipped. List order is draw order, so later layers
                    // paint over earlier ones.
                    if (layer.Visibility == Visibility.Collapsed) continue;
                    CanvasRenderTarget img = await layer.Rasterize();
                    if (img == null) continue;

                    // Draw the layer at the correct position on the bitmap
                    Matrix3x2 transform = layer.GetLayerTransformMatrix(width, height);
                    // Each layer's own matrix places it on the canvas; resetting to identity
                    // afterward keeps one layer's transform from leaking into the next.
                    session.Transform = transform;
                    session.DrawImage(img);
                    session.Transform = Matrix3x2.Identity;
                }
            }

            // copy the image to a SoftwareBitmap
            Windows.Graphics.Imaging.SoftwareBitmap softwareBitmap = await Windows.Graphics.Imaging.SoftwareBitmap.CreateCopyFromSurfaceAsync(
                rasterizedImage,
                Windows.Graphics.Imaging.BitmapAlphaMode.Premultiplied
            );

            return softwareBitmap;
        }

        /// <summary>
        /// Open the painter with a project and the mode. Additional parameters 
        /// </summary>
        /// <param name="e">Navigation arguments with the parameter dictionary</param>
         async protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The navigation parameter is expected to be a dictionary with "project" and "mode";
            // if either is missing, the lookup throws.
            base.OnNavigatedTo(e);
            DLog.Debug("Painter opened. Get parameter");

            // get project
            Dictionary<string, object> info = e.Parameter as Dictionary<string, object>;
            this.mProject = info["project"] as CAProject;

            // get view controller mode
            this.mMode = (CAPainterViewControllerMode)info["mode"];

            // get frame if available
            if (info.ContainsKey("frame"))
            {
                this.mFrame = info["frame"] as CAFrame;
           }

            // get the canvas size
            if (info.ContainsKey("size"))
            {
                // If "size" is absent, mCanvasSize keeps its earlier value.
                this.mCanvasSize = info["size"] as CASize;
            }

            // wait for page loaded
#pragma warning disable VSTHRD101 // Avoid unsupported async delegates
            void handler(object sender, RoutedEventArgs e)
            {
                // This call is not awaited, so the handler returns before page loading is done.
                CAPainterPage_LoadedAsync(sender, e);
                // remove handler to prevent mutliple calls
                this.Loaded -= handler;
            }
            // The handler removes itself after the first Loaded event, so repeated Loaded events
            // do not run setup again.
            this.Loaded += handler;
#pragma warning restore VSTHRD101 
        }

        // a dialog is open
        private static bool sDialogOpen = false;

        public async Task<ContentDialogResult> ShowDialogAsync(ContentDialog dialog, FrameworkElement element)
        {
            // The flag is static, so only one dialog can show across all painter pages. A second
            // request returns None without showing anything.
            if (sDialogOpen == true)
            {
                return ContentDialogResult.None;
            }
            
            // present the dialog
            dialog.XamlRoot = element.XamlRoot;
            // The finally block clears the flag even if ShowAsync throws, so later dialogs are not
            // blocked.
            sDialogOpen = true;
            try
            {
                ContentDialogResult result = await dialog.ShowAsync();
                return result;
            }
            finally
            {
                sDialogOpen = false;
            }
        }
    }
}
