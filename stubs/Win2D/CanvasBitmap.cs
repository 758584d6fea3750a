// Stands in for Win2D's Microsoft.Graphics.Canvas.CanvasBitmap and ICanvasImage (package
// Microsoft.Graphics.Win2D, not served here). A bitmap is its pixel bytes in memory (four bytes a
// pixel, in the order its DirectXPixelFormat names), its size in pixels and its DPI; sizes in
// device-independent pixels (DIPs) are pixels * 96 / DPI, as in Win2D.
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Effects;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Microsoft.Graphics.Canvas
{
    public interface ICanvasImage : IGraphicsEffectSource, IDisposable
    {
    }

    public class CanvasBitmap : ICanvasImage, IDirect3DSurface
    {
        private byte[] pixels;

        internal CanvasBitmap(CanvasDevice device, int pixelWidth, int pixelHeight, float dpi, DirectXPixelFormat format, byte[] pixelBytes)
        {
            Device = device;
            SizeInPixels = new BitmapSize { Width = (uint)pixelWidth, Height = (uint)pixelHeight };
            Dpi = dpi;
            Format = format;
            pixels = pixelBytes ?? new byte[pixelWidth * pixelHeight * 4];
        }

        public CanvasDevice Device { get; }

        public float Dpi { get; }

        public DirectXPixelFormat Format { get; }

        public BitmapSize SizeInPixels { get; }

        /// <summary>Size in DIPs.</summary>
        public Size Size => new Size(SizeInPixels.Width * 96.0 / Dpi, SizeInPixels.Height * 96.0 / Dpi);

        /// <summary>Bounds in DIPs, at the origin.</summary>
        public Rect Bounds => new Rect(0, 0, Size.Width, Size.Height);

        public Direct3DSurfaceDescription Description => new Direct3DSurfaceDescription
        {
            Width = (int)SizeInPixels.Width,
            Height = (int)SizeInPixels.Height,
            Format = Format,
            MultisampleDescription = new Direct3DMultisampleDescription { Count = 1 }
        };

        public static CanvasBitmap CreateFromBytes(ICanvasResourceCreator resourceCreator, byte[] bytes, int widthInPixels, int heightInPixels, DirectXPixelFormat format)
        {
            return new CanvasBitmap(resourceCreator.Device, widthInPixels, heightInPixels, 96f, format, (byte[])bytes.Clone());
        }

        /// <summary>Copies the pixels of a Bgra8 or Rgba8 software bitmap, at 96 DPI.</summary>
        public static CanvasBitmap CreateFromSoftwareBitmap(ICanvasResourceCreator resourceCreator, SoftwareBitmap sourceBitmap)
        {
            DirectXPixelFormat format = sourceBitmap.BitmapPixelFormat switch
            {
                BitmapPixelFormat.Bgra8 => DirectXPixelFormat.B8G8R8A8UIntNormalized,
                BitmapPixelFormat.Rgba8 => DirectXPixelFormat.R8G8B8A8UIntNormalized,
                _ => throw new ArgumentException("Unsupported pixel format " + sourceBitmap.BitmapPixelFormat)
            };
            var bytes = new byte[sourceBitmap.PixelWidth * sourceBitmap.PixelHeight * 4];
            sourceBitmap.CopyToBuffer(bytes.AsBuffer());
            return new CanvasBitmap(resourceCreator.Device, sourceBitmap.PixelWidth, sourceBitmap.PixelHeight, 96f, format, bytes);
        }

        /// <summary>Decodes an image stream to premultiplied B8G8R8A8 pixels at 96 DPI.</summary>
        public static IAsyncOperation<CanvasBitmap> LoadAsync(ICanvasResourceCreator resourceCreator, IRandomAccessStream stream)
        {
            return Decode(resourceCreator.Device, stream).AsAsyncOperation();
        }

        /// <summary>Loads an image file: an absolute path, a path relative to the program's folder, or an ms-appx/ms-appdata URI.</summary>
        public static IAsyncOperation<CanvasBitmap> LoadAsync(ICanvasResourceCreator resourceCreator, string fileName)
        {
            return LoadFile(resourceCreator.Device, fileName).AsAsyncOperation();
        }

        private static async Task<CanvasBitmap> LoadFile(CanvasDevice device, string fileName)
        {
            StorageFile file = fileName.StartsWith("ms-app", StringComparison.OrdinalIgnoreCase)
                ? await StorageFile.GetFileFromApplicationUriAsync(new Uri(fileName))
                : await StorageFile.GetFileFromPathAsync(Path.Combine(AppContext.BaseDirectory, fileName));
            using IRandomAccessStream stream = await file.OpenReadAsync();
            return await Decode(device, stream);
        }

        private static async Task<CanvasBitmap> Decode(CanvasDevice device, IRandomAccessStream stream)
        {
            BitmapDecoder decoder = await BitmapDecoder.CreateAsync(stream);
            using SoftwareBitmap bitmap = await decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
            return CreateFromSoftwareBitmap(device, bitmap);
        }

        /// <summary>Encodes the pixels, as premultiplied colour, into the stream.</summary>
        public IAsyncAction SaveAsync(IRandomAccessStream stream, CanvasBitmapFileFormat fileFormat)
        {
            return Encode(stream).AsAsyncAction();
        }

        private async Task Encode(IRandomAccessStream stream)
        {
            BitmapEncoder encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, stream);
            BitmapPixelFormat format = Format == DirectXPixelFormat.R8G8B8A8UIntNormalized ? BitmapPixelFormat.Rgba8 : BitmapPixelFormat.Bgra8;
            encoder.SetPixelData(format, BitmapAlphaMode.Premultiplied, SizeInPixels.Width, SizeInPixels.Height, Dpi, Dpi, pixels);
            await encoder.FlushAsync();
        }

        /// <summary>A copy of the pixel bytes, row by row from the top.</summary>
        public byte[] GetPixelBytes() => (byte[])pixels.Clone();

        /// <summary>Replaces every pixel; the array must hold exactly the bitmap's bytes.</summary>
        public void SetPixelBytes(byte[] valueElements)
        {
            if (valueElements.Length != pixels.Length)
            {
                throw new ArgumentException("Expected " + pixels.Length + " bytes, got " + valueElements.Length);
            }
            System.Buffer.BlockCopy(valueElements, 0, pixels, 0, pixels.Length);
        }

        /// <summary>The pixel bytes themselves, for the drawing session of a render target.</summary>
        internal byte[] Pixels => pixels;

        public void Dispose() { }
    }
}
