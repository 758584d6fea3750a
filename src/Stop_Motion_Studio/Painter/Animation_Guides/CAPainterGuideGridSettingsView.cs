/*
 * Builds the grid layer's settings panel under the ID grid-settings with three controls: a grid
 * count picker, a color palette and an opacity control. Each takes its starting value from mLayer
 * and writes changes straight back to it.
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
	class CAPainterGuideGridSettingsView : CAPainterBaseSettingsView
	{
		/// <summary>
		/// Must be set before GetConfigurations runs, since every control reads its starting value
		/// from it.
		/// </summary>
		internal CAPainterGuideGridLayer mLayer;
		override protected string GetConfigurationID()
		{
			return "grid-settings";
		}
		override protected List<ICAConfigurationControl> GetConfigurations()
		{
			var views = new List<ICAConfigurationControl>();
			{
				var view = new CAPainterGuideGridSelectionView();
				view.SetGrid(mLayer.GetRowsAndColumns());
				view.SetAction((rowAndColumns) => {
					mLayer.SetRowsAndColumns(rowAndColumns);
				});
				views.Add(view);
			}

			{
				var view = new CAColorPaletteSelectionView();
				view.SetColor(mLayer.GetGridColor());
				view.SetAction((Windows.UI.Color color) => {
					mLayer.SetGridColor(color);
				});
				views.Add(view);
			}

			{
				var view = new CAPainterLayerOpacitySelectionView();
				view.SetOpacity(mLayer.Opacity);
				// Opacity is set on the layer's own property and does not go through UpdateGrid.
				view.SetAction((opacity) => {
					mLayer.Opacity = opacity;
				});
				views.Add(view);
			}

			return views;
		}
	}
}
