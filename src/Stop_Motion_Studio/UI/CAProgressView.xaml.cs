/*
 * Shows an indeterminate progress bar by widening an inner bar in steps on a repeating half-second
 * timer. Show makes the control visible and starts the timer only if none is running, Hide cancels
 * it and collapses the control, and loading also starts it.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;

namespace Stop_Motion_Studio.UI
{
	public sealed partial class CAProgressView : UserControl
	{
		Windows.System.Threading.ThreadPoolTimer mPeriodicTimer;
		float mProgress = 0;

		public CAProgressView()
		{
			InitializeComponent();

			this.Loaded += CAProgressView_Loaded;
			this.Unloaded += CAProgressView_Unloaded;
		}

		private void CAProgressView_Unloaded(object sender, RoutedEventArgs e)
		{
			if(mPeriodicTimer != null)
			{
				mPeriodicTimer.Cancel();
			}
		}

		public void Show()
		{
			this.Visibility = Visibility.Visible;

			if(mPeriodicTimer == null)
			{
				Start();
			}
		}

		public void Hide()
		{
			mPeriodicTimer?.Cancel();
			// Clearing the reference lets the next Show start a new timer.
			mPeriodicTimer = null;
			this.Visibility = Visibility.Collapsed;
		}

		void Start()
		{
			// A collapsed control never starts a timer, so loading while hidden waits for Show.
			if(this.Visibility == Visibility.Collapsed)
			{
				return;
			}
			TimeSpan period = TimeSpan.FromSeconds(0.5);
			mPeriodicTimer = Windows.System.Threading.ThreadPoolTimer.CreatePeriodicTimer((source) =>
			{
				// The timer fires on a thread-pool thread, so the width change is queued to the UI
				// thread.
				App.MainDispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () =>
				{
					mProgress += 0.1f;
					// Each tick adds 0.1, so the bar grows past full width and then restarts from
					// zero.
					if (mProgress > 1.1)
					{
						mProgress = 0.0f;
					}
							ProgressBar.Width = this.Width * mProgress;
					return;
				});
			}, period);
		}

		private void CAProgressView_Loaded(object sender, RoutedEventArgs e)
		{
			Start();
		}
	}
}
