/*
 * Shows a coloured mask over the preview with a rectangular area given by TransparentRect. The two
 * XAML geometries get the control's full bounds and that rectangle. Size changes, property setters
 * and mask-settings notifications all lead back to UpdateMaskLayout, which reapplies both
 * rectangles. The view observes notifications from construction and stops on unload.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using StopMotionStudio.Util;
using Windows.Foundation;
using Windows.UI;

namespace calvirix.stopmotion.frameeditor;

public sealed partial class CAPreviewMaskView : UserControl
{
    /// <summary>
    /// Starts empty, so no transparent area is set until a caller assigns one.
    /// </summary>
    private Rect _transparentRect = Rect.Empty;

    public CAPreviewMaskView()
    {
        InitializeComponent();

        // Listen for size changes to update the mask geometry
        this.SizeChanged += (s, e) => UpdateMask();
        CANotificationManager.RegisterObserver(this, "NotificationDidChangeMaskSettings", NotificationDidChangeMask);
    }

    public void UpdateMask()
    {
        UpdateMaskLayout();
    }

    private void UpdateMaskLayout()
    {
        // 1. Set the hole size
        FullRectGeometry.Rect = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
        TransparentRectGeometry.Rect = _transparentRect;

    }

    public Rect TransparentRect
    {
        get => _transparentRect;
        set
        {
            _transparentRect = value;
            UpdateMaskLayout();
        }
    }

    public Windows.UI.Color MaskColor
    {
        // The cast assumes Fill holds a SolidColorBrush. The setter below always puts one there.
        get => ((SolidColorBrush)MaskPath.Fill).Color;
        set => MaskPath.Fill = new SolidColorBrush(value);
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        CANotificationManager.UnregisterObserver(this, "NotificationDidChangeMaskSettings");
    }

    private void NotificationDidChangeMask(object sender, Dictionary<string, object> userData)
    {
        if (userData.ContainsKey("ALPHA"))
        {
            // The value must be a boxed double, or the unboxing cast throws.
            double alpha = (double)userData["ALPHA"];
            this.Opacity = alpha;
        }
        if (userData.ContainsKey("COLOR"))
        {
            // Apply the new color, then redraw the geometry.
            if (userData["COLOR"] is Windows.UI.Color color)
            {
                MaskColor = color;
            }
            UpdateMask();
        }
    }

}
