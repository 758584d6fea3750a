/*
 * Shows a face as a layer whose texture is composited from up to four PNG assets and drawn on a
 * Win2D canvas, turned about the vertical axis. Changing the eyes, mouth, eyeglasses or
 * facial-features name starts UpdateImageTexture. That method cancels any earlier build, loads the
 * assets concurrently, draws them into a 500x500 render target, swaps it in and invalidates the
 * canvas. A rotation change only redraws. DrawFace is shared by on-screen drawing and Rasterize,
 * and Load and Encode use the same dictionary keys for the asset names and the angle.
 */
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Effects;
using Windows.Graphics.Imaging;
using Microsoft.UI.Xaml.Media.Imaging;
using Stop_Motion_Studio.Util;

namespace StopMotionStudio.Painter;

internal class CAPainter3DFaceLayer : CAPainterLayer
{
    /// <summary>
    /// Hosts the canvas; it is the element returned for transforms, and its width and height set
    /// the size of the rasterized output.
    /// </summary>
    private Grid mGrid;
    private CanvasControl mCanvasControl;
    /// <summary>
    /// The current composited face texture, null until the first build completes; DrawFace,
    /// Rasterize and RenderThumbnail draw or return nothing while it is null.
    /// </summary>
    private CanvasBitmap? mFaceCanvasBitmap;

    private string mMouthImageName;
    private string mEyeImageName;
    private string? mEyeGlassesImageName;
    private string? mFacialFeaturesImageName;

    /// <summary>
    /// Turn angle in degrees, applied about the vertical axis in DrawFace.
    /// </summary>
    private float mRotationYAngle;

    /// <summary>
    /// Token source for the texture build in flight, cancelled when a newer build starts.
    /// </summary>
    CancellationTokenSource? cts;

    public CAPainter3DFaceLayer(CASize size) : base(size)
    {
        Background = new SolidColorBrush(Colors.Transparent);

        mMouthImageName = "mouth_01";
        mEyeImageName = "eyes_01";

        mGrid = new Grid();
        mGrid.Width = size.Width;
        mGrid.Height = size.Height;
        mGrid.HorizontalAlignment = HorizontalAlignment.Center;
        mGrid.VerticalAlignment = VerticalAlignment.Center;
        mGrid.Background = new SolidColorBrush(Colors.Transparent);
        // Puts the pivot at the middle, so any Scale or Rotation set on the grid works around its
        // center.
        mGrid.CenterPoint = new Vector3((float)(size.Width / 2.0), (float)(size.Height / 2.0), 0);
        Children.Add(mGrid);

        mCanvasControl = new CanvasControl();

        mCanvasControl.HorizontalAlignment = HorizontalAlignment.Stretch;
        mCanvasControl.VerticalAlignment = VerticalAlignment.Stretch;
        mCanvasControl.IsHitTestVisible = false;

        mCanvasControl.Draw += OnDraw;
        mGrid.Children.Add(mCanvasControl);

        // Starts the first texture build without waiting for it, so the canvas draws empty until
        // the build finishes.
        UpdateImageTexture();

        EncodeDefault();
    }

    public override FrameworkElement GetElementToTransform()
    {
        return mGrid;
    }

    /// <summary>
    /// Fits the texture into the largest centered square: for w=800 and h=600 the square has side
    /// 600 at x=100, y=0, and a 500-pixel texture gets scale 1.2.
    /// </summary>
    private void DrawFace(CanvasDrawingSession ds, float w, float h)
    {
        ds.Clear(Colors.Transparent);

        if (mFaceCanvasBitmap == null)
            return;

        float side = Math.Min(w, h);
        float x = (w - side) / 2f;
        float y = (h - side) / 2f;

        float src = (float)mFaceCanvasBitmap.Size.Width;
        float scale = side / src;

        // The texture is built square, so its width gives both center coordinates.
        float cx = src / 2f;
        float cy = src / 2f;

        // Converts degrees to radians and flips the sign; 30 degrees gives about -0.524.
        float yaw = -(float)(mRotationYAngle * Math.PI / 180.0);

        var mFace = Matrix4x4.CreateTranslation(-cx, -cy, 0);
        var mRot = Matrix4x4.CreateRotationY(yaw);
        var mBack = Matrix4x4.CreateTranslation(cx, cy, 0);
        var mScale = Matrix4x4.CreateScale(scale);
        var mPos = Matrix4x4.CreateTranslation(x, y, 0);

        // System.Numerics uses row vectors, so these act left to right: move the texture center to
        // the origin, turn about Y, move back, scale into the square, then offset. With no
        // perspective term the turn appears as horizontal narrowing by the cosine of the angle, so
        // at 60 degrees the face is half as wide.
        Matrix4x4 composed = mFace * mRot * mBack * mScale * mPos;

        var tf = new Transform3DEffect
        {
            Source = mFaceCanvasBitmap,
            InterpolationMode = CanvasImageInterpolation.Anisotropic,
            TransformMatrix = composed
        };

        ds.DrawImage(tf);
    }


    private void OnDraw(CanvasControl sender, CanvasDrawEventArgs args)
    {
        DrawFace(args.DrawingSession,
            (float)sender.ActualWidth,
            (float)sender.ActualHeight);
    }


    /// <summary>
    /// Draws the turned face into a new render target sized to the grid at 96 DPI on the shared
    /// device, or returns null before a texture exists. The using declaration closes the drawing
    /// session before the caller gets the target.
    /// </summary>
    public override Task<CanvasRenderTarget?> Rasterize()
    {
        if (mFaceCanvasBitmap == null)
            return Task.FromResult<CanvasRenderTarget?>(null);

        CanvasDevice dev = CanvasDevice.GetSharedDevice();
        var rtarget = new CanvasRenderTarget(dev, (float)mGrid.Width, (float)mGrid.Height, 96);
        using CanvasDrawingSession ds = rtarget.CreateDrawingSession();

        DrawFace(ds, (float)mGrid.Width, (float)mGrid.Height);

        return Task.FromResult<CanvasRenderTarget?>(rtarget);
    }


    public float GetXRotation() => mRotationYAngle;

    /// <summary>
    /// Only redraws, because a new angle needs no texture rebuild.
    /// </summary>
    public void SetXRotation(float angleDegrees)
    {
        mRotationYAngle = angleDegrees;
        mCanvasControl?.Invalidate();
    }
    
    /// <summary>
    /// Declared async void so the setters can start it without awaiting. A cancelled build is
    /// swallowed, and OnPropertyChanged is raised after every run ends, including cancelled runs.
    /// </summary>
    private async void UpdateImageTexture()
    {
        cts?.Cancel();
        cts = new CancellationTokenSource();

        try { await UpdateImageTextureInternal(cts.Token); }
        catch (OperationCanceledException) { }
        finally { cts = null; }

        OnPropertyChanged();
    }

    /// <summary>
    /// The four asset loads run concurrently, and a null result, from a missing name or asset, is
    /// simply not drawn.
    /// </summary>
    private async Task UpdateImageTextureInternal(CancellationToken token)
    {
        CanvasDevice dev = CanvasDevice.GetSharedDevice();
        Task<SoftwareBitmap?> eyeTask     = PngAssetToSoftwareBitmap(mEyeImageName);
        Task<SoftwareBitmap?> mouthTask   = PngAssetToSoftwareBitmap(mMouthImageName);
        Task<SoftwareBitmap?> eyeGlassTask= PngAssetToSoftwareBitmap(mEyeGlassesImageName);
        Task<SoftwareBitmap?> featureTask = PngAssetToSoftwareBitmap(mFacialFeaturesImageName);

        await Task.WhenAll(eyeTask, mouthTask, eyeGlassTask, featureTask);
        // Cancellation is checked after loading and again after drawing, so a superseded build
        // cannot replace a texture from a newer build.
        token.ThrowIfCancellationRequested();

        var rt = new CanvasRenderTarget(dev, 500, 500, 96);
        using (var ds = rt.CreateDrawingSession())
        {
            ds.Clear(Colors.Transparent);

            Rect r1 = new Rect(0, 0, 500, 250);
            Rect r2 = new Rect(0, 250, 500, 250);

            // The top half holds the eyes with eyeglasses drawn over them; the bottom half holds
            // the mouth with facial features drawn over it.
            if (eyeTask.Result != null)
                using (var cb = CanvasBitmap.CreateFromSoftwareBitmap(dev, eyeTask.Result))
                    ds.DrawImage(cb, r1);

            if (eyeGlassTask.Result != null)
                using (var cb = CanvasBitmap.CreateFromSoftwareBitmap(dev, eyeGlassTask.Result))
                    ds.DrawImage(cb, r1);

            if (mouthTask.Result != null)
                using (var cb = CanvasBitmap.CreateFromSoftwareBitmap(dev, mouthTask.Result))
                    ds.DrawImage(cb, r2);

            if (featureTask.Result != null)
                using (var cb = CanvasBitmap.CreateFromSoftwareBitmap(dev, featureTask.Result))
                    ds.DrawImage(cb, r2);
        }

        token.ThrowIfCancellationRequested();

        // The new texture is assigned before the old one is disposed, so the field never refers to
        // a disposed bitmap.
        var old = mFaceCanvasBitmap;
        mFaceCanvasBitmap = rt;
        old?.Dispose();

        mCanvasControl?.Invalidate();
    }
    
    /// <summary>
    /// Resolves the name to an asset file and decodes it at 500x250, the size of one half of the
    /// texture. A null name or an unresolved file gives a completed task with a null result.
    /// </summary>
    internal static Task<SoftwareBitmap?> PngAssetToSoftwareBitmap(string? imageName)
    {
        string? img = imageName != null ? CAFileManager.GetAssetFile(imageName) : null;
        if (img == null) return Task.FromResult<SoftwareBitmap?>(null);
        return CAFileManager.GetSoftwareBitmapFromFileAsync(img, new CASize(500, 250));
    }
    
    
    /// <summary>
    /// Copies the unrotated composited texture into a premultiplied-alpha bitmap for display;
    /// returns null until a texture exists.
    /// </summary>
    public override async Task<ImageSource?> RenderThumbnail(int width, int height)
    {
        if (mFaceCanvasBitmap == null)
            return null;

        var sb = await SoftwareBitmap.CreateCopyFromSurfaceAsync(mFaceCanvasBitmap, BitmapAlphaMode.Premultiplied);

        var src = new SoftwareBitmapSource();
        await src.SetBitmapAsync(sb);

        return src;
    }

    public void SetEyeImageName(string name)
    {
        mEyeImageName = name;
        UpdateImageTexture();
    }

    public string GetEyeImageName()
    {
        return mEyeImageName;
    }

    public void SetMouthImageName(string name)
    {
        mMouthImageName = name;
        UpdateImageTexture();
    }

    public string GetMouthImageName()
    {
        return mMouthImageName;
    }

    public void SetEyeGlassImageName(string name)
    {
        mEyeGlassesImageName = name;
        UpdateImageTexture();
    }

    public string? GetEyeGlassImageName()
    {
        return mEyeGlassesImageName;
    }

    public void SetFacialFeaturesImageName(string name)
    {
        mFacialFeaturesImageName = name;
        UpdateImageTexture();
    }

    public string GetFacialFeaturesImageName()
    {
        return mFacialFeaturesImageName;
    }

    /// <summary>
    /// The mouth and eyes keys must be present, because the indexer throws on a missing key; the
    /// optional keys fall back to null. The texture rebuild starts without being awaited, and a
    /// stored angle only triggers a redraw.
    /// </summary>
    public override async Task Load(Dictionary<string, object> dict)
    {
        await base.Load(dict);

        mMouthImageName = dict["faceimage-mouth"] as string;
        mEyeImageName = dict["faceimage-eyes"] as string;
        mEyeGlassesImageName = dict.ContainsKey("faceimage-eyeglasses") ? dict["faceimage-eyeglasses"] as string : null;

        mFacialFeaturesImageName = dict.ContainsKey("faceimage-facialfeature") ? dict["faceimage-facialfeature"] as string : null;
      
        UpdateImageTexture();
        
        if (dict.ContainsKey("faceimage-xAngle"))
        {
            SetXRotation((float)Convert.ToDouble(dict["faceimage-xAngle"]));
        }
    }

    /// <summary>
    /// Writes the keys that Load reads, leaving out the optional names when they are null, which
    /// Load turns back into null.
    /// </summary>
    public override async Task<Dictionary<string, object>> Encode(bool withData = false)
    {
        Dictionary<string, object> dict = await base.Encode(withData);

        dict.Add("faceimage-xAngle", mRotationYAngle);

        dict.Add("faceimage-mouth", mMouthImageName);
        dict.Add("faceimage-eyes", mEyeImageName);
        if (mEyeGlassesImageName != null) dict.Add("faceimage-eyeglasses", mEyeGlassesImageName);
        
        
        if (mFacialFeaturesImageName != null) dict.Add("faceimage-facialfeature", mFacialFeaturesImageName);

        return dict;
    }

    public override CAPainterLayerType GetPainterLayerType()
    {
        return CAPainterLayerType.Face3D;
    }

    public override String GetDefaultLayerName()
    {
        return "Face";
    }

    public override CAIconProvider.CAIcon GetLayerIcon()
    {
        return CAIconProvider.CAIcon.Face;
    }
}
