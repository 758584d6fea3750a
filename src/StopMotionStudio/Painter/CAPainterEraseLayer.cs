/*
 * Provides the garbage-matte erase layer by wrapping a single CAPainterEraseCanvas, sized to the
 * layer, that does the actual painting, masking and rasterizing. Almost every member forwards to
 * that canvas: the brush, the masking image, matte visibility, rasterizing and the transform
 * target all go to it. Loading passes one dictionary to both the base layer and the canvas.
 * Encoding merges the canvas's keys into the base layer's dictionary. Translation and tap handling
 * do nothing here.
 */
using calvirix.stopmotion.frameeditor;
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using StopMotionStudio.Painter;
using Windows.Graphics.Imaging;
using Windows.UI.Popups;
using calvirix.stopmotionstudio.log;

namespace StopMotionStudio.Painter
{
    internal class CAPainterEraseLayer : CAPainterLayer
    {
        private CAPainterEraseCanvas mPainterCanvas;

        public CAPainterEraseLayer(CASize size) : base(size)
        {
            // The canvas is pinned top-left at the layer's full size, with its transform pivot at
            // the centre, so it covers the layer exactly.
            mPainterCanvas = new CAPainterEraseCanvas(size);
            mPainterCanvas.HorizontalAlignment = HorizontalAlignment.Left;
            mPainterCanvas.VerticalAlignment = VerticalAlignment.Top;
            mPainterCanvas.Width = size.Width;
            mPainterCanvas.Height = size.Height;
            mPainterCanvas.CenterPoint = new Vector3((float)(size.Width / 2), (float)(size.Height / 2), 0);
            this.Children.Add(mPainterCanvas);

            // Runs only after the canvas is built and added as a child.
            EncodeDefault();
        }

        internal void SetBrush(CATool brush)
        {
            mPainterCanvas.SetBrush(brush);
        }

        internal void SetMaskingImage(SoftwareBitmap image)
        {
            mPainterCanvas.SetOriginalImage(image);
        }

        public void ShowGarbageMatte(bool isShown)
        {
            mPainterCanvas.ShowGarbageMatte(isShown);
        }


        public override FrameworkElement GetElementToTransform()
        {
            return mPainterCanvas;
        }

        public override bool HandleTapped()
        {
            // nothing to do
            return true;
        }

        public override void SetTranslation(double x, double y, double scale, double angle)
        {
            // not supported
        }

        public override Task<CanvasRenderTarget> Rasterize()
        {
            return mPainterCanvas.Rasterize();
        }

        public override async Task Load(Dictionary<string, object> dict)
        {
            await base.Load(dict);
            // The base layer and the canvas read the same dictionary, so their keys must not
            // collide.
            await mPainterCanvas.Load(dict);
        }

        public override async Task<Dictionary<string, object>> Encode(bool withData = false)
        {
            Dictionary<string, object> dict = await base.Encode();
            Dictionary<string, object> d2 = await mPainterCanvas.Encode();
            // Dictionary.Add throws ArgumentException if a canvas key already exists in the base
            // layer's dictionary, so the two key sets must stay distinct.
            foreach (string key in d2.Keys)
            {
                dict.Add(key, d2[key]);
            }

            return dict;
        }

        public override CAPainterLayer.CAPainterLayerType GetPainterLayerType()
        {
            return CAPainterLayer.CAPainterLayerType.Erase;
        }

        public override string GetDefaultLayerName()
        {
            return "Garbage Matte";
        }

        public override Stop_Motion_Studio.Util.CAIconProvider.CAIcon GetLayerIcon()
        {
            return Stop_Motion_Studio.Util.CAIconProvider.CAIcon.Eraser;
        }
    }
}
