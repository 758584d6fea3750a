/*
 * Draws an evenly spaced guide grid as a painter layer, both live on screen and into offscreen
 * bitmaps for thumbnails. DrawGridLogic does all the drawing: the Win2D canvas calls it through
 * its Draw event at the canvas's actual size, and RenderToBitmap calls it on a render target of a
 * requested pixel size. The grid count and color are the shared state. Each setter and Load stores
 * them, then invalidates the canvas and raises a property change. Encode and Load use matching
 * keys.
 */
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Newtonsoft.Json.Converters;
using StopMotionStudio.Painter;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.Util;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using Windows.UI;

namespace Stop_Motion_Studio.Painter.Animation_Guides
{
	public class CAPainterGuideGridLayer : CAPainterLayer
	{
		CanvasControl _win2DCanvas;
		/// <summary>
		/// Number of cells per side; the grid draws one fewer line than this in each direction.
		/// </summary>
		int _rowsAndColumns = 3;
		Windows.UI.Color _gridColor = Microsoft.UI.Colors.White;
		public CAPainterGuideGridLayer(calvirix.stopmotionstudio.util.CASize size) : base(size)
		{
			SetupLayer();
			SizeChanged += CAPainterGuideGridLayer_SizeChanged;
		}

		private void CAPainterGuideGridLayer_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			UpdateGrid();
		}

		private void SetupLayer()
		{
			Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);

			// The canvas stretches to fill the layer and is excluded from hit testing, so pointer
			// input reaches the layer instead of the canvas.
			_win2DCanvas = new CanvasControl
			{
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
				IsHitTestVisible = false,
			};

			_win2DCanvas.Draw += OnDraw;

			Children.Add(_win2DCanvas);
		}

		private void DrawGridLogic(CanvasDrawingSession ds, double width, double height, float lineWidth = 2f)
		{
			ds.Clear(Microsoft.UI.Colors.Transparent);

			// For an empty area or a count of one or less, only the clear runs, which leaves a
			// transparent surface.
			if (width <= 0 || height <= 0 || _rowsAndColumns <= 1) return;

			// For a 152 by 88 thumbnail and a count of 3, vertical lines fall at about 50.7 and
			// 101.3 and horizontal lines at about 29.3 and 58.7.
			float stepX = (float)width / _rowsAndColumns;
			float stepY = (float)height / _rowsAndColumns;

			for (int i = 1; i < _rowsAndColumns; i++)
			{
				float x = stepX * i;
				ds.DrawLine(x, 0, x, (float)height, _gridColor, lineWidth);
			}

			for (int i = 1; i < _rowsAndColumns; i++)
			{
				float y = stepY * i;
				ds.DrawLine(0, y, (float)width, y, _gridColor, lineWidth);
			}
		}

		private void OnDraw(CanvasControl sender, CanvasDrawEventArgs args)
		{
			var ds = args.DrawingSession;
			var w = sender.ActualWidth;
			var h = sender.ActualHeight;

			DrawGridLogic(ds, w, h);
		}

		public async Task<SoftwareBitmapSource> RenderToBitmap(int width, int height)
		{
			if (width <= 0 || height <= 0)
				return null;

			var device = CanvasDevice.GetSharedDevice();

			// At 96 DPI one device-independent pixel equals one pixel, so the grid fills exactly
			// width by height.
			using (var renderTarget = new CanvasRenderTarget(device, width, height, 96))
			{
				// The drawing session is disposed before the copy so that the finished drawing is
				// what gets read back.
				using (var ds = renderTarget.CreateDrawingSession())
				{
					DrawGridLogic(ds, width, height);
				}

				var sb = await SoftwareBitmap.CreateCopyFromSurfaceAsync(
					renderTarget,
					BitmapAlphaMode.Premultiplied
				);

				// SoftwareBitmapSource accepts only Bgra8 with premultiplied or no alpha, so any
				// other format is converted first.
				if (sb.BitmapPixelFormat != BitmapPixelFormat.Bgra8 || sb.BitmapAlphaMode == BitmapAlphaMode.Straight)
				{
					sb = SoftwareBitmap.Convert(sb, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
				}

				var imageSource = new SoftwareBitmapSource();
				await imageSource.SetBitmapAsync(sb);

				return imageSource;
			}
		}

		public void SetGridColor(Windows.UI.Color color)
		{
			_gridColor = color;
			UpdateGrid();
		}

		public Windows.UI.Color GetGridColor()
		{
			return _gridColor;
		}

		public void SetRowsAndColumns(int value)
		{
			_rowsAndColumns = value;
			UpdateGrid();
		}

		public int GetRowsAndColumns()
		{
			return _rowsAndColumns;
		}

		public override async Task Load(Dictionary<string, object> dict)
		{
			await base.Load(dict);

			if (dict.TryGetValue("grid-color", out object valueGridColor))
			{
				if (valueGridColor is Dictionary<string, object> dictGridColor)
				{
					_gridColor = CAColor.GetColorFromDictonary(dictGridColor);
				}
			}

			// Convert.ToInt32 accepts whichever boxed number type the parsed data holds; if a key
			// is missing, the current value is kept.
			if (dict.TryGetValue("grid-rows", out var valueRowsColumns))
			{
				_rowsAndColumns = Convert.ToInt32(valueRowsColumns);
			}

			UpdateGrid();
		}

		public override async Task<Dictionary<string, object>> Encode(bool withData = false)
		{
			var dictionary = await base.Encode();
			dictionary["grid-rows"] = _rowsAndColumns;
			dictionary["grid-color"] = CAColor.GetDictionaryForColor(_gridColor);
			return dictionary;
		}

		private void UpdateGrid()
		{
			_win2DCanvas?.Invalidate();
			OnPropertyChanged();
		}

		public async override Task<ImageSource> RenderThumbnail(int width, int height)
		{
			return await RenderToBitmap(width, height);
		}

		public override CAPainterLayerType GetPainterLayerType()
		{
			return CAPainterLayerType.GuideGrid;
		}

		public override FrameworkElement GetElementToTransform()
		{
			return this;
		}

		public override string GetDefaultLayerName()
		{
			return "Grid";
		}

		public override CAIconProvider.CAIcon GetLayerIcon()
		{
			return CAIconProvider.CAIcon.GridOff;
		}

		public override bool HandleTapped()
		{
			return true;
		}

		public override bool CanCopy()
		{
			return false;
		}
	}
}
