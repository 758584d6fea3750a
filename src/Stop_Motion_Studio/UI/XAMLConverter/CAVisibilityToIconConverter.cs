/*
 * Picks the visible or hidden icon identifier from an element's Visibility, returning the enum
 * value, not an image.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Stop_Motion_Studio.Util;

namespace Stop_Motion_Studio.UI.XAMLConverter
{
	public class CAVisibilityToIconConverter
		: IValueConverter
	{
		public object Convert (object value, System.Type targetType, object parameter, string language)
		{
			// The cast throws if the bound value is null or not a Visibility.
			return (Visibility)value == Visibility.Visible
				       ? CAIconProvider.CAIcon.Visible
				       : CAIconProvider.CAIcon.Hidden;
		}

		public object ConvertBack (object value, System.Type targetType, object parameter,
		                           string language) => throw new System.NotImplementedException();
	}
}
