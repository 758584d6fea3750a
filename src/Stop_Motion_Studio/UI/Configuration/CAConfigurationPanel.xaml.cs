/*
 * A configuration bar with a row of mutually exclusive toggle buttons in its middle and up to four
 * action buttons around it. AddButton creates a toggle tagged with an identifier; selecting one,
 * by tap or by SelectButtonWithIdentifier, unchecks all the others, checks it, and passes its
 * identifier to MiddleButtonAction. The Set*Button methods set a label, background and an
 * Action<bool> stored in the button's Tag, which Button_Click later reads and calls with true.
 * Adding a toggle or setting any action button also makes the whole panel visible.
 */
using Stop_Motion_Studio.Util;
using StopMotionStudio.Capture;
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Input;
using Windows.UI.ViewManagement;
using Windows.UI;

namespace Stop_Motion_Studio.UI.Configuration
{
	public sealed partial class CAConfigurationPanel : UserControl
	{
		/// <summary>
		/// Picks the background brush in the Set*Button methods; Info leaves the left and right
		/// backgrounds unchanged but gives the middle-right button the secondary brush.
		/// </summary>
		public enum CAButtonStyle { CAButtonStyleRegular, CAButtonStyleWarning, CAButtonStyleInfo }

		public CAConfigurationPanel()
		{
			this.InitializeComponent();
		}

		public void AddButton (string title, object identifier)
		{
			MiddleButtons.Visibility = Visibility.Visible;
				
			ToggleButton btn = new ToggleButton();
			btn.Content = title;
			btn.Style = (Style)Application.Current.Resources[ "CAButtonConfigurationToggleButtonStyle" ];
			// The Tag holds the caller's identifier, which is compared with Equals and reported
			// back through MiddleButtonAction.
			btn.Tag = identifier;
			btn.Tapped += Btn_Tapped;
			MiddleButtons.Children.Add (btn);
			
			this.Visibility = Visibility.Visible;
		}

		public void SelectButtonWithIdentifier (object identifier)
		{
			// Every child of MiddleButtons is cast to ToggleButton, so the panel must hold only
			// buttons added by AddButton; an identifier that matches none leaves the selection as
			// it is.
			foreach (ToggleButton btn in MiddleButtons.Children)
			{
				// Equals compares boxed values, so an int identifier matches a separately boxed
				// int of the same number.
				if (btn.Tag.Equals(identifier))
				{
					SelectButton(btn);
					return;
				}
			}
		}

		public object GetSelectedButtonIdentifier ()
		{
			foreach (ToggleButton btn in MiddleButtons.Children)
			{
				if (btn.IsChecked.GetValueOrDefault())
				{
					return btn.Tag;
				}
			}
			// Returns boxed 0 when no toggle is checked, so callers cannot tell this apart from a
			// button whose identifier is 0.
			return 0;
		}

		public void DeselectButtons()
		{
			foreach (var btn in MiddleButtons.Children)
			{
				((ToggleButton)btn).IsChecked = false;
			}
		}

		/// <summary>
		/// Clearing every toggle first keeps at most one checked, and MiddleButtonAction fires even
		/// when the same button is selected again.
		/// </summary>
		void SelectButton (ToggleButton button)
		{
			DeselectButtons();
			button.IsChecked = true;
			
			MiddleButtonSelected (button.Tag);
		}
		
		private void Btn_Tapped(object sender, TappedRoutedEventArgs e)
		{
			ToggleButton btn = (ToggleButton)sender;
			SelectButton(btn);
		}

		/// <summary>
		/// Set by the owner of the panel; left null, selections still change the check state but
		/// notify no one.
		/// </summary>
		public Action<object> MiddleButtonAction;
		private void MiddleButtonSelected (object identifier)
		{
			MiddleButtonAction?.Invoke (identifier);
		}

        public Button SetLeftButton(string label, CAButtonStyle buttonstyle, Action<bool> action)
        {
	        this.Visibility = Visibility.Visible;
	        
            LeftButton.Content = label;
            LeftButton.Visibility = Visibility.Visible;
            switch (buttonstyle)
            {
                case CAButtonStyle.CAButtonStyleWarning:
                    LeftButton.Background = (SolidColorBrush)Application.Current.Resources["BrushWarningColor"];
                    break;
                case CAButtonStyle.CAButtonStyleInfo:
                    break;
                default:
                    LeftButton.Background = (SolidColorBrush)Application.Current.Resources["BrushSecondColor"];
                    break;
            }
            // The Tag carries the callback that Button_Click retrieves, so calling this again
            // replaces the earlier action.
            LeftButton.Tag = action;
            return LeftButton;
        }

        public void EnableLeftButton(bool isEnabled)
        {
        	// Only the left button has an enable switch here.
        	LeftButton.IsEnabled = isEnabled;
        }

        public Button SetRightButton(string label, CAButtonStyle buttonstyle, Action<bool> action)
        {
	        this.Visibility = Visibility.Visible;
	        
            RightButton.Content = label;
            RightButton.Visibility = Visibility.Visible;
            RightButton.Tag = action;
            switch (buttonstyle)
            {
                case CAButtonStyle.CAButtonStyleWarning:
                    RightButton.Background = (SolidColorBrush)Application.Current.Resources["BrushWarningColor"];
                    break;
                case CAButtonStyle.CAButtonStyleInfo:
                    break;
                default:
                    RightButton.Background = (SolidColorBrush)Application.Current.Resources["BrushSecondColor"];
                    break;
            }
            return RightButton;
        }

		void Button_Click (object sender, RoutedEventArgs e)
		{
			// The sender's Tag must be null or an Action<bool>, as the Set*Button methods store;
			// the action always receives true.
			Action<bool> action = (Action<bool>)(((Button)sender).Tag);
			bool isTrue = true;
			if (action != null)
			{
				action (isTrue);
			}
		}

		public Button SetMiddleLeftButton (string label, CAButtonStyle buttonstyle, Action<bool> action)
		{
			this.Visibility = Visibility.Visible;
			
			MiddleLeftButton.Content = label;
			MiddleLeftButton.Visibility = Visibility.Visible;
			switch (buttonstyle)
			{
				case CAButtonStyle.CAButtonStyleWarning:
					MiddleLeftButton.Background = (SolidColorBrush)Application.Current.Resources[ "BrushWarningColor" ];
					break;
				case CAButtonStyle.CAButtonStyleInfo:
					break;
				default:
					// Middle buttons default to the option brush, unlike the left and right
					// buttons, which default to the secondary brush.
					MiddleLeftButton.Background = (SolidColorBrush)Application.Current.Resources[ "BrushOptionColor" ];
					break;
			}
			MiddleLeftButton.Tag = action;
			return MiddleLeftButton;
		}
		
		public Button SetMiddleRightButton (string label, CAButtonStyle buttonstyle, Action<bool> action)
		{
			this.Visibility = Visibility.Visible;
			
			MiddleRightButton.Content = label;
			MiddleRightButton.Visibility = Visibility.Visible;
			switch (buttonstyle)
			{
				case CAButtonStyle.CAButtonStyleWarning:
					MiddleRightButton.Background = (SolidColorBrush)Application.Current.Resources[ "BrushWarningColor" ];
					break;
				case CAButtonStyle.CAButtonStyleInfo:
					MiddleRightButton.Background = (SolidColorBrush)Application.Current.Resources[ "BrushSecondColor" ];
					break;
				default:
					MiddleRightButton.Background = (SolidColorBrush)Application.Current.Resources[ "BrushOptionColor" ];
					break;
			}
			MiddleRightButton.Tag = action;
			return MiddleRightButton;
		}

		/// <summary>
		/// Write-only; sets the selection label's Visibility directly.
		/// </summary>
		public Visibility IsSelectionItemTextShown
		{
			set => SelectionLabel.Visibility = value;
		}

		public string SelectionItemText
				{
					get => SelectionLabel.Text;
					set => SelectionLabel.Text = value; 
				}
		}
}
