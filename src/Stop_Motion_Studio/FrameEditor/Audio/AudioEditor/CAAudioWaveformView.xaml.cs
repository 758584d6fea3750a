/*
 * Paints a filled, smoothed waveform over a solid background: the Draw handler clears to
 * WaveFormBackgroundColor and passes the canvas size to DrawWaveform. That method takes the peak
 * absolute sample for each 3-pixel column and shapes it with a 0.6 power curve. It joins the
 * points with cubic Bezier segments into a shape closed along the bottom edge, then fills and
 * outlines it. Data is set only through SetWaveformData, which stores it and requests a redraw.
 */
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using System;
using System.Collections.Generic;
using System.Numerics;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor
{
	[WinRT.GeneratedBindableCustomProperty]
	public sealed partial class CAAudioWaveformView : UserControl {

		/* Properties */
		public Windows.UI.Color WaveFormForegroundColor {
			get; set;
		} = Windows.UI.Color.FromArgb(255, 0xB1, 0xE9, 0xFD);
		public Windows.UI.Color WaveFormBackgroundColor {
			get; set;
		} = Windows.UI.Color.FromArgb(255, 0x62, 0xD2, 0xFC);
		public Windows.UI.Color WaveFormStrokeColor {
			get; set;
		} = Microsoft.UI.Colors.White;

		/* Variables */



		private const float MAX_AMPLITUDE = 32767f;
		private short[] mData;

		public CAAudioWaveformView() {
			this.InitializeComponent();
		}

		public void SetWaveformData(short[] waveformData) {

			mData = waveformData;
			Invalidate();
		}

		public void Invalidate() {
			CanvasWave?.Invalidate();
		}

		private void CanvasWave_Draw(CanvasControl sender, CanvasDrawEventArgs args) {
			if (mData == null || mData.Length == 0) return;

			var ds = args.DrawingSession;
			ds.Clear(WaveFormBackgroundColor);
			DrawWaveform(ds, (float)sender.ActualWidth, (float)sender.ActualHeight);
		}

		private void DrawWaveform(CanvasDrawingSession ds, float width, float height) {
			ds.Antialiasing = CanvasAntialiasing.Antialiased;
			int step = 3;
			float scale = mData.Length / width;
			using (var builder = new CanvasPathBuilder(ds)) {
				var pts = new List<Vector2>();
				pts.Add(new Vector2(0, height));
				for (int x = 0; x <= (int)width; x += step) {
					int start = (int)(x * scale);
					int end = (int)((x + step) * scale);
					short sum = 0;
					for (int i = start; i < end && i < mData.Length; i++) {
						// Math.Abs throws on short.MinValue, so that one value is mapped to the
						// largest positive short instead.
						short val = (mData[i] == -32768) ? (short)32767 : Math.Abs(mData[i]);
						if (val > sum) sum = val;
					}
					var arg = (sum / MAX_AMPLITUDE);
					// Example: a peak of 16384 gives 0.5 raised to 0.6, about 0.66, so with height
					// 100 the point sits near y 44; the 0.85 factor keeps full scale 15 percent
					// below the top.
					float amp = (float)Math.Pow(arg, 0.6);

					float y = (height - (amp * height * 0.85f));
					pts.Add(new Vector2(x, y));
				}

				pts.Add(new Vector2(width, height));

				builder.BeginFigure(pts[0]);
				for (int i = 1; i < pts.Count - 1; i++) {
					var p0 = pts[Math.Max(i - 1, 0)];
					var p1 = pts[i];
					var p2 = pts[Math.Min(i + 1, pts.Count - 1)];
					var p3 = pts[Math.Min(i + 2, pts.Count - 1)];

					// Catmull-Rom to Bezier
					var cp1 = p1 + (p2 - p0) / 6f;
					var cp2 = p2 - (p3 - p1) / 6f;
					// Each segment ends at the next point, so the last one reaches the
					// bottom-right corner, and closing the figure returns along the baseline to
					// the start.
					builder.AddCubicBezier(cp1, cp2, p2);
				}
				builder.EndFigure(CanvasFigureLoop.Closed);

				using (var geo = CanvasGeometry.CreatePath(builder)) {
					ds.FillGeometry(geo, WaveFormForegroundColor);
					ds.DrawGeometry(geo, WaveFormStrokeColor, 1.5f);
				}
			}
		}
	}
}
