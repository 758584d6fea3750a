/*
 * Runs each filter from the factory directly on a BGRA byte buffer and checks the output. Every
 * registered filter must change a patterned image, unknown names must give null, and single
 * filters must produce fixed pixel values. Run reaches the filter's non-public ProcessImage by
 * reflection and returns the same array, which the filter changes in place. Pixels builds the
 * input buffers.
 */
using System.Reflection;
using Stop_Motion_Studio.Filter;
using StopMotionStudio.Filter;
using Xunit;

namespace StopMotionStudio.Tests
{
	/// <summary>
	/// Filters as the program gets them from CAFilterFactory. Process(SoftwareBitmap) needs WinRT,
	/// so the tests hand the filter's own pixel step the BGRA buffer that Process copies out.
	/// </summary>
	public class FilterTests
	{
		private static byte[] Run(string name, byte[] data, int width, int height)
		{
			CABitmapFilter filter = CAFilterFactory.GetFilter(name);
			Assert.NotNull(filter);
			typeof(CABitmapFilter).GetMethod("ProcessImage", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(filter, new object[] { data, width, height });
			return data;
		}

		private static byte[] Pixels(int width, int height, params byte[] bgra)
		{
			byte[] data = new byte[width * height * 4];
			for (int i = 0; i < data.Length; i++)
			{
				// With no colour given, byte i gets i*37 mod 251, a pattern with no uniform areas:
				// byte 1 is 37 and byte 7 is 259 mod 251 = 8. With a colour given, its bytes
				// repeat for every pixel.
				data[i] = bgra.Length > 0 ? bgra[i % bgra.Length] : (byte)(i * 37 % 251);
			}
			return data;
		}

		[Fact]
		public void EveryRegisteredFilterProcessesAPreviewSizedImage()
		{
			foreach (string name in CAFilterFactory.GetAvailableFilterNames())
			{
				// A fresh buffer is built for the comparison because Run alters its argument; a
				// filter that leaves this pattern unchanged fails with its name as the message.
				Assert.False(Pixels(160, 90).SequenceEqual(Run(name, Pixels(160, 90), 160, 90)), name);
			}
		}

		[Fact]
		public void UnknownNoneAndEmptyNamesGiveNoFilter()
		{
			Assert.Null(CAFilterFactory.GetFilter("No Such Filter"));
			Assert.Null(CAFilterFactory.GetFilter("none"));
			Assert.Null(CAFilterFactory.GetFilter(""));
			// The name lookup ignores case here: "SEPIA" gives the sepia filter.
			Assert.IsType<CASepiaFilter>(CAFilterFactory.GetFilter("SEPIA"));
		}

		[Fact]
		public void AsciiArtHandlesImagesNarrowerThanACell()
		{
			// A 4 x 4 image is the whole input; the test only requires that the output differ from
			// it.
			Assert.NotEqual(Pixels(4, 4), Run("ASCIIArt", Pixels(4, 4), 4, 4));
		}

		[Fact]
		public void ColourFiltersComputeTheirTables()
		{
			// B, G, R, A = 10, 200, 100, 255: luma (100*77 + 200*151 + 10*28) >> 8 = 149.
			Assert.Equal(new byte[] { 149, 149, 149, 255 }, Run("Black & White", Pixels(1, 1, 10, 200, 100, 255), 1, 1));
			Assert.Equal(new byte[] { 119, 169, 189, 255 }, Run("Sepia", Pixels(1, 1, 10, 200, 100, 255), 1, 1));
			Assert.Equal(new byte[] { 255, 85, 240, 255 }, Run("Negative", Pixels(1, 1, 10, 200, 100, 255), 1, 1));
			Assert.Equal(new byte[] { 0, 255, 85, 255 }, Run("Posterize", Pixels(1, 1, 10, 200, 100, 255), 1, 1));
			// Blast swaps the blue and red bytes of this pixel: 10, 200, 100 becomes 100, 200, 10.
			Assert.Equal(new byte[] { 100, 200, 10, 255 }, Run("Blast", Pixels(1, 1, 10, 200, 100, 255), 1, 1));
		}

		[Theory]
		[InlineData("8BitRetro", new byte[] { 15, 172, 139, 255 })]
		[InlineData("Vivid Warm", new byte[] { 90, 117, 131, 255 })]
		[InlineData("Dramatic Cool", new byte[] { 121, 83, 83, 255 })]
		public void PalettesAndTintsLandInTheirOwnChannels(string name, byte[] bgra)
		{
			// Mid-gray 128: the retro filter's medium green (R 139, G 172, B 15), a warm red lean,
			// a cool blue lean.
			Assert.Equal(bgra, Run(name, Pixels(1, 1, 128, 128, 128, 255), 1, 1));
		}

		[Fact]
		public void PixelateFillsEachBlockWithItsFirstPixel()
		{
			byte[] data = Run("Pixelate", Pixels(10, 10), 10, 10);
			byte[] source = Pixels(10, 10);
			for (int y = 0; y < 10; y++)
			{
				for (int x = 0; x < 10; x++)
				{
					// Index of the top-left pixel of the 8-pixel block holding (x, y). For (9, 9),
					// y/8*8 = 8 and x/8*8 = 8, so the index is (8*10 + 8)*4 = 352. Only the blue
					// byte of each pixel is compared.
					int corner = ((y / 8 * 8 * 10) + (x / 8 * 8)) * 4;
					Assert.Equal(source[corner], data[(y * 10 + x) * 4]);
				}
			}
		}

		[Fact]
		public void MirrorCopiesTheLeftHalfAndFlipSwapsRows()
		{
			byte[] row = { 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4 };
			// Read as a 4 x 1 row, pixels 1,2,3,4 become 1,2,2,1; read as 2 x 2, the same bytes
			// have their two rows swapped.
			Assert.Equal(new byte[] { 1, 1, 1, 1, 2, 2, 2, 2, 2, 2, 2, 2, 1, 1, 1, 1 }, Run("Mirror Horizontal", (byte[])row.Clone(), 4, 1));
			Assert.Equal(new byte[] { 3, 3, 3, 3, 4, 4, 4, 4, 1, 1, 1, 1, 2, 2, 2, 2 }, Run("Flipped Vertical", (byte[])row.Clone(), 2, 2));
		}
	}
}
