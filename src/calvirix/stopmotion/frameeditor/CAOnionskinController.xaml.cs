/*
 * Drives the onion-skin overlay, the animation guides and the zoom level for a frame editor. The
 * host must assign mViewPreview, mViewLive and viewGuides before calling Update, because Update
 * dereferences them without checks. The slider's sign picks the mode: negative fades the preview's
 * onion-skin alpha, positive blends the live view over the image, and zero shows the image alone.
 * The echo-frame count is stored under a data-manager key, is cycled by the onion-skin button and
 * is read again on every slider change. Zoom is kept in mZoomLevel and passed on through
 * actionZoomTo.
 */
using System;
using System.Linq;
using Stop_Motion_Studio.UI;
using calvirix.stopmotionstudio;
using calvirix.stopmotionstudio.log;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using StopMotionStudio.Util;
using CAIconProvider = Stop_Motion_Studio.Util.CAIconProvider;



namespace calvirix.stopmotion.frameeditor
{
    public sealed partial class CAOnionskinController : UserControl
    {
        /// <summary>
        /// Image view whose opacity, onion-skin alpha, echo frames and visibility are set here; the
        /// slider handler ignores changes while it is null.
        /// </summary>
        public CAPreviewView mViewPreview;
        public UIElement mViewLive;
        /// <summary>
        /// Shown or collapsed by UpdateAnimationGuides with no null check.
        /// </summary>
        public UIElement viewGuides;
        /// <summary>
        /// When null, the guide edit button is collapsed and Update makes HidePreviewButton
        /// visible.
        /// </summary>
        public Action actionSHowAnimationGuidesEditor;
        /// <summary>
        /// Receives every new zoom level from ZoomTo.
        /// </summary>
        public Action<double> actionZoomTo;

        /// <summary>
        /// Starts at 0.9, the same value the fit-to-screen item sets.
        /// </summary>
        double mZoomLevel = 0.9;

        public CAOnionskinController()
        {
            this.InitializeComponent();
            CALocalize.Localize(this.ZoomMenuFlyOut);
            SetTooltips();
        }

        /// <summary>
        /// Call after the views are wired. Nothing here collapses HidePreviewButton again once it
        /// has been shown.
        /// </summary>
        public void Update()
        {
            this.UpdateOnionSkinEcho();
            this.UpdateAnimationGuides();
            if (this.actionSHowAnimationGuidesEditor == null)
            {
                HidePreviewButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Setting this raises the slider's ValueChanged, so the value is snapped and applied to
        /// the views.
        /// </summary>
        public double Value
        {
            get => SliderOnionSkin.Value;
            set => SliderOnionSkin.Value = value;
        }

        void SetTooltips()
        {
            ToolTipService.SetToolTip(AnimationGuideZoomButton, CALocalize.Localize("Zoom"));
            ToolTipService.SetToolTip(OnionSkinButton, CALocalize.Localize("Overlay or Onion Skin setting."));
            ToolTipService.SetToolTip(AnimationGuideButton, CALocalize.Localize("Show or hide animation guides.") + " (A)");
            ToolTipService.SetToolTip( AnimationGuideEditButton, CALocalize.Localize("Customize animation guides.")  + " (O)");
            ToolTipService.SetToolTip(HidePreviewButton, CALocalize.Localize("Show or hide the previous frame."));
        }

        void OnionSkinPlusButton_Click(object sender, RoutedEventArgs e)
        {
            this.DecreaseOnionSkinOpacity();
        }

        void OnionSkinMinusButton_Click(object sender, RoutedEventArgs e)
        {
            this.IncreaseOnionSkinOpacity();
        }

        /// <summary>
        /// Jumps from 0 straight to 0.2 because the slider handler snaps anything closer than 0.2
        /// to zero back to 0. Otherwise it steps by 0.1, for example 0.5 to 0.6, and is capped at
        /// 1.
        /// </summary>
        public void IncreaseOnionSkinOpacity()
        {
            if (SliderOnionSkin.Value == 0)
            {
                SliderOnionSkin.Value += 0.2;
                return;
            }
            SliderOnionSkin.Value += 0.1;
            if (SliderOnionSkin.Value > 1)
            {
                SliderOnionSkin.Value = 1;
            }
        }

        /// <summary>
        /// Mirrors IncreaseOnionSkinOpacity: 0 goes to -0.2, other values step down by 0.1 to a
        /// floor of -1. The slider's own Minimum, which is 0 when fewer than three echo frames are
        /// set, can keep it higher.
        /// </summary>
        public void DecreaseOnionSkinOpacity()
        {
            if (SliderOnionSkin.Value == 0)
            {
                SliderOnionSkin.Value -= 0.2;
                return;
            }
            SliderOnionSkin.Value -= 0.1;
            if (SliderOnionSkin.Value < -1)
            {
                SliderOnionSkin.Value = -1;
            }
        }

        /// <summary>
        /// Only switches from the image alone (0) to the full live view (1); a blended value is
        /// left as it is.
        /// </summary>
        public void ShowLiveView()
        {
            if (SliderOnionSkin.Value == 0)
            {
                SliderOnionSkin.Value = 1;
            }
        }

        /// <summary>
        /// Inverse of ShowLiveView: only a full live view (1) drops back to the image alone.
        /// </summary>
        public void ShowImageView()
        {
           if (SliderOnionSkin.Value == 1)
            {
                SliderOnionSkin.Value = 0;
            }
        }
        
        void SliderOnionSkin_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
        {
            // Returns early while the XAML or the host views are not yet wired, for example during
            // InitializeComponent.
            if (this.SliderOnionSkin == null || this.mViewLive == null || this.mViewPreview == null)
            {
                return;
            }
            // Snaps the value to the nearest multiple of the step. For example, 0.27 / 0.1 rounds
            // to 3, giving about 0.3. Writing Value here raises ValueChanged again, and the
            // handler then runs on the snapped value.
            double stepSize = 0.1f;
            double roundedValue = Math.Round(this.SliderOnionSkin.Value / stepSize);
            this.SliderOnionSkin.Value = roundedValue * stepSize;
            
            // A dead zone: any value closer than 0.2 to zero becomes 0, so ±0.1 never stays.
            if (Math.Abs(this.SliderOnionSkin.Value) < 0.2f)
            {
                this.SliderOnionSkin.Value = 0;
            }
            DLog.Debug($"Onionskin overlay value:{this.SliderOnionSkin.Value}");
            
            // Negative values hide the live view and use the magnitude as the preview's onion-skin
            // alpha, so -0.6 gives an alpha of 0.6.
            if (this.SliderOnionSkin.Value < 0)
            {
                this.mViewLive.Opacity = 0;
                this.mViewPreview.Opacity = 1;
                this.mViewPreview.SetOnionSkinAlpha(Math.Abs(this.SliderOnionSkin.Value));
            }
            // Positive values keep the preview fully opaque and set the live view's opacity to the
            // value, so 0.4 shows the camera at 40% over the image.
            if (this.SliderOnionSkin.Value > 0)
            {
                // Live View over the image
                this.mViewLive.Opacity = SliderOnionSkin.Value;
                this.mViewPreview.Opacity = 1;
                this.mViewPreview.SetOnionSkinAlpha(1);
            }
            // At zero the live view is hidden and the onion-skin alpha keeps whatever value it
            // last had.
            if (this.SliderOnionSkin.Value == 0)
            {
                this.mViewLive.Opacity = 0;
                this.mViewPreview.Opacity = 1;
            }
            // Echo frames appear only in blended states; at exactly 0 or 1 the count is zero,
            // otherwise it is the stored count.
            if (this.SliderOnionSkin.Value == 0 || this.SliderOnionSkin.Value == 1)
            {
                this.mViewPreview.SetOnionSkinEchoFrames(0);
            }
            else
            {
                int numberOfEchoFrames = CADataManager.IntValueForKey("onionskinNumberOfEchoFrames", 0);
                this.mViewPreview.SetOnionSkinEchoFrames(numberOfEchoFrames);
            }
        }

        void OnionSkinButton_Click(object sender, RoutedEventArgs e)
        {
            // Cycles the stored count 3 → 5 → 0 → 3; any other stored value also goes to 3.
            int numberOfEchoFrames = CADataManager.IntValueForKey("onionskinNumberOfEchoFrames", 0);
            switch (numberOfEchoFrames)
            {
                default:
                    numberOfEchoFrames = 3;
                    break;
                case 3:
                    numberOfEchoFrames = 5;
                    break;
                case 5:
                    numberOfEchoFrames = 0;
                    break;
            }
            CADataManager.SetObject(numberOfEchoFrames, "onionskinNumberOfEchoFrames");
            this.UpdateOnionSkinEcho();
            // If the slider sits at an endpoint, it is moved to 0.25, which the handler snaps to a
            // tenth, so the new echo frames are visible.
            if (SliderOnionSkin.Value == 0 || SliderOnionSkin.Value == 1)
            {
                SliderOnionSkin.Value = 0.25;
            }
        }

        /// <summary>
        /// A count of 3 or 5 shows the middle marker and opens the negative half of the slider. Any
        /// other count sets Minimum to 0, which pulls a negative value back to 0, and uses the
        /// single-frame icon.
        /// </summary>
        void UpdateOnionSkinEcho()
        {
            int numberOfEchoFrames = CADataManager.IntValueForKey("onionskinNumberOfEchoFrames", 0);
            switch (numberOfEchoFrames)
            {
                case 3:
                    this.OnionSkinButton.Content = new CASymbolIcon()
                    {
                        Icon = CAIconProvider.CAIcon.OnionSkinEchoFrames3
                    };
                        this.SliderOnionSkinMiddleMarker.Visibility = Visibility.Visible;
                    this.SliderOnionSkin.Minimum = -1;
                    break;
                case 5:
                    this.OnionSkinButton.Content = new CASymbolIcon()
                    {
                        Icon = CAIconProvider.CAIcon.OnionSkinEchoFrames5
                    };
                    this.SliderOnionSkinMiddleMarker.Visibility = Visibility.Visible;
                    this.SliderOnionSkin.Minimum = -1;
                    break;
                default:
                    this.OnionSkinButton.Content = new CASymbolIcon()
                    {
                        Icon = CAIconProvider.CAIcon.OnionSkinEchoFrames1
                    };
                    this.SliderOnionSkinMiddleMarker.Visibility = Visibility.Collapsed;
                    this.SliderOnionSkin.Minimum = 0;
                    break;
            }
            // Passes the stored count even when the slider is at 0 or 1; the next ValueChanged may
            // replace it.
            this.mViewPreview.SetOnionSkinEchoFrames(numberOfEchoFrames);
        }

        void AnimationGuideButton_Click(object sender, RoutedEventArgs e)
        {
            // Flips the stored guide flag, which defaults to false, and persists it before
            // refreshing the UI.
            CADataManager.SetObject(!CADataManager.BoolValueForKey("CACaptureView_Grid", false), "CACaptureView_Grid");
            this.UpdateAnimationGuides();
        }

        void AnimationGuideEditButton_Click(object sender, RoutedEventArgs e)
        {
            actionSHowAnimationGuidesEditor?.Invoke();
        }

        void UpdateAnimationGuides()
        {
            bool showAnimationGuides = CADataManager.BoolValueForKey("CACaptureView_Grid", false);
            viewGuides.Visibility = showAnimationGuides ? Visibility.Visible : Visibility.Collapsed;

            // The icon shows the current state: Grid when the guides are visible, GridOff when
            // they are hidden.
            AnimationGuideButton.Content = !showAnimationGuides ? new CASymbolIcon() { Icon = CAIconProvider.CAIcon.GridOff } : new CASymbolIcon() { Icon = CAIconProvider.CAIcon.Grid };
            // The edit button appears only when the host supplied an editor callback.
            AnimationGuideEditButton.Visibility = actionSHowAnimationGuidesEditor == null ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The setter goes through ZoomTo, so the host callback fires; no clamping is applied.
        /// </summary>
        public double ZoomLevel
        {
            get => mZoomLevel;
            set => ZoomTo(value);
        }

        private void ZoomFitToScreen_Click(object sender, RoutedEventArgs e)
        {
            this.ZoomTo(0.9);
        }

        private void ZoomTo25Percent_Click(object sender, RoutedEventArgs e)
        {
            ZoomTo(0.25);
        }

        private void ZoomTo50Percent_Click(object sender, RoutedEventArgs e)
        {
            ZoomTo(0.50);
        }

        private void ZoomTo100Percent_Click(object sender, RoutedEventArgs e)
        {
            ZoomTo(1.0);
        }

        private void ZoomTo200Percent_Click(object sender, RoutedEventArgs e)
        {
            ZoomTo(2.0);
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            HandleShortcutZoomIn();
        }

        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            HandleShortcutZoomOut();
        }

        /// <summary>
        /// The step is additive, 0.5. The result is kept between 0.05 and 10. For example, from
        /// 0.9 the step gives 0.4, and from 0.4 it stops at 0.05.
        /// </summary>
        private void HandleShortcutZoomOut()
        {
            float s = (float)mZoomLevel;
            float minZoomInPixel = 0.05f;
            float maxZoomInPixel = 10.0f;
            float updateFactor = 0.5f;
            float zoom = s;
            zoom -= updateFactor;
            zoom = Math.Min(zoom, maxZoomInPixel);
            zoom = Math.Max(zoom, minZoomInPixel);
            this.ZoomTo(zoom);
        }

        /// <summary>
        /// Adds 0.5 and clamps to between 0.05 and 10 in float precision. For example, 0.9 becomes
        /// 1.4, and 9.8 stops at 10.
        /// </summary>
        private void HandleShortcutZoomIn()
        {
            float s = (float)mZoomLevel;
            float minZoomInPixel = 0.05f;
            float maxZoomInPixel = 10.0f;
            float updateFactor = 0.5f;
            float zoom = s;
            zoom += updateFactor;
            zoom = Math.Min(zoom, maxZoomInPixel);
            zoom = Math.Max(zoom, minZoomInPixel);
            this.ZoomTo(zoom);
        }

        /// <summary>
        /// Records the level before notifying, so ZoomLevel and the zoom steps read the new value.
        /// Menu values are not clamped here.
        /// </summary>
        private void ZoomTo(double zoom)
        {
            this.mZoomLevel = zoom;
            actionZoomTo?.Invoke(zoom);
        }

        void AnimationGuideZoomButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the zoom menu anchored to the button that was clicked.
            this.ZoomMenuFlyOut.ShowAt(sender as FrameworkElement);
        }

        void HidePreviewButton_Click(object sender, RoutedEventArgs e)
        {
            // The icon is chosen from the state before the toggle: a visible preview gets the
            // Foreground icon and is then collapsed.
            this.HidePreviewButton.Content = this.mViewPreview.Visibility != Visibility.Collapsed ? new CASymbolIcon() { Icon = CAIconProvider.CAIcon.Foreground }
                : new CASymbolIcon() { Icon = CAIconProvider.CAIcon.Background };
            
            this.mViewPreview.Visibility = (this.mViewPreview.Visibility == Visibility.Collapsed) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
