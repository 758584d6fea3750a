// Stands in for Win2D's Microsoft.Graphics.Canvas.CanvasDevice and ICanvasResourceCreator
// (package Microsoft.Graphics.Win2D, not served here). There is no GPU behind it: a device only
// ties the bitmaps, render targets and drawing sessions made from it together.
namespace Microsoft.Graphics.Canvas
{
    public interface ICanvasResourceCreator
    {
        CanvasDevice Device { get; }
    }

    public sealed class CanvasDevice : ICanvasResourceCreator, IDisposable
    {
        private static CanvasDevice sharedDevice;

        public CanvasDevice Device => this;

        /// <summary>Largest width or height, in pixels, of a bitmap made on this device.</summary>
        public int MaximumBitmapSizeInPixels => 16384;

        public static CanvasDevice GetSharedDevice()
        {
            return sharedDevice ??= new CanvasDevice();
        }

        /// <summary>A device without a GPU is never lost.</summary>
        public bool IsDeviceLost(int hresult) => false;

        public void Dispose() { }
    }
}
