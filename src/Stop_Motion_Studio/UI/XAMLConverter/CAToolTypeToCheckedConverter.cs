/*
 * Lets a toggle in XAML show as checked when the bound tool type matches the enum name given as
 * the converter parameter.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;
using static StopMotionStudio.Painter.CATool;

namespace Stop_Motion_Studio.UI.XAMLConverter
{
	public class CAToolTypeToCheckedConverter : IValueConverter
	{
		public object Convert (object value, Type targetType, object parameter, string language)
		{
			if (value is CAToolType toolType && parameter is string param)
			{
				// Example: value Brush with parameter "Brush" gives true; an unparseable parameter
				// gives false.
				return Enum.TryParse (param, out CAToolType paramToolType)
				       && toolType == paramToolType;
			}

			return false;
		}

		public object ConvertBack (object value, Type targetType, object parameter, string language)
		{
			// UnsetValue tells the binding not to write anything back to the source.
			return DependencyProperty.UnsetValue;
		}
	}
}
