using System.Drawing;
using System.Drawing.Imaging;
using DeviceInfoHelp;
using Xunit;

namespace ValvoLio.Tests.DeviceHelp
{
    public class ImageHelpTests
    {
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
                    g.Clear(Color.FromArgb(0, 0, 0, 255));
                }
                using (var result = ImageOverlay.FastOverlay(baseImage, overlay, new Point(1, 1)))
                {
                    Assert.Equal(Color.Red.ToArgb(), result.GetPixel(1, 1).ToArgb());
                }
            }
        }
    }
}
