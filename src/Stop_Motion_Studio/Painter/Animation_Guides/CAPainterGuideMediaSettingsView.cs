/*
 * Builds the guide media settings panel under the ID media-settings. Its only control sets
 * opacity, starting from mLayer's opacity and writing changes back to it.
 */
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using StopMotionStudio.Configuration;
using StopMotionStudio.Painter;
using StopMotionStudio.Util;
using System.Collections.Generic;
using Windows.Foundation;

namespace Stop_Motion_Studio.Painter.Animation_Guides
{
	class CAPainterGuideMediaSettingsView : CAPainterBaseSettingsView
	{
		/// <summary>
		/// Typed as any painter layer because only Opacity is used; it must be set before
		/// GetConfigurations runs.
		/// </summary>
		internal CAPainterLayer mLayer;
		override protected string GetConfigurationID()
		{
			return "media-settings";
		}
		override protected List<ICAConfigurationControl> GetConfigurations()
		{
			var views = new List<ICAConfigurationControl>();

			{
				var view = new CAPainterLayerOpacitySelectionView();
				view.SetOpacity(mLayer.Opacity);
				view.SetAction((opacity) => {
					mLayer.Opacity = opacity;
				});
				views.Add(view);
			}

			return views;
		}
	}
}
