/*
 * Draws 16-bit sample data as one open line that traces the peak envelope, with one point per
 * horizontal pixel. Data arrives through SetWaveformData or through the AudioWaveFormData
 * dependency property, whose change callback passes on non-null arrays. Both paths store the array
 * in mData and ask CanvasWave to redraw. The Draw handler then finds the peak absolute sample in
 * each pixel's slice, compresses it with a square root and plots it upward from a baseline near
 * the bottom edge.
 */
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using System;
using System.Numerics;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor
{
	[WinRT.GeneratedBindableCustomProperty]
	public sealed partial class CAAudioWaveformFastView : UserControl {

		/* Variables */



		private const float MAX_AMPLITUDE = 32767f;
		private short[] mData;
		private const float MaxAmplitudeInv = 1f / MAX_AMPLITUDE;

		public CAAudioWaveformFastView() {
			this.InitializeComponent();
		}

		public void SetWaveformData(short[] waveformData) {

			mData = waveformData;
			
			Invalidate();
		}

		public Windows.UI.Color WaveFormForegroundColor {
			get; set;
		} = Windows.UI.Color.FromArgb(255, 0x73, 0x8C, 0xA3);


		public void Invalidate() {
			CanvasWave?.Invalidate();
		}

		private void CanvasWave_Draw(CanvasControl sender, CanvasDrawEventArgs args) {
			// The field is read once so the whole pass uses one array, even if SetWaveformData
			// replaces it in the meantime.
			var data = mData;
			if (data == null || data.Length == 0) return;

			var ds = args.DrawingSession;
			ds.Antialiasing = CanvasAntialiasing.Antialiased;

			float actualWidth = (float)sender.ActualWidth;
			int pixels = (int)actualWidth;
			float actualHeightM2 = (float)sender.ActualHeight - 2.0f;

			float baseY = actualHeightM2 + 1.0f;
			// Example: a height of 102 gives baseY 101 and scale 75, so a full-scale peak of 32767
			// lands at y 26, and a peak of 8192 (the square root of about 0.25 is 0.5) lands at
			// 63.5.
			float scale = actualHeightM2 * 0.75f;

			// Example: 1000 samples across 100 pixels gives 10, so pixel 3 reads samples 30 to 39;
			// with fewer samples than pixels, some slices are empty and their point stays on the
			// baseline.
			float samplesPerPixel = data.Length / actualWidth;
			int dataLength = data.Length;

			using (var builder = new CanvasPathBuilder(sender)) {
				bool first = true;

				for (int x = 0; x < pixels; x++) {
					int start = (int)(x * samplesPerPixel);
					int end = Math.Min(dataLength, (int)((x + 1) * samplesPerPixel));
					short maxVal = 0;

					// max berechnen
					for (int i = start; i < end; i++) {
						short val = data[i];
						if (val < 0) val = (short)(-val);
						if (val > maxVal) maxVal = val;
					}

					float amplitude = (float)Math.Sqrt(maxVal * MaxAmplitudeInv);
					float yTop = baseY - amplitude * scale;

					if (first) {
						builder.BeginFigure(x, yTop);
						first = false;
					} else {
						builder.AddLine(x, yTop);
					}
				}

				if (!first)
					builder.EndFigure(CanvasFigureLoop.Open);

				using (var geo = CanvasGeometry.CreatePath(builder)) {
					ds.DrawGeometry(geo, WaveFormForegroundColor, 1.5f);
				}
			}
		}
		public static readonly DependencyProperty SourcePathProperty =
		DependencyProperty.Register("AudioWaveFormData",
			typeof(short[]),
			typeof(CAAudioWaveformFastView),
			new PropertyMetadata(null, OnSourcePathChanged));

		public short[] AudioWaveFormData {
			get => (short[])GetValue(SourcePathProperty);
			set => SetValue(SourcePathProperty, value);
		}

		private static void OnSourcePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is CAAudioWaveformFastView control && e.NewValue is short[] waveFormData) {
				control.SetWaveformData(waveFormData);
			}
		}
	}
}
