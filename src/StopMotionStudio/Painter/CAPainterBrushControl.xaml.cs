/*
 * Keeps a brush settings panel in sync with a painter canvas view model. Assigning ViewModel
 * subscribes to its PropertyChanged and applies the current tool at once, and each later Tool
 * change applies it again. Input flows back the other way: the sliders, color picker, keyboard
 * accelerators and pipette write width, alpha or color into the view model, then refresh the color
 * button and the preview from the view model's tool. BrushPreviewView must be assigned before
 * ViewModel, because applying a tool calls into the preview without a null check.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System;
using Windows.UI;

namespace StopMotionStudio.Painter
{
    public sealed partial class CAPainterBrushControl : UserControl
    {
        /// <summary>
        /// Backing field kept so the setter can unsubscribe from the model it replaces.
        /// </summary>
        private CAPainterCanvasViewModel _viewModel;

        public CAPainterBrushPreview BrushPreviewView { get; set; }
        public CAColorPipetteControl ColorPipetteControl { get; set; }
        public CAPainterCanvasViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                if (_viewModel != null)
                {
                    // Detaching first keeps a replaced view model from still driving this control.
                    _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                }
                _viewModel = value;
                if (_viewModel != null)
                {
                    _viewModel.PropertyChanged += OnViewModelPropertyChanged;
                    // Applying the tool now makes the panel reflect the new model without waiting
                    // for the next Tool change.
                    OnToolTypeChanged(_viewModel.Tool);
                }
            }
        }

        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Tool changes are handled here, so Width, Alpha or Color set elsewhere on the
            // model do not move the sliders until the tool changes.
            if (e.PropertyName == nameof(CAPainterCanvasViewModel.Tool))
            {
                OnToolTypeChanged(_viewModel.Tool);
            }
        }

        private void OnToolTypeChanged(CATool tool)
        {
            switch (tool.Type)
            {
                case CATool.CAToolType.CAToolTypeSelection:
                case CATool.CAToolType.CAToolTypeZoom:
                case CATool.CAToolType.CAToolTypePan:
                    // Navigation tools have no brush, so the whole panel is hidden and the early
                    // return leaves the sliders and preview untouched.
                    Visibility = Visibility.Collapsed;
                    return;
                case CATool.CAToolType.CAToolTypeReveal:
                case CATool.CAToolType.CAToolTypeConceal:
                    ColorButton.Visibility = Visibility.Collapsed;
                    PipeteButton.Visibility = Visibility.Collapsed;
                    break;
                default:
                    ColorButton.Visibility = Visibility.Visible;
                    PipeteButton.Visibility = Visibility.Visible;
                    break;
            }

            // Every painting tool reaches this point, which shows the panel again after an earlier
            // navigation tool collapsed it.
            Visibility = Visibility.Visible;
            // Setting a slider's Value raises its ValueChanged handler, which writes the same
            // value back into the view model and refreshes the preview.
            SliderBrushOpacity.Value = ViewModel.Alpha;
            SliderBrushWidth.Value = ViewModel.Width;
            ColorBrushButton.SetBrush(tool);
            ColorPickerView.Color = ViewModel.Color;
            BrushPreviewView.SetBrush(tool);
        }

        public CAPainterBrushControl()
        {
            InitializeComponent();
        }

        private void SliderBrushWidth_ValueChanged(
            object sender,
            Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e
        )
        {
            // ValueChanged can fire before BrushPreviewView is assigned, for example while the
            // XAML is initializing, and this guard skips those calls.
            if (BrushPreviewView == null)
            {
                return;
            }
            // The cast truncates, so a slider value of 12.7 is stored as width 12.
            ViewModel.Width = (int)SliderBrushWidth.Value;
            BrushPreviewView.SetBrush(ViewModel.Tool);
        }

        private void SliderBrushOpacity_ValueChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            if (BrushPreviewView == null)
            {
                return;
            }
            ViewModel.Alpha = (float)SliderBrushOpacity.Value;
            BrushPreviewView.SetBrush(ViewModel.Tool);
        }

        private void ColorPickerView_ColorChanged(
            Microsoft.UI.Xaml.Controls.ColorPicker sender,
            Microsoft.UI.Xaml.Controls.ColorChangedEventArgs args
        )
        {
            // The picker can raise ColorChanged before a view model is attached.
            if (ViewModel == null)
            {
                return;
            }
            ViewModel.Color = args.NewColor;
            ColorBrushButton.SetBrush(ViewModel.Tool);
            BrushPreviewView.SetBrush(ViewModel.Tool);
        }

        private void DecreaseBrushAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
        {
            // Steps down by 5 and clamps at the slider minimum, so a width of 3 with Minimum 0
            // becomes 0 rather than -2. The new Value then reaches the view model through
            // SliderBrushWidth_ValueChanged.
            SliderBrushWidth.Value = Math.Max(SliderBrushWidth.Minimum, SliderBrushWidth.Value - 5);
            // Marking the event handled stops the key press from reaching other handlers.
            args.Handled = true;
        }

        private void IncreaseBrushAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
        {
            SliderBrushWidth.Value = Math.Min(SliderBrushWidth.Maximum, SliderBrushWidth.Value + 5);
            args.Handled = true;
        }

        private void SliderBrushOpacity_ManipulationStarting(object sender, ManipulationStartingRoutedEventArgs e)
        {
            // The preview is shown only while the opacity slider is being dragged. Becoming
            // visible makes it redraw with the latest brush.
            BrushPreviewView.Visibility = Visibility.Visible;
        }

        private void SliderBrushOpacity_ManipulationCompleted(object sender, ManipulationCompletedRoutedEventArgs e)
        {
            BrushPreviewView.Visibility = Visibility.Collapsed;
        }

        private async void PipeteButton_Click(object sender, RoutedEventArgs e)
        {
            // The pipette overlay attaches to the Grid that hosts this panel. The cast throws if
            // the parent is of another type.
            var rootFrame = (Grid)this.Parent;

            await ColorPipetteControl.AttachTo(rootFrame);
            // A picked color follows the same path as a color picker change: it is written to the
            // view model, then the button and preview are refreshed.
            ColorPipetteControl.ColorSelected += (Color color) =>
            {
                ViewModel.Color = color;
                ColorBrushButton.SetBrush(ViewModel.Tool);
                BrushPreviewView.SetBrush(ViewModel.Tool);
            };
        }
    }
}
