/*
 * An image layer for guide media that starts half transparent, cannot be copied and reports the
 * GuideMediaImage layer type, leaving all else to the image layer.
 */
using StopMotionStudio.Configuration;
using Stop_Motion_Studio.Util;
using Microsoft.Graphics.Canvas;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using StopMotionStudio.Painter;
using StopMotionStudio.Util;

namespace Stop_Motion_Studio.Painter.Animation_Guides
{
	internal class CAPainterGuideMediaImageLayer : CAPainterImageLayer
	{
		public CAPainterGuideMediaImageLayer(calvirix.stopmotionstudio.util.CASize size) : base(size)
		{
			Opacity = 0.5f;
		}

		public override bool CanCopy()
		{
			return false;
		}

		public override CAPainterLayerType GetPainterLayerType()
		{
			return CAPainterLayerType.GuideMediaImage;
		}
	}
}
