/*
 * Implements a painter layer that is a rectangle of one color. The constructor builds two nested
 * grids the size of the layer; the inner grid carries the color as its Background brush and is the
 * element returned for transforms, so moving, rotating or scaling the layer acts on it. The color
 * round-trips through Encode and Load under the "background-color" key. Rasterize paints the same
 * color into an off-screen target.
 */
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using Windows.UI;
using Colors = Microsoft.UI.Colors;

namespace StopMotionStudio.Painter;

class CAPainterSolidColorLayer : CAPainterLayer
{
    protected Grid mGrid;
    protected Grid mGridForManipulation;

    public CAPainterSolidColorLayer(CASize size) : base(size)
    {
        mGrid = new Grid();
        Children.Add(mGrid);
        mGrid.Width = size.Width;
        mGrid.Height = size.Height;
        // Neither grid takes pointer input.
        mGrid.IsHitTestVisible = false;

        mGridForManipulation = new Grid();
        mGrid.Children.Add(mGridForManipulation);
        mGridForManipulation.HorizontalAlignment = HorizontalAlignment.Center;
        mGridForManipulation.VerticalAlignment = VerticalAlignment.Center;
        mGridForManipulation.Width = size.Width;
        mGridForManipulation.Height = size.Height;
        // Pivot at the grid's middle: a 1920 × 1080 layer turns and scales about (960, 540),
        // keeping the fill centred.
        mGridForManipulation.CenterPoint = new Vector3((float)(size.Width / 2), (float)(size.Height / 2), 0);
        mGridForManipulation.IsHitTestVisible = false;

        // A brush is set before anything can read the color; GetColor would throw on a missing
        // Background.
        SetColor(Colors.Red);
        EncodeDefault();
    }

    public override FrameworkElement GetElementToTransform()
    {
        return mGridForManipulation;
    }

    public async override Task Load(Dictionary<string, object> dict)
    {
        await base.Load(dict);

        // Without the key the layer keeps its current color, which is red for a newly constructed
        // layer.
        if (dict.ContainsKey("background-color"))
        {
            var color = CAColor.GetColorFromDictonary((Dictionary<string, object>)dict["background-color"]);
            SetColor(color);
        }
    }


    public async override Task<Dictionary<string, object>> Encode(bool withData = false)
    {
        var data = await base.Encode(false);
        // The base dictionary must not already hold "background-color", since Dictionary.Add
        // throws on a duplicate key.
        data.Add("background-color", CAColor.GetDictionaryForColor(GetColor()));
        return data;
    }

    internal void SetColor(Color color)
    {
        mGridForManipulation.Background = new SolidColorBrush(color);
    }

    internal Color GetColor()
    {
        // Expects Background to be a SolidColorBrush, which is the only brush SetColor assigns;
        // any other brush makes the cast null and the property access throw.
        return (mGridForManipulation.Background as SolidColorBrush).Color;
    }

    /// <summary>
    /// The colour over the layer's area, so the saved frame image holds it.
    /// </summary>
    public override Task<CanvasRenderTarget> Rasterize()
    {
        // Sized from the inner grid at 96 DPI, so its pixel size equals the grid's size in view
        // units; the returned target belongs to the caller.
        CanvasRenderTarget rt = new CanvasRenderTarget(CanvasDevice.GetSharedDevice(), (float)mGridForManipulation.Width, (float)mGridForManipulation.Height, 96);
        using (CanvasDrawingSession ds = rt.CreateDrawingSession())
        {
            ds.Clear(GetColor());
        }
        return Task.FromResult(rt);
    }

    public override CAPainterLayerType GetPainterLayerType()
    {
        return CAPainterLayerType.SolidColor;
    }

    public override string GetDefaultLayerName()
    {
        return "Solid Color";
    }

    public override CAIconProvider.CAIcon GetLayerIcon()
    {
        return CAIconProvider.CAIcon.Color;
    }
}
