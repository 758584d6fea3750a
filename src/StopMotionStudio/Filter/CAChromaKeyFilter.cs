/*
 * Keys out pixels whose colour is close to a chosen key colour by setting their alpha to 0 and
 * every other pixel's alpha to 255, leaving the colour bytes unchanged. SetColorToReplace turns
 * the key colour into the Cr and Cb values that ProcessImage compares against, and SetSensitivity
 * sets the radius of that comparison.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics.Imaging;
using Windows.UI;

namespace StopMotionStudio.Filter
{
    public class CAChromaKeyFilter : CABitmapFilter
    {
        private Color _mColorToReplace = Colors.Green;
        private float _mSensitivity = 0.49f;
        /// <summary>
        /// Kept as the square of _mSensitivity, as SetSensitivity stores it, so ProcessImage can
        /// compare squared distances without taking a square root.
        /// </summary>
        private float _mSensitivitySq = 0.24010001f;

        // Target mask chroma profiles
        private double _maskCr = -0.418363124;
        private double _maskCb = -0.331253022;

        public void SetSensitivity(double sensitivity)
        {
            _mSensitivity = (float)sensitivity;
            _mSensitivitySq = _mSensitivity * _mSensitivity;
        }

        public void SetColorToReplace(Color color)
        {
            _mColorToReplace = color;
            double r = color.R / 255.0;
            double g = color.G / 255.0;
            double b = color.B / 255.0;

            double yLum = 0.2989 * r + 0.5866 * g + 0.1145 * b;
            _maskCr = 0.7132 * (r - yLum);
            _maskCb = 0.5647 * (b - yLum);
        }

        protected override void ProcessImage(byte[] data, int width, int height)
        {
            int length = data.Length;
            float sensSq = _mSensitivitySq;
            double mrCr = _maskCr;
            double mrCb = _maskCb;

            for (int i = 0; i < length; i += 4)
            {
                // Format is BGRA
                byte b = data[i + 0];
                byte g = data[i + 1];
                byte r = data[i + 2];

                // Normalize 0.0-1.0 and convert to YCbCr Chroma
                double rF = r / 255.0;
                double gF = g / 255.0;
                double bF = b / 255.0;

                double y = 0.2989 * rF + 0.5866 * gF + 0.1145 * bF;
                double cr = 0.7132 * (rF - y);
                double cb = 0.5647 * (bF - y);

                // Euclidean distance evaluation on blue/red axes
                double deltaCr = mrCr - cr;
                double deltaCb = mrCb - cb;
                double distanceSq = deltaCr * deltaCr + deltaCb * deltaCb;

                // Mask transparency evaluation
                data[i + 3] = (distanceSq < sensSq) ? (byte)0 : (byte)255;
            }
        }
    }
}
