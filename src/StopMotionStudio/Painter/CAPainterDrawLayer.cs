/*
 * Wraps a single painter canvas as a drawing layer and forwards rasterizing, thumbnails, loading
 * and encoding to it. The canvas is centred, sized to the layer and pivots around its middle, and
 * its property changes are re-raised as the layer's own. Switching tools controls whether the
 * canvas takes pointer input, and leaving the selection tool commits any pending canvas transform.
 * Encoding and enabling or disabling the layer also commit that transform first, so saved data
 * matches what is shown.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using Windows.Foundation;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics.Imaging;
using StopMotionStudio.Painter;
using Stop_Motion_Studio.Util;

namespace StopMotionStudio.Painter
{
    internal class CAPainterDrawLayer : CAPainterLayer
    {
        private CAPainterCanvas mPainterCanvas;
        /// <summary>
        /// Only the tool type is copied into this instance by SetBrush; the caller's tool object is
        /// handed to the canvas but not kept here.
        /// </summary>
        private CATool mBrush = new CATool();
        public CAPainterDrawLayer(CASize size)
            : base(size)
        {
            this.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);

            mPainterCanvas = new CAPainterCanvas(size);
            mPainterCanvas.HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Center;
            mPainterCanvas.VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Center;
            mPainterCanvas.Width = size.Width;
            mPainterCanvas.Height = size.Height;
            // The pivot is the canvas middle: a 1920x1080 size gives (960, 540, 0), so scale and
            // rotation act around the centre.
            mPainterCanvas.CenterPoint = new System.Numerics.Vector3((float)(size.Width / 2), (float)(size.Height / 2), 0);
            base.Children.Add(mPainterCanvas);
            mPainterCanvas.PropertyChanged += MPainterCanvas_PropertyChanged;

            // Runs last, after mPainterCanvas is created, sized and wired to the change handler.
            EncodeDefault();
        }

        private void MPainterCanvas_PropertyChanged(System.Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged();
        }

        internal void SetBrush(CATool brush)
        {
            // Only a change from the selection tool to a different tool bakes the transform;
            // selection to selection, or between drawing tools, leaves it pending.
            if (mBrush != null && mBrush.GetBrushType() == CATool.CAToolType.CAToolTypeSelection && brush.GetBrushType() != CATool.CAToolType.CAToolTypeSelection)
            {
                mPainterCanvas.BakeTransformAndReset();
            }

            mBrush.SetBrushType(brush.GetBrushType());

            // While selecting, the canvas takes no hit testing, so pointer input does not reach
            // its drawing handlers.
            if (brush.GetBrushType() == CATool.CAToolType.CAToolTypeSelection)
            {
                mPainterCanvas.IsHitTestVisible = false;
            }
            else
            {
                mPainterCanvas.IsHitTestVisible = true;
            }
            mPainterCanvas.SetBrush(brush);
        }
        internal void SetMaskingImage(SoftwareBitmap image)
        {
            this.mPainterCanvas.SetMaskingImage(image);
        }
        public override Microsoft.UI.Xaml.FrameworkElement GetElementToTransform()
        {
            return mPainterCanvas;
        }
        public override bool HandleTapped()
        {
            // A tap counts as handled for every tool except selection.
            if (mBrush.GetBrushType() != CATool.CAToolType.CAToolTypeSelection)
            {
                return true;
            }
            return false;
        }

        public override Task<CanvasRenderTarget> Rasterize()
        {
            return mPainterCanvas.Rasterize();
        }

        public override async Task<Microsoft.UI.Xaml.Media.ImageSource> RenderThumbnail(int width, int height)
        {
            return await mPainterCanvas.RenderThumbnail(width, height);
        }

        public override async Task Load(System.Collections.Generic.Dictionary<string, object> dict)
        {
            await base.Load(dict);
            await mPainterCanvas.Load(dict);
        }
        public override async Task<Dictionary<string, object>> Encode(bool withData = false)
        {
            // Baking before encoding makes the stored canvas data include any move or scale still
            // held as a transform.
            mPainterCanvas.BakeTransformAndReset();
            var dict = await base.Encode();

            Dictionary<string, object> canvasdict = await mPainterCanvas.Encode();
            // Canvas keys are merged into the base dictionary; Dictionary.Add throws if a canvas
            // key repeats a base key.
            foreach (string k in canvasdict.Keys)
            {
                dict.Add(k, canvasdict[k]);
            }
            return dict;
        }

        public override void SetEnabled(bool v)
        {
            // The transform is committed before the enabled state changes, so it cannot be left
            // pending on a disabled layer.
            mPainterCanvas.BakeTransformAndReset();
            base.SetEnabled(v);
        }

        public override CAPainterLayer.CAPainterLayerType GetPainterLayerType()
        {
            return CAPainterLayer.CAPainterLayerType.Drawing;
        }

        public override string GetDefaultLayerName()
        {
            return "Drawing";
        }

        public override CAIconProvider.CAIcon GetLayerIcon()
        {
            return Stop_Motion_Studio.Util.CAIconProvider.CAIcon.Drawing;
        }
    }
}
