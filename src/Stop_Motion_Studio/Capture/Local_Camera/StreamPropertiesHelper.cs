using Windows.Media.MediaProperties;

namespace Stop_Motion_Studio.Capture.Local_Camera
{
    /// <summary>
    /// Reads size and frame rate from a video or image stream format of the local camera.
    /// </summary>
    internal class StreamPropertiesHelper
    {
        private readonly IMediaEncodingProperties mProperties;

        public StreamPropertiesHelper(IMediaEncodingProperties properties)
        {
            mProperties = properties;
        }

        public uint Width
        {
            get
            {
                if (mProperties is ImageEncodingProperties image) return image.Width;
                if (mProperties is VideoEncodingProperties video) return video.Width;
                return 0;
            }
        }

        public uint Height
        {
            get
            {
                if (mProperties is ImageEncodingProperties image) return image.Height;
                if (mProperties is VideoEncodingProperties video) return video.Height;
                return 0;
            }
        }

        /// <summary>
        /// Frames per second of a video format; 0 for an image format.
        /// </summary>
        public double FrameRate
        {
            get
            {
                if (mProperties is VideoEncodingProperties video && video.FrameRate.Denominator != 0)
                {
                    return (double)video.FrameRate.Numerator / video.FrameRate.Denominator;
                }
                return 0;
            }
        }

        public double AspectRatio => Height != 0 ? (double)Width / Height : double.NaN;

        public IMediaEncodingProperties EncodingProperties => mProperties;
    }
}
