// Stand-in for Accord.Math (not served by NuGet here): only FourierTransform.FFT, the one call
// GLOW2's AudioSpectrum makes. The transform itself is done by the FftSharp package.
using System.Numerics;

namespace Accord.Math
{
    public static class FourierTransform
    {
        public enum Direction
        {
            Forward = 1,
            Backward = -1
        }

        /// <summary>
        /// Transforms data in place. Its length must be a power of two.
        /// </summary>
        public static void FFT(Complex[] data, Direction direction)
        {
            if (direction == Direction.Forward)
                FftSharp.FFT.Forward(data);
            else
                FftSharp.FFT.Inverse(data);
        }
    }
}
