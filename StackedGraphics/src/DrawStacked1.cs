/*
 * Renders one metric as a square gauge tile. The shorter LCD side, scaled by FontSize, sets the
 * tile size. The slot's record is looked up by type, normalised to a 0–1 ratio by FormatRate and
 * drawn as a ring whose sweep is that ratio of 290 degrees. Three centred text lines follow:
 * value, unit and caption. The GDI+ result is converted to an SKBitmap, and any exception yields
 * null.
 */
using SkiaSharp;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;

namespace StackedGraphics
{
    public class DrawStacked1 : DrawStackedObject
    {
        public int ShowMode { get; set; } = 0;

        /// <summary>
        /// 1 shrinks the tile to 75% of the shorter LCD side and 2 to 50%. Any other value keeps
        /// the full side.
        /// </summary>
        public int FontSize { get; set; } = 0;

        /// <summary>
        /// A single slot. Its mode holds a DataRecordType as an int and chooses which record is
        /// shown.
        /// </summary>
        public DrawStackedItemInfo[] drawStackedItemInfos { get; set; } =
        [
            new DrawStackedItemInfo()
        ];

        /// <summary>
        /// These three ratios are multiplied by _lcdSize to get ring geometry in pixels, so the
        /// ring scales with the tile.
        /// </summary>
        private static readonly float defRingInterval = 0.27586207f;
        private static readonly float defRingRadius = 0.3448276f;
        private static readonly float defRoundRadius = 2.7586207f;
        /// <summary>
        /// Side of the square output, recomputed at the start of each GetBitmap call and kept as
        /// instance state.
        /// </summary>
        private int _lcdSize;

        /// <summary>
        /// The default tile shows CPU temperature with a two-colour ring. color1 is also used for
        /// all the text.
        /// </summary>
        public DrawStacked1()
        {
            stackedType = DrawStackedType.Mode1;
            drawStackedItemInfos[0].mode = (int)DataRecordType.TemperatureCPU;
            drawStackedItemInfos[0].SetColor0(Color.FromArgb(193, 45, 201));
            drawStackedItemInfos[0].SetColor1(Color.FromArgb(255, 169, 172));
        }

        /// <summary>
        /// Builds the whole tile on each call from the newest sample of the matching record. No
        /// drawing state is cached between calls.
        /// </summary>
        public override SKBitmap GetBitmap(DataRecord[] datas, Color backColor, int temperatureType, int lcdWidth, int lcdHeight)
        {
            try
            {
                // Example: a 320x240 LCD with FontSize 1 gives min 240, then 180, so the tile is
                // 180x180.
                _lcdSize = Math.Min(lcdWidth, lcdHeight);
                if (FontSize == 1)
                {
                    _lcdSize = (int)(_lcdSize * 0.75);
                }
                else if (FontSize == 2)
                {
                    _lcdSize = (int)(_lcdSize * 0.5);
                }
                using var bmp = new Bitmap(_lcdSize, _lcdSize);
                using var g = Graphics.FromImage(bmp);
                g.Clear(backColor);
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                // A record of type None returns just the cleared background, with no ring or
                // text.
                var data = datas.DrawStackedItemSearch(drawStackedItemInfos[0].mode);
                if (data.dataType == DataRecordType.None)
                {
                    return bmp.ToSKBitmapFast();
                }
                // Full-scale sweep in degrees. A ratio of 1.0 draws 290 degrees.
                var maxSweep = 290f;
                // Example: a CPU temperature of 65 becomes 65/100 = 0.65, so the sweep is 0.65 ×
                // 290 = 188.5 degrees.
                var val = data.GetValue(0).FormatRate(data.dataType);

                // Example with _lcdSize 240: roundRadius is (int)662.07 = 662, ringInterval is 66
                // and ringRadius is 82. The two radii passed below are 596 and 514.
                var roundRadius = (int)(defRoundRadius * _lcdSize);

                var ringInterval = (int)(defRingInterval * _lcdSize);
                var ringRadius = (int)(defRingRadius * _lcdSize);

                var sweep = val * maxSweep;

                // The ring is rendered on a roundRadius*2 square, 1324 px in the 240 example. That
                // is larger than the tile.
                using var p1 = RingGenerator.CreateRoundedRing(roundRadius * 2, roundRadius * 2, roundRadius - ringInterval, roundRadius - ringInterval - ringRadius, 125, sweep, drawStackedItemInfos[0].GetColor0(), drawStackedItemInfos[0].GetColor1(), maxSweep);
                // Scales the whole ring image down to fill the tile.
                g.DrawImage(p1, new Rectangle(0, 0, bmp.Width, bmp.Height), new Rectangle(0, 0, p1.Width, p1.Height), GraphicsUnit.Pixel);

                string caption;
                string text;
                string unit;
                // temperatureType 0 shows Celsius. Any other value converts through
                // CelsiusToFahrenheit.
                if (data.dataType == DataRecordType.TemperatureCPU)
                {
                    caption = "CPU";
                    var v0 = data.GetValue(0);
                    if (temperatureType == 0)
                    {
                        text = v0.ToString("0");
                        unit = "°C";
                    }
                    else
                    {
                        text = CelsiusToFahrenheit(v0).ToString("0");
                        unit = "°F";
                    }
                }
                else if (data.dataType == DataRecordType.TemperatureGPU)
                {
                    caption = "GPU";
                    var v0 = data.GetValue(0);
                    if (temperatureType == 0)
                    {
                        text = v0.ToString("0");
                        unit = "°C";
                    }
                    else
                    {
                        text = CelsiusToFahrenheit(v0).ToString("0");
                        unit = "°F";
                    }
                }
                else if (data.dataType == DataRecordType.UsageRateCPU)
                {
                    // The raw sample is printed with no decimals, for example 42.6 shows as "43".
                    text = data.GetValue(0).ToString("0");
                    unit = "%";
                    caption = "CPU";
                }
                else if (data.dataType == DataRecordType.UsageRateGPU)
                {
                    text = data.GetValue(0).ToString("0");
                    unit = "%";
                    caption = "GPU";
                }
                else if (data.dataType == DataRecordType.PowerCPU)
                {
                    text = data.GetValue(0).ToString("0");
                    unit = "W";
                    caption = "CPU";
                }
                else if (data.dataType == DataRecordType.FanSpeed)
                {
                    text = data.GetValue(0).ToString("0");
                    unit = "RPM";
                    caption = "FAN";
                }
                else if (data.dataType == DataRecordType.ColockCPU)
                {
                    text = data.GetValue(0).ToString("0");
                    unit = "Mhz";
                    caption = "CPU";
                }
                else if (data.dataType == DataRecordType.ColockGPU)
                {
                    text = data.GetValue(0).ToString("0");
                    unit = "Mhz";
                    caption = "GPU";
                }
                else if (data.dataType == DataRecordType.UsageRateRAM)
                {
                    text = data.GetValue(0).ToString("0");
                    unit = "GB";
                    caption = "RAM";
                }
                else if (data.dataType == DataRecordType.NetworkUp)
                {
                    // Divides the speed by 1024 until it fits a unit. For example, 3,000,000 gives
                    // about 2.86 Mbps, shown as "3".
                    DrawStackedHelp.ToNetworkBytesName(data.GetValue(0), out var v, out var n);
                    text = v.ToString("0");
                    unit = n;
                    caption = "NetworkUp";
                }
                else if (data.dataType == DataRecordType.NetworkDown)
                {
                    DrawStackedHelp.ToNetworkBytesName(data.GetValue(0), out var v, out var n);
                    text = v.ToString("0");
                    unit = n;
                    caption = "NetworkDown";
                }
                else
                {
                    // Types with no branch draw the ring with blank text.
                    text = "";
                    unit = "";
                    caption = "";
                }

                float rx1 = 0;
                float ry1 = 0;
                float rw1 = 0;
                float rh1 = 0;

                // Each text rectangle spans the full tile width, so the centred StringFormat
                // centres every line horizontally.
                rx1 = 0;
                rw1 = bmp.Width;

                using var sf = new StringFormat() { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Center };
                using var brush = new SolidBrush(drawStackedItemInfos[0].GetColor1());
                // The value band spans 0.379 to 0.655 of the tile height. At 240 px that is y 91
                // to 157, with a font of about 38 px.
                using (var font = new Font("Bahnschrift", 0.15862069f * _lcdSize, FontStyle.Bold))
                {
                    ry1 = 0.37931034f * _lcdSize;
                    rh1 = 0.27586207f * _lcdSize;

                    var r = new RectangleF(rx1, ry1, rw1, rh1);

                    g.DrawString(text, font, brush, r, sf);
                }

                // The unit band spans 0.603 to 0.741 of the tile height and overlaps the bottom of
                // the value band.
                using (var font = new Font("Bahnschrift", 0.1f * _lcdSize))
                {
                    ry1 = 0.6034483f * _lcdSize;
                    rh1 = 0.13793103f * _lcdSize;

                    var r = new RectangleF(rx1, ry1, rw1, rh1);

                    g.DrawString(unit, font, brush, r, sf);
                }

                // The caption band sits near the bottom, from 0.845 to 0.914 of the tile height.
                using (var font = new Font("Source Han Sans SC", 0.05862069f * _lcdSize))
                {
                    ry1 = 0.8448276f * _lcdSize;
                    rh1 = 0.06896552f * _lcdSize;

                    var r = new RectangleF(rx1, ry1, rw1, rh1);

                    g.DrawString(caption, font, brush, r, sf);
                }

                // The conversion runs before the using declarations dispose the GDI+ bitmap and
                // Graphics.
                return bmp.ToSKBitmapFast();
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing record, yields null rather than a partial tile.
                return null;
            }
        }
    }
}
