using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.Util;

namespace StopMotionStudio.Configuration
{
    /// <summary>
    /// Hosts configuration controls, one at a time, with a tab button per control (its icon, its
    /// title as tooltip). Accept closes and commits every cancelable control; Cancel, shown when a
    /// control can cancel, closes and cancels them. The host removes the view on Closed
    /// and reads IsCanceled.
    /// </summary>
    public partial class CAConfigurationViewControl : UserControl
    {
        public event EventHandler Closed;

        public string ConfigurationID { get; set; }

        public bool IsCanceled { get; private set; }

        public bool IsOkButtonEnabled
        {
            set => OkButton.IsEnabled = value;
        }

        private List<ICAConfigurationControl> mControls = new List<ICAConfigurationControl>();
        private int mSelectedIndex;

        public CAConfigurationViewControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Replaces the hosted controls; the tab shown before stays selected while it exists.
        /// </summary>
        public async Task SetConfiguration(List<ICAConfigurationControl> controls)
        {
            mControls = controls;
            TabButtons.Children.Clear();
            using (var iconProvider = new CAIconProvider())
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    var button = new ToggleButton();
                    button.Style = (Style)Application.Current.Resources["CAButtonConfigurationToggleButtonStyle"];
                    button.Content = new Image() { Source = await iconProvider.GetIconForConfigurationBar(controls[i].GetIcon()), Width = 32, Height = 32 };
                    ToolTipService.SetToolTip(button, controls[i].GetTitle());
                    button.Tag = i;
                    button.Click += TabButton_Click;
                    TabButtons.Children.Add(button);
                }
            }
            CancelButton.Visibility = IsCancelSupportedByControls() ? Visibility.Visible : Visibility.Collapsed;
            ShowControl(mSelectedIndex < controls.Count ? mSelectedIndex : 0);
        }

        private void ShowControl(int index)
        {
            mSelectedIndex = index;
            ConfigurationContent.Content = mControls.Count > index ? mControls[index] : null;
            foreach (ToggleButton button in TabButtons.Children)
            {
                button.IsChecked = (int)button.Tag == index;
            }
        }

        private void TabButton_Click(object sender, RoutedEventArgs e)
        {
            ShowControl((int)((ToggleButton)sender).Tag);
        }

        /// <summary>
        /// Cancel is offered when a hosted control can take back its changes.
        /// </summary>
        protected virtual bool IsCancelSupportedByControls()
        {
            return mControls.Any(c => c is ICAConfigurationCancelable);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            IsCanceled = true;
            Close();
        }

        /// <summary>
        /// Commits (or, after Cancel, cancels) every cancelable control, and this view when it is
        /// one itself, then raises Closed.
        /// </summary>
        public virtual void Close()
        {
            var cancelables = mControls.OfType<ICAConfigurationCancelable>().ToList();
            if (this is ICAConfigurationCancelable self)
            {
                cancelables.Add(self);
            }
            foreach (var cancelable in cancelables)
            {
                if (IsCanceled)
                {
                    cancelable.CancelConfiguration();
                }
                else
                {
                    cancelable.CommitConfiguration();
                }
            }
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
