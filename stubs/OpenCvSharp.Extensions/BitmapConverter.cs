// Stand-in for OpenCvSharp4.Extensions, which no registry here serves: only the members DalneBex calls.
// Copies the pixels between a System.Drawing.Bitmap and an 8-bit, 3-channel (BGR) Mat.
using System.Drawing;
using System.Drawing.Imaging;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        public static Mat ToMat(this Bitmap src)
        {
            // Forces 3-channel output, whereas OpenCvSharp keeps 8-bit and 32-bit bitmaps as 1-
            // and 4-channel Mats.
            var data = src.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                using (var pixels = Mat.FromPixelData(src.Height, src.Width, MatType.CV_8UC3, data.Scan0, data.Stride))
                {
                    return pixels.Clone();
                }
            }
            finally
            {
                src.UnlockBits(data);
            }
        }

        public static Bitmap ToBitmap(this Mat src)
        {
            // Always 24-bit, unlike OpenCvSharp's channel-matched format.
            var dst = new Bitmap(src.Width, src.Height, PixelFormat.Format24bppRgb);
            var data = dst.LockBits(new Rectangle(0, 0, dst.Width, dst.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                using (var pixels = Mat.FromPixelData(dst.Height, dst.Width, MatType.CV_8UC3, data.Scan0, data.Stride))
                {
                    src.CopyTo(pixels);
                }
            }
            finally
            {
                dst.UnlockBits(data);
            }
            return dst;
        }
    }
}
