/*
 * Value converters for XAML bindings that turn booleans, null checks, numbers, colors and
 * millisecond durations into opacity, Visibility, brushes or display text. Each class stands alone
 * and keeps no state, so one instance can serve many bindings. Only the boolean ones convert back,
 * and only the two Visibility-from-bool ones undo their own Convert exactly; the rest throw if a
 * two-way binding calls ConvertBack.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace Stop_Motion_Studio.UI
{
	/// <summary>
	/// Maps true to full opacity and everything else, including null or non-bool input, to half
	/// opacity, for a dimmed look.
	/// </summary>
	public class CABooleanToOpacityConverter : IValueConverter
	{
		public object Convert (object value, System.Type targetType, object parameter, string language)
		{
			if (value is bool)
			{
				bool isOpaque = (bool)value;
				return isOpaque ? 1.0 : 0.5;
			}

			return 0.5;
		}

		public object ConvertBack (object value, System.Type targetType, object parameter,
		                           string language)
		{
			// Only exactly 1.0 maps back to true, so 0.5 or any other value such as 0.99 gives
			// false.
			if (value is double)
			{
				double opacity = (double)value;
				return opacity == 1.0;
			}

			return false;
		}
	}

	#region Visibility Converter

	public class CABooleanToVisibilityConverter : IValueConverter
	{
		public object Convert (object value, System.Type targetType, object parameter, string language)
		{
			if (value is bool)
			{
				bool isVisible = (bool)value;
				return isVisible ? Visibility.Visible : Visibility.Collapsed;
			}

			// Null or non-bool input hides the element instead of leaving it shown.
			return Visibility.Collapsed;
		}

		public object ConvertBack (object value, System.Type targetType, object parameter,
		                           string language)
		{
			if (value is Visibility)
			{
				Visibility visibility = (Visibility)value;
				return visibility == Visibility.Visible;
			}

			return false;
		}
	}

	public class CANegatedBooleanToVisibilityConverter : IValueConverter
	{
		/// <summary>
		/// Inverse of the converter above: true collapses, false shows, and non-bool input shows.
		/// </summary>
		public object Convert (object value, System.Type targetType, object parameter, string language)
		{
			if (value is bool)
			{
				bool isVisible = (bool)value;
				return isVisible ? Visibility.Collapsed : Visibility.Visible;
			}

			return Visibility.Visible;
		}

		public object ConvertBack (object value, System.Type targetType, object parameter,
		                           string language)
		{
			if (value is Visibility)
			{
				Visibility visibility = (Visibility)value;
				// Collapsed maps back to true, so a round trip recovers the original bool.
				return visibility == Visibility.Collapsed;
			}

			return false;
		}
	}

	public class CANullToVisibilityConverter : IValueConverter
	{
		public object Convert (object value, System.Type targetType, object parameter, string language)
		{
			// Any non-null value counts as present, including false, 0 or an empty string.
			return value != null ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack (object value, System.Type targetType, object parameter,
		                           string language)
		{
			throw new System.NotImplementedException();
		}
	}

	#endregion
	
	/// <summary>
	/// The binding parameter holds a comparison such as "&gt;5", "&lt;10" or "=0"; the first
	/// character picks the operator and the rest is parsed as the threshold.
	/// </summary>
	public class CAUniversalComparisonConverter : IValueConverter
	{
		public object Convert (object value, System.Type targetType, object parameter, string language)
		{
			// Missing value or parameter hides the element rather than throwing.
			if (value == null || parameter == null)
			{
				return Visibility.Collapsed;
			}

			// A value that cannot convert to double throws here, and so does a threshold that
			// double.Parse cannot read.
			double actualValue = System.Convert.ToDouble (value);
			string condition = parameter.ToString();
			bool isVisible = false;

			// Example: value 3 with parameter "<10" gives 3 < 10, so Visible; a parameter starting
			// with any other character leaves isVisible false and hides the element.
			if (condition.StartsWith (">"))
			{
				double threshold = double.Parse (condition.Substring (1));
				isVisible = actualValue > threshold;
			}
			else if (condition.StartsWith ("<"))
			{
				double threshold = double.Parse (condition.Substring (1));
				isVisible = actualValue < threshold;
			}
			else if (condition.StartsWith ("="))
			{
				double threshold = double.Parse (condition.Substring (1));
				isVisible = actualValue == threshold;
			}

			return isVisible ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack (object value, System.Type targetType, object parameter,
		                           string language) => throw new System.NotImplementedException();
	}

	public class CAColorToBrushConverter : IValueConverter
	{
		public object Convert (object value, System.Type targetType, object parameter, string language)
		{
			// Builds a new brush on each call, so the bound property gets a fresh SolidColorBrush
			// for every color change.
			if (value is Color color)
			{
				return new SolidColorBrush (color);
			}

			// Dacă nu este valid, returnează o culoare implicită (ex: transparent sau negru)
			return new SolidColorBrush (Colors.Transparent);
		}

		public object ConvertBack (object value, System.Type targetType, object parameter,
		                           string language) =>
			throw new System.NotImplementedException();
	}

	public class CADurationToMinutesSecondsConverter : IValueConverter
	{
		public object Convert (object value, System.Type targetType, object parameter, string language)
		{
			// Only boxed int values are formatted; a long or double duration falls through to
			// "00:00".
			if (value is int)
			{
				int milliseconds = (int)value;
				System.TimeSpan duration = System.TimeSpan.FromMilliseconds (milliseconds);
				// Uses the Minutes and Seconds components, not totals, so hours drop out: 65000 ms
				// gives "01:05", while 3725000 ms (1 h 2 min 5 s) gives "02:05".
				return string.Format ("{0:D2}:{1:D2}", duration.Minutes, duration.Seconds);
			}

			return "00:00";
		}

		public object ConvertBack (object value, System.Type targetType, object parameter,
		                           string language) =>
			throw new System.NotImplementedException();
	}
}
