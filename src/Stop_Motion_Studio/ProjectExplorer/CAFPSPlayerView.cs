/*
 * Draws a grey frame on each timer tick into a writeable bitmap that covers the control. The timer
 * runs only while the control is loaded. A new pixelation takes effect on the next tick, when the
 * bitmap is made again at the new size.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace Stop_Motion_Studio.ProjectExplorer;

/// <summary>
/// Preview of the new-movie settings: a ball crosses the view in two seconds, one step per frame
/// at the target frame rate, drawn at the view's size divided by the pixelation factor, so a low
/// frame rate looks jerky and a low quality looks coarse.
/// </summary>
public sealed class CAFPSPlayerView : UserControl
{
    /// <summary>
    /// Fill scales the small bitmap up to the whole view, so pixelation shows as blocks.
    /// </summary>
    private readonly Image image = new Image() { Stretch = Stretch.Fill };
    private readonly DispatcherTimer timer = new DispatcherTimer();
    private WriteableBitmap bitmap;
    private byte[] pixels;
    private float pixelation = 1.0f;
    private int frameRate = 5;
    /// <summary>
    /// The counter is never reset; only its remainder modulo the step count is used.
    /// </summary>
    private int frame;

    public CAFPSPlayerView()
    {
        Content = image;
        timer.Tick += Timer_Tick;
        SetTargetFrameRate(frameRate);
        Loaded += (sender, e) => timer.Start();
        Unloaded += (sender, e) => timer.Stop();
    }

    public void SetPixelation(float pixelation)
    {
        // A factor of at least 1 keeps the bitmap no larger than the view.
        this.pixelation = Math.Max(1.0f, pixelation);
    }

    public void SetTargetFrameRate(int frameRate)
    {
        // At least 1 keeps the interval finite and the step count above zero. For example, 5 fps
        // gives a 200 ms interval.
        this.frameRate = Math.Max(1, frameRate);
        timer.Interval = TimeSpan.FromSeconds(1.0 / this.frameRate);
    }

    private void Timer_Tick(object sender, object e)
    {
        int width = (int)(ActualWidth / pixelation);
        int height = (int)(ActualHeight / pixelation);
        // Before layout the actual size is 0, so there is nothing to draw.
        if (width < 1 || height < 1)
        {
            return;
        }

        // The bitmap and buffer are made again only when the size changes, 4 bytes per pixel.
        if (bitmap == null || bitmap.PixelWidth != width || bitmap.PixelHeight != height)
        {
            bitmap = new WriteableBitmap(width, height);
            pixels = new byte[width * height * 4];
            image.Source = bitmap;
        }

        int steps = 2 * frameRate;
        // For example, 5 fps gives 10 steps. Frame 13 is step 3, so the centre is at (3 + 0.5) /
        // 10 = 0.35 of the width.
        double centerX = (frame % steps + 0.5) / steps * width;
        double centerY = height / 2.0;
        double radius = height / 4.0;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                double dx = x + 0.5 - centerX, dy = y + 0.5 - centerY;
                // Pixels inside the radius are white and the rest dark grey, all opaque.
                byte value = dx * dx + dy * dy <= radius * radius ? (byte)255 : (byte)64;
                int i = (y * width + x) * 4;
                pixels[i] = pixels[i + 1] = pixels[i + 2] = value;
                pixels[i + 3] = 255;
            }
        }
        using (Stream stream = bitmap.PixelBuffer.AsStream())
        {
            stream.Write(pixels, 0, pixels.Length);
        }
        // Without Invalidate the image keeps showing the previous frame.
        bitmap.Invalidate();
        frame++;
    }
}
