/*
 * Presents another view as a modal dialog over a host Grid. Show adds a dimming overlay and this
 * control to the host, fades the overlay in and slides the dialog up from the bottom. CloseAsync
 * reverses this with a 200 ms slide-down and fade, then removes both elements and clears the
 * content. A static flag allows only one open dialog at a time, and canClose lets a caller block
 * closing by Escape or by the two title-bar buttons.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Input;
using StopMotionStudio.Util;
using calvirix.stopmotionstudio;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using WinRT.Interop;
using Microsoft.UI.Windowing;

namespace Stop_Motion_Studio.UI
{
    public sealed partial class CANavigationView : Microsoft.UI.Xaml.Controls.UserControl
    {
        public CANavigationView()
        {
            InitializeComponent();
            // Localizes the button and title text that XAML sets, and hooks up Escape handling so
            // the dialog can be closed from the keyboard.
            ButtonRight.Content = CALocalize.Localize(ButtonRight.Content as string);
            ButtonLeft.Content = CALocalize.Localize(ButtonLeft.Content as string);
            LabelTitle.Text = CALocalize.Localize(LabelTitle.Text);
            this.KeyDown += CANavigationView_KeyDown;
        }

        /// <summary>
        /// Write-only. It sizes the dialog panel, not the whole control.
        /// </summary>
        public CASize PreferedContentSize
        {
            set
            {
                this.GridDialog.Width = value.Width;
                this.GridDialog.Height = value.Height;
            }
        }

        public Visibility TitlebarVisibility
        {
            get { return this.TitleBar.Visibility; }
            set { this.TitleBar.Visibility = value; }
        }

        public string Title
        {
            get { return this.LabelTitle.Text; }
            // The getter returns the already localized text, so reading Title and assigning it
            // back localizes it a second time.
            set { this.LabelTitle.Text = CALocalize.Localize(value); }
        }

        public Button ButtonLeftItem
        {
            get { return this.ButtonLeft; }
        }

        public Button ButtonRightItem
        {
            get { return this.ButtonRight; }
        }

        /// <summary>
        /// Static, so it is shared by every instance: while any CANavigationView is open, Show on
        /// another instance returns without showing anything.
        /// </summary>
        private static bool IsOpen = false;
        private Grid mFromAnchorElement;
        private Grid mModalBlockView;

        /// <summary>
        /// When false, CloseAsync, Escape and both buttons do nothing until a caller sets it back
        /// to true.
        /// </summary>
        public bool canClose = true;

        public void Show(FrameworkElement viewToShow, Grid fromAnchorElement)
        {
            if (IsOpen == true)
            {
                return;
            }

            IsOpen = true;
            mFromAnchorElement = fromAnchorElement;
            // A black overlay at alpha 128 of 255. It starts fully transparent and catches pointer
            // input, so the content under the dialog cannot be used.
            mModalBlockView = new Grid
            {
                Background = new SolidColorBrush(ColorHelper.FromArgb(128, 0, 0, 0)),
                Opacity = 0.0,
                IsHitTestVisible = true
            };
            mFromAnchorElement.Children.Add(mModalBlockView);


            // Fade out parent
            this.FadeInModalBlock();

            // Present my configuration view
            this.ContentFrame.Content = viewToShow;
            // Added after the overlay so the dialog sits above it. Focus is taken so that the
            // KeyDown handler receives Escape.
            mFromAnchorElement.Children.Add(this);
            this.Focus(FocusState.Programmatic);

            SlideInDialog();
        }

        private void SlideInDialog()
        {
            // Animate this panel sliding in from the bottom
            double height = mFromAnchorElement.ActualHeight > 0 ? mFromAnchorElement.ActualHeight : 1000;
            // Starts the panel one host height below its resting place, or 1000 pixels down if the
            // host has no height yet, then eases Y to 0 over 300 ms.
            var translateTransform = new TranslateTransform { Y = height };
            this.RenderTransform = translateTransform;
            var storyboardShowConfig = new Storyboard();
            var animShowConfig = new DoubleAnimation { From = height, To = 0, Duration = TimeSpan.FromMilliseconds(300), EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } };
            Storyboard.SetTarget(animShowConfig, translateTransform);
            Storyboard.SetTargetProperty(animShowConfig, "Y");
            storyboardShowConfig.Children.Add(animShowConfig);
            storyboardShowConfig.Begin();
        }

        private void FadeInModalBlock()
        {
            // Animate modal block transparent to visible
            Storyboard storyboardFadeShowModalBlock = new Storyboard();
            DoubleAnimation animFadeShowModalBlock = new DoubleAnimation
            {
                From = 0.0,
                To = 1.0,
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
            };
            Storyboard.SetTarget(animFadeShowModalBlock, this.mModalBlockView);
            Storyboard.SetTargetProperty(animFadeShowModalBlock, "Opacity");
            storyboardFadeShowModalBlock.Children.Add(animFadeShowModalBlock);
            storyboardFadeShowModalBlock.Begin();
        }

        /// <summary>
        /// Fire-and-forget wrapper for the click handlers. Callers that need to wait until the
        /// dialog is gone should use CloseAsync.
        /// </summary>
        public async void Close()
        {
            await CloseAsync();
        }

        public async Task CloseAsync()
        {
            if (IsOpen == false)
            {
                return;
            }
            if (canClose == false)
            {
                return;
            }

            // Restore view
            await this.HideConfigurationViewAsync();
            // Runs only after the slide-down has completed, so the elements are not removed while
            // still visible mid-animation.
            this.Cleanup();
        }

        private Task HideConfigurationViewAsync()
        {
            // Completed by the storyboard's Completed event, which lets CloseAsync await the end
            // of both animations before cleanup.
            var tcs = new TaskCompletionSource<bool>();

            // CLose the window by sliding it down
            double height = mFromAnchorElement?.ActualHeight > 0 ? mFromAnchorElement.ActualHeight : 1000;
            // Reuses the transform that SlideInDialog attached. The animation has no From value,
            // so it starts at the current offset and moves down to one host height.
            var translateTransform = this.RenderTransform as TranslateTransform ?? new TranslateTransform();
            var closeStoryboard = new Storyboard();
            var closeAnimation = new DoubleAnimation
            {
                To = height,
                Duration = TimeSpan.FromMilliseconds(200),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
            };

            if (this.mModalBlockView != null)
            {
                var animHideModal = new DoubleAnimation
                {
                    To = 0.0,
                    Duration = TimeSpan.FromMilliseconds(200)
                };
                Storyboard.SetTarget(animHideModal, this.mModalBlockView);
                Storyboard.SetTargetProperty(animHideModal, "Opacity");
                closeStoryboard.Children.Add(animHideModal);
            }

            Storyboard.SetTarget(closeAnimation, translateTransform);
            Storyboard.SetTargetProperty(closeAnimation, "Y");
            closeStoryboard.Children.Add(closeAnimation);

            closeStoryboard.Completed += (sender, e) =>
            {
                tcs.SetResult(true);
            };

            closeStoryboard.Begin();
            return tcs.Task;
        }

        private void Cleanup()
        {
            if (mFromAnchorElement != null)
            {
                if (mModalBlockView != null)
                {
                    mFromAnchorElement.Children.Remove(mModalBlockView);
                }
                mFromAnchorElement.Children.Remove(this);
            }
            this.ContentFrame.Content = null;
            mModalBlockView = null;
            mFromAnchorElement = null;
            // Resetting the static flag is what allows any instance to be shown again.
            IsOpen = false;
        }

        private async void CANavigationView_KeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
        {
            if (e.Key == Windows.System.VirtualKey.Escape)
            {
                // Marked handled before closing so the key does not bubble further, even when
                // canClose blocks the close.
                e.Handled = true;
                await CloseAsync();
            }
        }

        private void ButtonLeft_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ButtonRight_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
