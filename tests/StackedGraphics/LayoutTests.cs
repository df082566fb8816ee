/*
 * Checks the seven stacked layouts. History builds a history in which every record type climbs to
 * a chosen value. Draw renders that history at 320 by 320 and returns the raw pixel bytes, so two
 * drawings can be compared byte for byte. The other tests draw an all-zero history with the curve
 * layout, switch the temperature type, and save a configured layout and read it back.
 */
using System.Drawing;
using System.Linq;
using SkiaSharp;
using StackedGraphics;
using Xunit;

namespace ValvoLio.Tests.StackedGraphics
{
    public class LayoutTests
    {
        /// <summary>
        /// Each type gets 20 readings of value * (i + 1) / 20, so History(90) gives 4.5, 9, and so
        /// on up to 90, and the newest reading equals the value.
        /// </summary>
        static DrawStacked History(float value)
        {
            var history = new DrawStacked();
            foreach (DataRecordType type in System.Enum.GetValues(typeof(DataRecordType)))
            {
                for (int i = 0; i < 20; i++)
                {
                    history.AddData(type, value * (i + 1) / 20);
                }
            }
            return history;
        }

        /// <summary>
        /// The bytes are read inside the using block, before the bitmap is disposed.
        /// </summary>
        static byte[] Draw(IDrawStacked layout, DrawStacked history, int temperatureType = 0)
        {
            using (SKBitmap bitmap = layout.GetBitmap(history.dataRecords.ToArray(), Color.Black, temperatureType, 320, 320))
            {
                Assert.NotNull(bitmap);
                Assert.Equal(320, bitmap.Width);
                Assert.Equal(320, bitmap.Height);
                return bitmap.Bytes;
            }
        }

        public static TheoryData<int> Modes => new TheoryData<int> { 0, 1, 2, 3, 4, 5, 6 };

        [Theory]
        [MemberData(nameof(Modes))]
        public void EachLayoutDrawsTheScreenSizeAndFollowsTheReadings(int mode)
        {
            IDrawStacked[] layouts =
            {
                new DrawStacked0(), new DrawStacked1(), new DrawStacked2(), new DrawStacked3(),
                new DrawStacked4(), new DrawStacked5(), new DrawStacked6()
            };
            var layout = layouts[mode];
            Assert.Equal((DrawStackedType)mode, layout.stackedType);

            var low = Draw(layout, History(10));
            var high = Draw(layout, History(90));
            // At least one non-zero byte shows that something was drawn on the bitmap.
            Assert.Contains(low, b => b != 0);
            if (mode != 3 && mode != 5)
            {
                // The clock (3) and the time (5) show the time, not the readings.
                Assert.False(low.SequenceEqual(high));
            }
        }

        [Fact]
        public void CurveLayoutDrawsAnAllZeroHistory()
        {
            // Every reading here is 0, and the size is 290 rather than 320.
            using (SKBitmap bitmap = new DrawStacked2().GetBitmap(History(0).dataRecords.ToArray(), Color.Black, 0, 290, 290))
            {
                Assert.NotNull(bitmap);
            }
        }

        [Fact]
        public void TemperatureTypeSwitchesTheShownUnit()
        {
            var layout = new DrawStacked1();
            // Setting the first item to CPU temperature makes the drawn value a temperature, so
            // the temperatureType argument can change the picture.
            layout.drawStackedItemInfos[0].mode = (int)DataRecordType.TemperatureCPU;
            Assert.False(Draw(layout, History(50), 0).SequenceEqual(Draw(layout, History(50), 1)));
            // 50 °C × 9 / 5 + 32 = 122 °F.
            Assert.Equal(122f, DrawStackedObject.CelsiusToFahrenheit(50));
        }

        [Fact]
        public void SavedLayoutReadsBackAsTheSameConcreteLayout()
        {
            // Values other than the defaults are set so that the round trip proves they were
            // saved.
            var layout = new DrawStacked4 { ShowMode = 1, FontSize = 2 };
            layout.drawStackedItemInfos[0].mode = (int)DataRecordType.FanSpeed;
            layout.drawStackedItemInfos[0].SetColor0(Color.FromArgb(255, 10, 20, 30));
            layout.drawStackedItemInfos[1].X = 0.25f;

            var saved = layout.SaveString();
            // ToIDrawStacked returns the concrete layout class named in the saved string.
            var read = Assert.IsType<DrawStacked4>(DrawStackedObject.ToIDrawStacked(saved));

            Assert.Equal(DrawStackedType.Mode4, read.stackedType);
            Assert.Equal(1, read.ShowMode);
            Assert.Equal(2, read.FontSize);
            Assert.Equal(layout.drawStackedItemInfos.Length, read.drawStackedItemInfos.Length);
            Assert.Equal((int)DataRecordType.FanSpeed, read.drawStackedItemInfos[0].mode);
            Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), read.drawStackedItemInfos[0].color0);
            Assert.Equal(0.25f, read.drawStackedItemInfos[1].X);
            // Saving the copy that was read back gives the same string again.
            Assert.Equal(saved, read.SaveString());
            Assert.IsType<DrawStacked6>(DrawStackedObject.ToIDrawStacked(new DrawStacked6().SaveString()));
        }
    }
}
