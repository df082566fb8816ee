/*
 * Draws one or two readings as concentric rings, each with a large value, a small unit, a label
 * and a coloured dot, on a square bitmap returned as an SKBitmap. GetBitmap keeps the slots whose
 * mode is not None and sizes the canvas from the LCD and FontSize. It gets the text and fill
 * fraction from GetDrawString and a ring image from RingGenerator, then scales that image onto the
 * whole canvas. With two items, the second ring lies inside the first, and their texts meet at the
 * vertical centre line. The helpers read _lcdSize, which GetBitmap sets first.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using static System.Drawing.Color;
using static StackedGraphics.DrawStackedHelp;
using static StackedGraphics.DataRecordType;

namespace StackedGraphics
{
    public class DrawStacked4 : DrawStackedObject
    {
        public int ShowMode { get; set; }
        public int FontSize { get; set; }
        /// <summary>
        /// Two slots. Each mode is a DataRecordType cast to int.
        /// </summary>
        public DrawStackedItemInfo[] drawStackedItemInfos { get; set; } =
            new DrawStackedItemInfo[] { new DrawStackedItemInfo(), new DrawStackedItemInfo() };

        public DrawStacked4()
        {
            stackedType = DrawStackedType.Mode4;
            drawStackedItemInfos[0].mode = (int)DataRecordType.TemperatureCPU;
            drawStackedItemInfos[1].mode = (int)DataRecordType.TemperatureGPU;
            drawStackedItemInfos[0].SetColor0(FromArgb(231, 70, 173));
            drawStackedItemInfos[1].SetColor0(FromArgb(51, 73, 251));
        }

        /// <summary>
        /// Fractions of _lcdSize used for the ring geometry. defRoundRadius is above 1, so the ring
        /// image is larger than the canvas and is scaled down when drawn.
        /// </summary>
        private static readonly float defRingInterval = 0.1724138f;
        private static readonly float defRingRadius = 0.3448276f;
        private static readonly float defRoundRadius = 2.7586207f;
        /// <summary>
        /// Canvas side in pixels, set at the start of each GetBitmap call.
        /// </summary>
        private int _lcdSize = 0;

        /// <summary>
        /// Splits one reading into a number (t0), a unit (t1) and a short label (t2), and returns
        /// the FormatRate fraction in val for the ring sweep. Usage text is val*100, so the
        /// percentage shown matches the ring fill. Other types show the raw reading. Unlisted types
        /// get empty strings, but val is still computed.
        /// </summary>
        private void GetDrawString
            (DataRecord data, out string t0, out string t1, out string t2, out float val, int temperatureType)
        {
            // If the record is null, this line throws, and GetBitmap's catch then returns null for
            // the whole image.
            float v = data.GetValue(0);
            val = FormatRate(v, data.dataType);
            if (data.dataType == TemperatureCPU)
            {
                // 0 shows Celsius. Any other value converts with CelsiusToFahrenheit.
                if (temperatureType == 0)
                {
                    t0 = v.ToString("0") ?? "";
                    t1 = "°C";
                }
                else
                {
                    t0 = CelsiusToFahrenheit(v).ToString("0") ?? "";
                    t1 = "°F";
                }

                t2 = "CPU";
            }
            else if (data.dataType == TemperatureGPU)
            {
                if (temperatureType == 0)
                {
                    t0 = v.ToString("0") ?? "";
                    t1 = "°C";
                }
                else
                {
                    t0 = CelsiusToFahrenheit(v).ToString("0") ?? "";
                    t1 = "°F";
                }

                t2 = "GPU";
            }
            else if (data.dataType == UsageRateCPU)
            {
                t0 = (val * 100).ToString("0") ?? "";
                t1 = "%";
                t2 = "CPU";
            }
            else if (data.dataType == UsageRateGPU)
            {
                t0 = (val * 100).ToString("0") ?? "";
                t1 = "%";
                t2 = "GPU";
            }
            else if (data.dataType == PowerCPU)
            {
                t0 = v.ToString("0") ?? "";
                t1 = "W";
                t2 = "CPU";
            }
            else if (data.dataType == FanSpeed)
            {
                t0 = v.ToString("0") ?? "";
                t1 = "RPM";
                t2 = "FAN";
            }
            else if (data.dataType == ColockCPU)
            {
                t0 = v.ToString("0") ?? "";
                t1 = "Mhz";
                t2 = "CPU";
            }
            else if (data.dataType == ColockGPU)
            {
                t0 = v.ToString("0") ?? "";
                t1 = "Mhz";
                t2 = "GPU";
            }
            else if (data.dataType == UsageRateRAM)
            {
                t0 = v.ToString("0") ?? "";
                t1 = "GB";
                t2 = "RAM";
            }
            else if (data.dataType == NetworkUp)
            {
                float v_t = 0;
                string s_t = "";
                // ToNetworkBytesName gives a scaled number and a unit suffix, which become t0 and
                // t1.
                ToNetworkBytesName(v, out v_t, out s_t);
                t0 = v_t.ToString("0") ?? "";
                t1 = s_t;
                t2 = "Up";
            }
            else if (data.dataType == NetworkDown)
            {
                float v_t = 0;
                string s_t = "";
                ToNetworkBytesName(v, out v_t, out s_t);
                t0 = v_t.ToString("0") ?? "";
                t1 = s_t;
                t2 = "Down";
            }
            else
            {
                t0 = "";
                t1 = "";
                t2 = "";
            }
        }

        /// <summary>
        /// Draws a large value and a smaller unit after it. The line height of the large font is
        /// centred in rect. The large text is drawn at the top of that band, and the small text's
        /// top is set to the band's bottom, less the small line height and half the small em size.
        /// This places the unit near the foot of the large text.
        /// </summary>
        public static void DrawTextWithBottomAlignment
        (Graphics g, Font fontLarge, Font fontSmall,
            string textLarge, string textSmall,
            RectangleF rect, Brush brush,
            StringAlignment alignment = StringAlignment.Near, float spacing = 0)
        {
            float lHeight = fontLarge.GetHeight(g);
            var newRect = new RectangleF(rect.X, rect.Y + ((rect.Height - lHeight) / 2),
                rect.Width, lHeight);
            float baselineY = newRect.Bottom;
            float sHeight = fontSmall.GetHeight(g);
            float sy = baselineY - sHeight - (fontSmall.Size / 2);

            // MeasureString widths set the horizontal position of the pair.
            SizeF lSize = g.MeasureString(textLarge, fontLarge);
            SizeF sSize = g.MeasureString(textSmall, fontSmall);
            float x;
            if (alignment == StringAlignment.Center)
            {
                // Centred: widths of 50 and 20 with no spacing in a 120-wide box give x = left +
                // 25.
                float total = lSize.Width + spacing + sSize.Width;
                x = newRect.Left + (newRect.Width - total) / 2;
            }
            else if (alignment == StringAlignment.Far)
            {
                // Far alignment makes the pair end exactly at the box's right edge.
                x = newRect.Right - (lSize.Width + spacing + sSize.Width);
            }
            else
            {
                x = newRect.Left;
            }

            g.DrawString(textLarge, fontLarge, brush, x, newRect.Top);

            g.DrawString(textSmall, fontSmall, brush, x + lSize.Width + spacing, sy);
        }

        /// <summary>
        /// Returns null if anything throws, including when a selected slot's record is not found in
        /// datas.
        /// </summary>
        public override SKBitmap GetBitmap
            (DataRecord[] datas, Color backColor, int temperatureType, int lcdWidth, int lcdHeight)
        {
            try
            {
                _lcdSize = Math.Min(lcdWidth, lcdHeight);
                if (FontSize == 1)
                    _lcdSize = (int)(_lcdSize * 0.75f);
                else if (FontSize == 2) _lcdSize = (int)(_lcdSize * 0.5f);

                // The font name is fixed for every text call below.
                using (Bitmap bitmap = new Bitmap(_lcdSize, _lcdSize))
                {
                    string fontName = "Source Han Sans SC";
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(backColor);
                        g.SmoothingMode = SmoothingMode.HighQuality;
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

                        List<DrawStackedItemInfo> items = new List<DrawStackedItemInfo>();
                        // Slots whose mode is None are skipped. If the first slot is None, the
                        // second becomes items[0] and gets the single-ring layout.
                        for (int j = 0; j < 2; j++)
                        {
                            if (drawStackedItemInfos[j].mode != (int)DataRecordType.None)
                            {
                                items.Add(drawStackedItemInfos[j]);
                            }
                        }

                        if (items.Count <= 0)
                        {
                            // With no items, the image holds only the background colour.
                            return bitmap.ToSKBitmapFast();
                        }

                        // Single layout: the value is centred across the full width, and the label
                        // and dot sit together below the middle.
                        if (items.Count == 1)
                        {
                            RectangleF valueRect = new RectangleF(0, 0.3448276f * _lcdSize,
                                1f * _lcdSize, 0.31034482f * _lcdSize);
                            RectangleF labelRect = new RectangleF(0.46206897f * _lcdSize,
                                0.62068963f * _lcdSize,
                                0.12068965f * _lcdSize, 0.17931035f * _lcdSize);
                            RectangleF dotRect = new RectangleF(0.41379312f * _lcdSize,
                                0.6896552f * _lcdSize,
                                0.04137931f * _lcdSize, 0.04137931f * _lcdSize);

                            // At _lcdSize 240 this gives 41, 82 and 662. The ring image is 1324 px
                            // square, and the values passed are 621 and 539.
                            int ringInterval = (int)(defRingInterval * _lcdSize);
                            int ringRadius = (int)(defRingRadius * _lcdSize);
                            int roundRadius = (int)(defRoundRadius * _lcdSize);
                            GetDrawString
                            (
                                DrawStackedItemSearch(datas, items[0].mode), out string t0, out string t1, out string t2,
                                out float val, temperatureType);
                            // A fraction of 0.75 gives a 270-degree sweep. The call passes -90 as
                            // the starting angle.
                            float angle = val * 360;
                            using (Bitmap ringImg0 = RingGenerator.CreateRoundedRing(
                                       roundRadius * 2, roundRadius * 2,
                                       roundRadius - ringInterval,
                                       roundRadius - ringInterval - ringRadius,
                                       -90, angle,
                                       items[0].GetColor0(), items[0].GetColor1()))
                            {
                                // The source and destination rectangles scale the whole ring image
                                // down onto the whole canvas.
                                g.DrawImage(ringImg0,
                                    new Rectangle(0, 0,
                                        bitmap.Width, bitmap.Height),
                                    new Rectangle(0, 0,
                                        ringImg0.Width, ringImg0.Height),
                                    GraphicsUnit.Pixel);
                            }

                            using (Font f0 = new Font
                                       (fontName, 0.05862069f * _lcdSize, FontStyle.Bold))
                            {
                                using (Font f1 = new Font
                                           (fontName, 1 / 29f * 1 * _lcdSize, FontStyle.Bold))
                                {
                                    using (Font f2 = new Font
                                               (fontName, 1 / 29f * 1 * _lcdSize, FontStyle.Regular))
                                    {
                                        using (StringFormat sf = new StringFormat())
                                        {
                                            sf.LineAlignment = StringAlignment.Center;
                                            sf.Alignment = StringAlignment.Near;
                                            using (Brush textBrush = new SolidBrush(items[0].GetColor1()))
                                            {
                                                // Centre alignment keeps the value and unit centred
                                                // as one group.
                                                DrawTextWithBottomAlignment(g, f0, f1, t0, t1,
                                                    valueRect, textBrush, StringAlignment.Center, 0);
                                                g.DrawString(t2, f2, textBrush, labelRect, sf);
                                                using (Brush dotBrush = new SolidBrush(items[0].GetColor0()))
                                                {
                                                    g.FillEllipse(dotBrush, dotRect);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Returns here so the two-item layout below is not also drawn.
                            return bitmap.ToSKBitmapFast();
                        }

                        {
                            // Count is neither 0 nor 1 here, and at most two slots are read, so
                            // items holds exactly two entries.
                            int ringInterval = (int)(defRingInterval * _lcdSize);
                            int ringRadius = (int)(defRingRadius * _lcdSize);
                            int roundRadius = (int)(defRoundRadius * _lcdSize);


                            GetDrawString
                            (
                                DrawStackedItemSearch(datas, items[0].mode), out string t0, out string t1, out string t2,
                                out float val, temperatureType);
                            float angle = val * 360;
                            using (Bitmap ringImg0 = RingGenerator.CreateRoundedRing(
                                       roundRadius * 2, roundRadius * 2,
                                       roundRadius - ringInterval,
                                       roundRadius - ringInterval - ringRadius,
                                       -90, angle,
                                       items[0].GetColor0(), items[0].GetColor1()))
                            {
                                g.DrawImage(ringImg0,
                                    new Rectangle(0, 0,
                                        bitmap.Width, bitmap.Height),
                                    new Rectangle(0, 0,
                                        ringImg0.Width, ringImg0.Height),
                                    GraphicsUnit.Pixel);
                            }


                            // Moves the second ring inward. At 240: (int)(62.07) + 82 = 144, which
                            // gives values of 518 and 436. Together with 621 and 539 for the first
                            // ring, the second pair lies below the first with a gap of 21.
                            ringInterval = (int)(defRingInterval * _lcdSize * 1.5) + ringRadius;
                            GetDrawString
                            (
                                DrawStackedItemSearch(datas, items[1].mode), out string t3, out string t4, out string t5,
                                out float val1, temperatureType);
                            angle = val1 * 360;
                            using (Bitmap ringImg1 = RingGenerator.CreateRoundedRing(
                                       roundRadius * 2, roundRadius * 2,
                                       roundRadius - ringInterval,
                                       roundRadius - ringInterval - ringRadius,
                                       -90, angle,
                                       items[1].GetColor0(), items[1].GetColor1()))
                            {
                                g.DrawImage(ringImg1,
                                    new Rectangle(0, 0,
                                        bitmap.Width, bitmap.Height),
                                    new Rectangle(0, 0,
                                        ringImg1.Width, ringImg1.Height),
                                    GraphicsUnit.Pixel);
                            }

                            // Left and right halves of the canvas. The first value is
                            // right-aligned and the second left-aligned, so the two meet at the
                            // centre line.
                            RectangleF[] valueRect =
                            {
                                new RectangleF(0, 0.3448276f * _lcdSize,
                                    0.5f * _lcdSize, 0.31034482f * _lcdSize),
                                new RectangleF(0.5f * _lcdSize, 0.3448276f * _lcdSize,
                                    0.5f * _lcdSize, 0.31034482f * _lcdSize)
                            };
                            // The labels sit on either side of the centre, each with a dot to its
                            // left.
                            RectangleF[] labelRect =
                            {
                                new RectangleF(0.37931034f * _lcdSize, 0.62068963f * _lcdSize,
                                    0.12068965f * _lcdSize, 0.17931035f * _lcdSize),
                                new RectangleF(0.56551725f * _lcdSize, 0.62068963f * _lcdSize,
                                    0.12068965f * _lcdSize, 0.17931035f * _lcdSize)
                            };
                            RectangleF[] dotRect =
                            {
                                new RectangleF(0.3275862f * _lcdSize, 0.6896552f * _lcdSize,
                                    0.04137931f * _lcdSize, 0.04137931f * _lcdSize),
                                new RectangleF(0.51724136f * _lcdSize, 0.6896552f * _lcdSize,
                                    0.04137931f * _lcdSize, 0.04137931f * _lcdSize)
                            };

                            using (Font f0 = new Font
                                       (fontName, 0.05862069f * _lcdSize, FontStyle.Bold))
                            {
                                using (Font f1 = new Font
                                           (fontName, 1 / 29f * 1 * _lcdSize, FontStyle.Bold))
                                {
                                    using (Font f2 = new Font
                                               (fontName, 1 / 29f * 1 * _lcdSize, FontStyle.Regular))
                                    {
                                        using (StringFormat sf = new StringFormat())
                                        {
                                            sf.Alignment = StringAlignment.Near;
                                            sf.LineAlignment = StringAlignment.Center;
                                            using (Brush textBrush = new SolidBrush(items[0].GetColor1()))
                                            {
                                                DrawTextWithBottomAlignment(g, f0, f1, t0, t1,
                                                    valueRect[0], textBrush, StringAlignment.Far, 0);
                                                g.DrawString(t2, f2, textBrush, labelRect[0], sf);
                                                using (Brush dotBrush = new SolidBrush(items[0].GetColor0()))
                                                {
                                                    g.FillEllipse(dotBrush, dotRect[0]);
                                                }
                                            }

                                            // The second item uses its own Color1 for text and
                                            // Color0 for its dot, matching its ring colours.
                                            using (Brush textBrush = new SolidBrush(items[1].GetColor1()))
                                            {
                                                DrawTextWithBottomAlignment(g, f0, f1, t3, t4,
                                                    valueRect[1], textBrush, StringAlignment.Near, 0);
                                                g.DrawString(t5, f2, textBrush, labelRect[1], sf);
                                                using (Brush dotBrush = new SolidBrush(items[1].GetColor0()))
                                                {
                                                    g.FillEllipse(dotBrush, dotRect[1]);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Return point for the two-item layout. The bitmap is converted inside the
                    // using block, before it is disposed.
                    return bitmap.ToSKBitmapFast();
                }
            }
            catch (Exception e)
            {
                // Any drawing failure produces null instead of a partial image.
                return null;
            }
        }
    }
}
