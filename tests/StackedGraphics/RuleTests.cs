/*
 * Exercises the helper extensions used for drawing. It checks bitmap conversion, fading and
 * rotation, and how FormatRate maps raw readings onto a 0 to 1 scale for each record type. It also
 * checks the network unit naming and RAM rates while the RAM maximum is automatic, and it checks
 * that building rainbow frames leaves the caller's color array unchanged. DrawStackedHelp keeps
 * its maximums in static members that these tests read and change.
 */
using System.Drawing;
using SkiaSharp;
using StackedGraphics;
using Xunit;

namespace ValvoLio.Tests.StackedGraphics
{
    public class RuleTests
    {
        [Fact]
        public void BitmapConversionsKeepPixelsFadeAndRotate()
        {
            // A 40 by 20 opaque red bitmap, so any pixel can be checked against a known color.
            using (var source = new SKBitmap(new SKImageInfo(40, 20, SKColorType.Bgra8888, SKAlphaType.Premul)))
            {
                source.Erase(new SKColor(255, 0, 0, 255));
                using (Bitmap bitmap = source.ToSystemDrawingBitmap())
                {
                    Assert.Equal(new Size(40, 20), bitmap.Size);
                    Assert.Equal(Color.FromArgb(255, 255, 0, 0).ToArgb(), bitmap.GetPixel(5, 5).ToArgb());
                }
                using (var faded = source.ChangeBitmapOpacityWithCanvas(0.5f))
                {
                    // Half of alpha 255 is 127.5, so the range allows the result to round either
                    // way.
                    Assert.InRange(faded.GetPixel(5, 5).Alpha, 126, 128);
                }
                using (var rotated = source.CloneAndRotateWithAutoSize(90))
                {
                    // A 90 degree turn swaps the sides, so 40 by 20 becomes 20 by 40.
                    Assert.Equal(20, rotated.Width);
                    Assert.Equal(40, rotated.Height);
                }
            }
        }

        [Fact]
        public void FormatRateScalesToTheRangeOfEachType()
        {
            // A usage of 50 maps to 0.5, and a GPU temperature of 150 maps to 1.
            Assert.Equal(0.5f, 50f.FormatRate(DataRecordType.UsageRateCPU));
            Assert.Equal(1f, 150f.FormatRate(DataRecordType.TemperatureGPU));
            Assert.Equal(0.5f, (DrawStackedHelp.CPUMaxClock / 2).FormatRate(DataRecordType.ColockCPU));

            // The fan maximum grows with a faster reading and stays there.
            var fanMax = DrawStackedHelp.FanMaxSpeed * 2;
            // This call must run before the next one, because it is the reading that raises the
            // fan maximum to twice its starting value.
            Assert.Equal(1f, fanMax.FormatRate(DataRecordType.FanSpeed));
            Assert.Equal(0.5f, (fanMax / 2).FormatRate(DataRecordType.FanSpeed));

            // 3 × 1024 × 1024 bytes is divided by 1024 twice, which gives 3 with the unit Mbps.
            DrawStackedHelp.ToNetworkBytesName(3 * 1024 * 1024, out float v, out string unit);
            Assert.Equal(3f, v);
            Assert.Equal("Mbps", unit);
        }

        [Fact]
        public void RamRateFollowsTheReadingsWhileItsMaximumIsAutomatic()
        {
            var saved = DrawStackedHelp.RamMaxSize;
            // The maximum is static and shared with other tests, so the old value is saved first
            // and restored in the finally block.
            DrawStackedHelp.RamMaxSize = -1;
            try
            {
                var rates = new float[] { 8, 4 }.FormatRate(DataRecordType.UsageRateRAM);
                Assert.InRange(rates[0], 0f, 1f);
                // The rate is linear in the reading, so 4 gives exactly half the rate of 8.
                Assert.Equal(rates[0] / 2, rates[1]);
            }
            finally
            {
                DrawStackedHelp.RamMaxSize = saved;
            }
        }

        [Fact]
        public void RainbowFramesLeaveTheCallersColorsInOrder()
        {
            var colors = DrawStacked5.RainbowFlowGenerator.GenerateRainbowColors(3);
            // A copy taken before the frames are built, to compare against afterwards.
            var given = (Color[])colors.Clone();
            foreach (var frame in DrawStacked5.RainbowFlowGenerator.GenerateRainbowFlowAnimation(4, 4, colors, 2))
            {
                // Each frame is disposed as soon as it has been produced.
                frame.Dispose();
            }
            Assert.Equal(given, colors);
        }
    }
}
