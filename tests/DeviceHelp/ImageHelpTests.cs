/*
 * Tests two bitmap helpers. RotateImage with 2 should turn an image upside down, and
 * ImageOverlay.FastOverlay should blend a 32-bit ARGB overlay onto a 24-bit RGB base. TwoColors
 * makes a 4×2 image with a red top row and a blue bottom row, so a half turn shows in any column.
 */
using System.Drawing;
using System.Drawing.Imaging;
using DeviceInfoHelp;
using global::DeviceHelp.Image;
using Xunit;

namespace ValvoLio.Tests.DeviceHelp
{
    public class ImageHelpTests
    {
        static Bitmap TwoColors()
        {
            var bmp = new Bitmap(4, 2, PixelFormat.Format32bppArgb);
            for (int x = 0; x < 4; x++)
            {
                bmp.SetPixel(x, 0, Color.Red);
                bmp.SetPixel(x, 1, Color.Blue);
            }
            return bmp;
        }

        [Fact]
        public void HalfTurnPutsTheBottomRowOnTop()
        {
            using (var bmp = TwoColors())
            using (var rotated = bmp.RotateImage(2))
            {
                // Each row is one colour, so only the swap of top and bottom is checked, not any
                // left-right mirroring.
                Assert.Equal(Color.Blue.ToArgb(), rotated.GetPixel(1, 0).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), rotated.GetPixel(1, 1).ToArgb());
            }
        }

        [Fact]
        public void OverlayBlendsWithABaseOfAnotherFormat()
        {
            using (var baseImage = new Bitmap(4, 4, PixelFormat.Format24bppRgb))
            using (var overlay = new Bitmap(2, 2, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(baseImage))
                {
                    g.Clear(Color.Red);
                }
                using (var g = Graphics.FromImage(overlay))
                {
                    // Alpha 0 makes the overlay fully transparent, so blending must leave the red
                    // base pixel unchanged.
                    g.Clear(Color.FromArgb(0, 0, 0, 255));
                }
                using (var result = ImageOverlay.FastOverlay(baseImage, overlay, new Point(1, 1)))
                {
                    // Pixel (1,1) is where the overlay's top-left corner lands, given the offset
                    // Point(1,1).
                    Assert.Equal(Color.Red.ToArgb(), result.GetPixel(1, 1).ToArgb());
                }
            }
        }
    }
}
