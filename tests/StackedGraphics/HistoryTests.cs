/*
 * Checks the reading history kept by DrawStacked: 65 CPU temperatures go in, and the test reads
 * them back newest first, oldest first and as a full window of sixty.
 */
using StackedGraphics;
using Xunit;

namespace ValvoLio.Tests.StackedGraphics
{
    public class HistoryTests
    {
        [Fact]
        public void ReadingsComeBackNewestFirstOrOldestFirstAndWrapAfterSixty()
        {
            var history = new DrawStacked();
            for (int i = 1; i <= 65; i++)
            {
                history.AddData(DataRecordType.TemperatureCPU, i);
            }

            Assert.Equal(65, history.GetValue(DataRecordType.TemperatureCPU, 0));
            Assert.Equal(new float[] { 65, 64, 63 }, history.GetValues(DataRecordType.TemperatureCPU, 3));
            // The third argument reverses the order, so the same three newest readings come back
            // oldest first.
            Assert.Equal(new float[] { 63, 64, 65 }, history.GetValues(DataRecordType.TemperatureCPU, 3, 1));
            var all = history.GetValues(DataRecordType.TemperatureCPU, 60);
            // The sixty newest readings run from 65 down to 6, so index 59 holds 65 - 59 = 6.
            Assert.Equal(6, all[59]);
            // A type that was never given a reading reads as 0.
            Assert.Equal(0, history.GetValue(DataRecordType.TemperatureGPU, 0));
        }
    }
}
