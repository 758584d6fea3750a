/*
 * Updates the painter page when the frame settings overlay closes, and wires up its tool buttons
 * and layer list entries. On close, the overlay is torn down and, unless it was canceled, the
 * frame at the playhead is rendered into the page's image layer. The playhead is then set back to
 * mFrame. Every binding reads from page models, and converters are looked up in the page's
 * resources before the application's.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Windows.Graphics.Imaging;
using calvirix.stopmotion.frameeditor;
using calvirix.stopmotionstudio.frameeditor;
using calvirix.stopmotionstudio.project;
using Stop_Motion_Studio.UI;
using StopMotionStudio.Configuration;

namespace StopMotionStudio.Painter;

public partial class CAPainterPage
{
	#region FRAME SETTINGS

	/// <summary>
	/// Closes the frame settings and, unless they were canceled, redraws the frame at the playhead.
	/// </summary>
	private async void OnFrameSettingsClosed(CAPreviewView framePreviewView, CAPainterFrameSettingsView frameSettingsView, CAConfigurationViewControl configurationViewControl)
	{
		HideConfigurationView();
		ViewDraw.Children.Remove(framePreviewView);
		frameSettingsView.Close();
		CleanFrameButton.IsChecked = false;

		// A canceled close skips the re-render but still resets the playhead below.
		if (!configurationViewControl.IsCanceled)
		{
			CAImageProducer producer = new CAImageProducer(mProject);
			// The frame is read before the playhead is reset, so the render uses whatever frame
			// the settings left at the playhead.
			CAFrame frame = mProject.GetFrameList().FrameAtPlayhead;
			SoftwareBitmap bitmap = await producer.GetSoftwareBitmapForFrameAsync(frame, CAImageProducer.ImageProducerType.ImageProducerTypeFrame, null);

			// Children[0] is read directly, so ViewDraw must have at least one child here. If that
			// child is not a CAPainterImageLayer, the bitmap is dropped.
			if (ViewDraw.Children[0] is CAPainterImageLayer imageLayer)
				imageLayer.SetImage(bitmap);
		}

		// Runs on both the canceled and the confirmed path.
		mProject.GetFrameList().FrameAtPlayhead = mFrame;
	}

	#endregion

	#region DATABINDING

	private IValueConverter LookupConverter(string key)
	{
		// A key in the page's own Resources hides one of the same name at application level. The
		// cast throws if the resource found is not an IValueConverter.
		return (IValueConverter)(Resources.ContainsKey(key) ? Resources[key] : Application.Current.Resources[key]);
	}

	/// <summary>
	/// Binds the layer list and the tool buttons of the page.
	/// </summary>
	private void ApplyLayoutBindings(GridView layerGridView,
		ToggleButton selectionButton, ToggleButton revealButton, ToggleButton concealButton, ToggleButton paintButton,
		ToggleButton eraserButton, ToggleButton fillButton, ToggleButton panButton, ToggleButton zoomButton)
	{
		layerGridView.ItemsSource = mLayers;

		// All eight buttons share one source path and converter. Only the parameter, the tool type
		// name, tells them apart.
		BindToolButton(selectionButton, "CAToolTypeSelection");
		BindToolButton(revealButton, "CAToolTypeReveal");
		BindToolButton(concealButton, "CAToolTypeConceal");
		BindToolButton(paintButton, "CAToolTypePaint");
		BindToolButton(eraserButton, "CAToolTypeEraser");
		BindToolButton(fillButton, "CAToolTypeFill");
		BindToolButton(panButton, "CAToolTypePan");
		BindToolButton(zoomButton, "CAToolTypeZoom");
	}

	private void BindToolButton(ToggleButton button, string toolType)
	{
		// The binding is two-way, so the value a click sets does not replace it; ConvertBack
		// writes no tool back to CanvasModel.
		button.SetBinding(ToggleButton.IsCheckedProperty, new Binding
		{
			Source = CanvasModel,
			Path = new PropertyPath("Tool.Type"),
			Mode = BindingMode.TwoWay,
			Converter = LookupConverter("ToolTypeToCheckedConverter"),
			ConverterParameter = toolType
		});
	}

	/// <summary>
	/// Binds the icons and the thumbnail of an entry in the layer list.
	/// </summary>
	private void BindLayerItem(CAPainterLayerItem item, CASymbolIcon layerIcon, CASymbolIcon visibilityIcon, Image thumbnailImage)
	{
		// These bindings are one-way and go through item.Layer, so the list entry only displays
		// layer state and never writes it.
		layerIcon.SetBinding(CASymbolIcon.IconProperty, new Binding
		{
			Source = item,
			Path = new PropertyPath("Layer.LayerIcon"),
			Mode = BindingMode.OneWay
		});

		// Layer.Visibility is not shown directly; the converter turns it into an icon.
		visibilityIcon.SetBinding(CASymbolIcon.IconProperty, new Binding
		{
			Source = item,
			Path = new PropertyPath("Layer.Visibility"),
			Mode = BindingMode.OneWay,
			Converter = LookupConverter("VisibilityToIconConverter")
		});

		thumbnailImage.SetBinding(Image.SourceProperty, new Binding
		{
			Source = item,
			Path = new PropertyPath("Layer.Thumbnail"),
			Mode = BindingMode.OneWay
		});
	}

	#endregion //DATABINDING
}
