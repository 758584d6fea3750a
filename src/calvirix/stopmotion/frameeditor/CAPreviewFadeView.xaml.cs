/*
 * Draws the fade-in and fade-out overlay for the playhead preview and can also render the same
 * overlay into an off-screen bitmap. Playhead notifications feed the expanded frame index into
 * CalculateFade, which yields a 0–1 fade value and a transition code. The view keeps these in
 * shared fields and invalidates the canvas, and FadeCanvas_Draw passes them to DrawFadeLogic.
 * GetAsSoftwareBitmap calls the same static DrawFadeLogic, so the preview and the bitmap come out
 * the same. PrepareForProject must run first, or no overlay is drawn.
 */
using System;
using System.Collections.Generic;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;
using StopMotionStudio.Util;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.UI;
using calvirix.stopmotionstudio.project;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using calvirix.stopmotionstudio.util;


namespace calvirix.stopmotion.frameeditor;

public sealed partial class CAPreviewFadeView : UserControl
{
    /// <summary>
    /// -1 means "no overlay". It is only ever assigned as an exact literal, so the equality checks
    /// in the draw paths are reliable.
    /// </summary>
    private float mCurrentFade = -1;
    private CAProject mProject;
    private int mCurrentTransition;

    public CAPreviewFadeView()
    {
        InitializeComponent();
    }

    public void PrepareForProject(CAProject project)
    {
        this.mProject = project;
        CANotificationManager.RegisterObserver(this, "NotificationDidMovePlayhead", NotificationDidMovePlayhead);
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        // Unregistering first means no later playhead notification can call Invalidate on the
        // canvas, which is nulled below.
        CANotificationManager.UnregisterObserver(this, "NotificationDidMovePlayhead");
        // Removing the Win2D canvas from the visual tree lets it release its device resources when
        // the control unloads.
        FadeCanvas.RemoveFromVisualTree();
        FadeCanvas = null;
    }

    private void NotificationDidMovePlayhead(object sender, Dictionary<string, object> userData)
    {
        if (userData.ContainsKey("EXPANDED_INDEX"))
        {
            int expandedIndex = (int)userData["EXPANDED_INDEX"];
            int expandedTotalFrames = (int)userData["EXPANDED_TOTAL_FRAMES"];
            UpdateTransitionState(expandedIndex, expandedTotalFrames);
            FadeCanvas.Invalidate();
        }
        else
        {
            // A notification without an expanded index clears the overlay and redraws the canvas
            // empty.
            mCurrentFade = -1;
            FadeCanvas.Invalidate();
        }
    }

    /// <summary>
    /// Example: fps 12 and 100 frames give a last index of 99 and a fade length of min(24, 33) =
    /// 24. Index 12 gives a fade-in of 0.5. Index 90 is past 75, so it gives a fade-out of 9/24 =
    /// 0.375. Index 50 gives -1.
    /// </summary>
    public static (float fade, int transition) CalculateFade(int fps, int expandedIndex, int expandedTotalFrames, int fadeIn, int fadeOut)
    {
        float fade = -1;
        // The fade-in code is returned even when fade stays -1. Callers must check fade before
        // they use the transition.
        int transition = fadeIn;
        int expandedLastIndex = expandedTotalFrames - 1;
        // Capping at a third of the clip keeps the two fades from overlapping. Clips of 3 frames
        // or fewer get 0 and so no fade.
        int fadeInFrames = Math.Min(fps * 2, expandedLastIndex / 3);
        int fadeOutFrames = Math.Min(fps * 2, expandedLastIndex / 3);

        if (fadeInFrames > 0 && expandedIndex <= fadeInFrames)
        {
            fade = expandedIndex / ((float)fadeInFrames);
        }
        else if (fadeOutFrames > 0 && expandedIndex > expandedLastIndex - fadeOutFrames)
        {
            fade = (expandedLastIndex - expandedIndex) / (float)fadeOutFrames;
            transition = fadeOut;
        }

        return (fade, transition);
    }

    public void UpdateTransitionState(int expandedIndex, int expandedTotalFrames)
    {
        // A missing project, or one where both transitions are 0, skips the calculation entirely.
        if (mProject == null || (mProject.FadeIn == 0 && mProject.FadeOut == 0))
        {
            mCurrentFade = -1;
            return;
        }

        var result = CalculateFade(mProject.FPS, expandedIndex, expandedTotalFrames, mProject.FadeIn, mProject.FadeOut);
        mCurrentFade = result.fade;
        mCurrentTransition = result.transition;
    }

    private void FadeCanvas_Draw(CanvasControl sender, CanvasDrawEventArgs args)
    {
        if (mCurrentFade == -1)
        {
            return;
        }

        DrawFadeLogic(args.DrawingSession, (float)sender.ActualWidth, (float)sender.ActualHeight, mCurrentFade, mCurrentTransition);
    }

    public static async System.Threading.Tasks.Task<SoftwareBitmap> GetAsSoftwareBitmap(CASize size, float fade, int transition)
    {
        int width = (int)size.Width;
        int height = (int)size.Height;

        // Returns null instead of creating a zero-sized render target.
        if (width <= 0 || height <= 0) return null;

        var device = CanvasDevice.GetSharedDevice();
        // 96 DPI makes one device-independent unit equal one pixel, so the drawing sizes match the
        // bitmap size.
        using var renderTarget = new CanvasRenderTarget(device, width, height, 96);

        // 2. Render logic into the target
        using (var ds = renderTarget.CreateDrawingSession())
        {
            // The target starts transparent, so only the drawn overlay shows in the bitmap.
            ds.Clear(Color.FromArgb(0, 0, 0, 0));
            DrawFadeLogic(ds, width, height, fade, transition);
        }

        // 3. Get SoftwareBitmap directly from the surface (bypasses renderTargetBitmap.Bytes)
        var softwareBitmap = await SoftwareBitmap.CreateCopyFromSurfaceAsync(renderTarget);

        // Callers receive Bgra8 premultiplied pixels. When a conversion is needed, the unconverted
        // copy is disposed.
        if (softwareBitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 ||
            softwareBitmap.BitmapAlphaMode != BitmapAlphaMode.Premultiplied)
        {
            SoftwareBitmap convertedBitmap = SoftwareBitmap.Convert(softwareBitmap, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
            softwareBitmap.Dispose();
            return convertedBitmap;
        }

        return softwareBitmap;
    }

    private static void DrawFadeLogic(CanvasDrawingSession ds, float width, float height, float fade, int transition)
    {
        if (fade == -1)
        {
            return;
        }

        // Smooth-step function
        float faider = (float)((1 - Math.Cos(fade * Math.PI)) / 2);

        float opacity = 1.0f - faider;
        // Example: an opacity of 0.5 truncates to an alpha of 127.
        byte oValue = (byte)(opacity * 255);

        switch (transition)
        {
            // Unknown transition codes draw nothing.
            default:
                return;
            case 0:
                // None, do nothing!
                break;
            case 1:
                ds.FillRectangle(0, 0, width, height, Color.FromArgb(oValue, 0, 0, 0));
                break;
            case 2:
                ds.FillRectangle(0, 0, width, height, Color.FromArgb(oValue, 255, 255, 255));
                break;
            case 3:
                // The black disc's radius shrinks to zero as the opacity falls.
                ds.FillCircle(width * 0.5f, height * 0.5f, width * opacity, Colors.Black);
                break;
            case 4:
                // Two bars close in from the top and bottom. At opacity 1 each bar covers half the
                // height.
                ds.FillRectangle(0, 0, width, height * 0.5f * opacity, Colors.Black);
                ds.FillRectangle(0, (height * 0.5f) + (height * 0.5f * (1 - opacity)), width, height, Colors.Black);
                break;
            case 5:
                // This is the horizontal version of case 4, with bars coming in from the left and
                // right.
                ds.FillRectangle(0, 0, width * 0.5f * opacity, height, Colors.Black);
                ds.FillRectangle(width * 0.5f + width * 0.5f * (1 - opacity), 0, width, height, Colors.Black);
                break;
            case 6:
                ds.FillRectangle(0, 0, width * opacity, height, Colors.Black);
                break;
            case 7:
                ds.FillRectangle(width * (1 - opacity), 0, width, height, Colors.Black);
                break;
            case 8:
                ds.FillRectangle(0, 0, width, height * opacity, Colors.Black);
                break;
            case 9:
                ds.FillRectangle(0, height * (1 - opacity), width, height, Colors.Black);
                break;
        }
    }

}
