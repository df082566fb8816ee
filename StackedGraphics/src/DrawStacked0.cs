/*
 * Draws up to three sensor panels in rows on a square GDI+ bitmap and returns it as an SKBitmap.
 * GetBitmap sets the canvas side from the smaller LCD dimension and FontSize. It counts the
 * readings that are present to choose rows, then formats each reading's value text. For each panel
 * it calls the graph routine picked by ShowMode, then a text routine over it. Every helper reads
 * _lcdSize, which GetBitmap sets first, and all layout constants are fractions of that side.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using SkiaSharp;
using StackedGraphics.Properties;
using static StackedGraphics.DataRecordType;

namespace StackedGraphics
{
    public class DrawStacked0 : DrawStackedObject
    {
        /// <summary>
        /// Both values are fractions of _lcdSize: the left inset of the graph area, and the width
        /// of one bar, which is also the gap between bars.
        /// </summary>
        private static readonly float defStartX = 0.17931035f;
        private static readonly float defInterval = 0.024137931f;
        /// <summary>
        /// Number of history samples requested for the bar and line graphs.
        /// </summary>
        private static readonly int PointCount = 17;

        /// <summary>
        /// Row rectangles in unit coordinates: full width, equal height, top, middle and bottom.
        /// GetBitmap multiplies them by _lcdSize.
        /// </summary>
        private static readonly List<RectangleF> rectangleFs =
            new List<RectangleF>()
            {
                new RectangleF(0, 0.08275862f, 1, 0.24827586f),
                new RectangleF(0, 0.37241378f, 1, 0.24827586f),
                new RectangleF(0, 0.6655173f, 1, 0.24827586f),
            };

        /// <summary>
        /// Static, so they load from resources once and all instances share them.
        /// </summary>
        private static readonly Bitmap FanSpeedICO = Resources.FanSpeedICO;
        private static readonly Bitmap TemperatureCPUICO = Resources.TemperatureCPUICO;
        private static readonly Bitmap UsageRateCPUICO = Resources.UsageRateCPUICO;
        /// <summary>
        /// Canvas side in pixels. GetBitmap sets it at the start of each call and every draw helper
        /// reads it.
        /// </summary>
        private int _lcdSize = 0;
        /// <summary>
        /// 0 selects bars, 1 a history line and 2 a progress bar with one-line text. Any other
        /// value draws no graph or text, but the row index still advances.
        /// </summary>
        public int ShowMode { get; set; }
        /// <summary>
        /// 1 scales the canvas to 0.75 and 2 to 0.5. Any other value keeps the full size.
        /// </summary>
        public int FontSize { get; set; }

        /// <summary>
        /// Three panel slots. Each mode holds a DataRecordType cast to int and is looked up in the
        /// datas passed to GetBitmap.
        /// </summary>
        public DrawStackedItemInfo[] drawStackedItemInfos { get; set; } =
            new DrawStackedItemInfo[]
                { new DrawStackedItemInfo(), new DrawStackedItemInfo(), new DrawStackedItemInfo() };

        public DrawStacked0()
        {
            stackedType = DrawStackedType.Mode0;
            ShowMode = 2;
            drawStackedItemInfos[0].mode = (int)DataRecordType.TemperatureCPU;
            drawStackedItemInfos[1].mode = (int)DataRecordType.ColockCPU;
            drawStackedItemInfos[2].mode = (int)DataRecordType.UsageRateCPU;
            drawStackedItemInfos[0].SetColor0(Color.FromArgb(1, 224, 255));
            drawStackedItemInfos[1].SetColor0(Color.FromArgb(238, 42, 123));
            drawStackedItemInfos[2].SetColor0(Color.FromArgb(255, 146, 0));
        }


        /// <summary>
        /// Returns null if anything in the rendering throws, so callers must handle a null image.
        /// </summary>
        public override SKBitmap GetBitmap
            (DataRecord[] datas, Color backColor, int temperatureType, int lcdWidth, int lcdHeight)
        {
            try
            {
                // Example: a 480x320 LCD gives 320. FontSize 1 turns that into (int)(320*0.75) =
                // 240, and the square canvas is 240x240.
                _lcdSize = Math.Min(lcdWidth, lcdHeight);
                if (FontSize == 1)
                    _lcdSize = (int)(_lcdSize * 0.75f);
                else if (FontSize == 2) _lcdSize = (int)(_lcdSize * 0.5f);

                using (Bitmap bitmap = new Bitmap(_lcdSize, _lcdSize))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(backColor);
                        g.SmoothingMode = SmoothingMode.HighQuality;
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                        DataRecord data = null;
                        string text0;
                        string text1;
                        int index = 0;
                        Bitmap ico;
                        List<RectangleF> rectangleFs_new = new List<RectangleF>();

                        int itemCount = 0;
                        // The first pass only counts readings that exist and are not None.
                        // This picks the row layout before anything is drawn.
                        for (int j = 0; j < drawStackedItemInfos.Length; j++)
                        {
                            data = DrawStackedHelp.DrawStackedItemSearch(datas, drawStackedItemInfos[j].mode);
                            if (data != null && data.dataType != DataRecordType.None)
                            {
                                itemCount++;
                            }
                        }

                        if (itemCount == 0)
                        {
                            // With no readings to show, the image holds only the background
                            // colour.
                            return bitmap.ToSKBitmapFast();
                        }

                        // One item takes the middle row. Two take the top and bottom rows and
                        // leave the middle empty. Three fill all rows.
                        if (itemCount == 1)
                        {
                            rectangleFs_new.Add(rectangleFs[1]);
                        }
                        else if (itemCount == 2)
                        {
                            rectangleFs_new.Add(rectangleFs[0]);
                            rectangleFs_new.Add(rectangleFs[2]);
                        }
                        else
                        {
                            rectangleFs_new.Add(rectangleFs[0]);
                            rectangleFs_new.Add(rectangleFs[1]);
                            rectangleFs_new.Add(rectangleFs[2]);
                        }

                        // The second pass draws in slot order. index advances only when a panel is
                        // drawn, so panels fill the chosen rows from the top. None and
                        // unknown types hit continue, so no more panels are drawn than were
                        // counted.
                        for (int j = 0; j < drawStackedItemInfos.Length; j++)
                        {
                            // Cleared first so that a failed search is never mistaken for the
                            // previous slot's record.
                            data = null;
                            data = DrawStackedHelp.DrawStackedItemSearch(datas, drawStackedItemInfos[j].mode);
                            if (data != null)
                            {
                                if (data.dataType == FanSpeed)
                                {
                                    ico = FanSpeedICO;
                                    // The "0" format rounds to a whole number: 1234.6 becomes
                                    // "1235RPM".
                                    text1 = data.GetValue(0).ToString("0") + "RPM";
                                }
                                else if (data.dataType == PowerCPU)
                                {
                                    ico = FanSpeedICO;
                                    // Two decimals: 45.678 becomes "45.68W".
                                    text1 = data.GetValue(0).ToString("0.00") + "W";
                                }
                                else if (data.dataType == TemperatureCPU || data.dataType == TemperatureGPU)
                                {
                                    ico = TemperatureCPUICO;
                                    float v = data.GetValue(0);
                                    // 0 keeps Celsius. Any other value converts with
                                    // CelsiusToFahrenheit before rounding.
                                    if (temperatureType == 0)
                                    {
                                        text1 = v.ToString("0") + "C°";
                                    }
                                    else
                                    {
                                        text1 = CelsiusToFahrenheit(v).ToString("0") + "F°";
                                    }
                                }
                                else if (data.dataType == UsageRateCPU || data.dataType == UsageRateGPU)
                                {
                                    ico = UsageRateCPUICO;
                                    text1 = data.GetValue(0).ToString("0") + "%";
                                }
                                else if (data.dataType == ColockCPU || data.dataType == ColockGPU)
                                {
                                    ico = UsageRateCPUICO;
                                    text1 = data.GetValue(0).ToString("0") + "Mhz";
                                }
                                else if (data.dataType == UsageRateRAM)
                                {
                                    ico = UsageRateCPUICO;
                                    text1 = data.GetValue(0).ToString("0") + "GB";
                                }
                                else if (data.dataType == NetworkUp || data.dataType == NetworkDown)
                                {
                                    float v_t = 0;
                                    string s_t = "";
                                    // ToNetworkBytesName splits the raw reading into a scaled
                                    // number and a unit suffix. Only the number is rounded.
                                    DrawStackedHelp.ToNetworkBytesName(data.GetValue(0), out v_t, out s_t);
                                    ico = UsageRateCPUICO;
                                    text1 = v_t.ToString("0") + s_t;
                                }
                                else
                                {
                                    continue;
                                }

                                // Label text for the first line. The value text was set by the
                                // branch above.
                                text0 = DrawStackedHelp.DataRecordTypeToString(data.dataType);
                                // Converts the unit row to pixels. With _lcdSize 240, the middle
                                // row becomes Y ≈ 89.4 and height ≈ 59.6 at full width.
                                RectangleF rectangleF = new RectangleF
                                    (rectangleFs_new[index].X * _lcdSize,
                                        rectangleFs_new[index].Y * _lcdSize,
                                        rectangleFs_new[index].Width * _lcdSize,
                                        rectangleFs_new[index].Height * _lcdSize);
                                // The graph is drawn before the text in each mode, so the text
                                // stays on top.
                                if (ShowMode == 0)
                                {
                                    DrawBars(g, rectangleF, drawStackedItemInfos[j], text0, text1, data);
                                    DrawStringTwoLines(g, rectangleF, ico, text0, text1,
                                        drawStackedItemInfos[j].GetColor1(),
                                        "Source Han Sans SC");
                                }
                                else if (ShowMode == 1)
                                {
                                    DrawHistoryLine(g, rectangleF, drawStackedItemInfos[j], text0, text1, ico, data);
                                    DrawStringTwoLines(g, rectangleF, ico, text0, text1,
                                        drawStackedItemInfos[j].GetColor1(),
                                        "Source Han Sans SC");
                                }
                                else if (ShowMode == 2)
                                {
                                    DrawProgressBar(g, rectangleF, drawStackedItemInfos[j], text0, text1, ico, data);
                                    DrawStringOneLine(g, rectangleF, ico, text0, text1,
                                        drawStackedItemInfos[j].GetColor1(), "Source Han Sans SC");
                                }

                                index++;
                            }
                        }
                    }

                    return bitmap.ToSKBitmapFast();
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Draws the label near the row's top edge and the value text below it, both left-aligned.
        /// The label uses a font of _lcdSize/24.166666 em and the value 0.05862069*_lcdSize em. For
        /// 240, that is about 9.9 and 14.1.
        /// </summary>
        private void DrawStringTwoLines
        (Graphics g, RectangleF rect, Bitmap ico, string txt0, string txt1, Color color, string fontName)
        {
            try
            {
                float p0 = 0.024137931f;
                float endX = 0f;
                float endY = 0f;
                float p1 = 0.15862069f;
                float p2 = 0.089655176f;
                float p3 = 0.010344828f;
                float kp4 = 0.013793103f;
                float startX = p0 * _lcdSize;
                float startY = p1 * _lcdSize;
                float interval = _lcdSize / 75f;
                float offsetX = _lcdSize * kp4;
                endX = rect.X + startX;
                endY = rect.Y + startY;

                using (Brush brush = new SolidBrush(color))
                {
                    using (StringFormat sfr = new StringFormat()
                           {
                               LineAlignment = StringAlignment.Near, Alignment = StringAlignment.Near
                           })
                    {
                        {
                            // The label starts a little above the row's top edge. Because every
                            // row starts at X 0, the width rect.Width - endX gives the text the
                            // rest of the row.
                            endY = rect.Y - kp4 * _lcdSize;
                            endX = rect.X + p3 * _lcdSize;
                            using (Font f0 = new Font(fontName, 1 / 24.166666f * _lcdSize, FontStyle.Regular))
                            {
                                g.DrawString(txt0, f0, brush,
                                    new RectangleF(endX, endY, rect.Width - endX, 1 / 2.9f * _lcdSize), sfr);
                            }

                            // The value line moves down by _lcdSize/20.714285, about 11.6 px at
                            // 240, so it sits under the label.
                            endY = rect.Y + 1 / 20.714285f * _lcdSize;
                            endX = rect.X + 1 / 72.5f * 1 * _lcdSize;
                            using (Font f1 = new Font(fontName, 0.05862069f * _lcdSize, FontStyle.Regular))
                            {
                                g.DrawString(txt1, f1, brush,
                                    new RectangleF(endX, endY, rect.Width - endX, 1 / 2.9f * _lcdSize), sfr);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Puts the label at the left and the value at the right of one box that spans the upper
        /// half of the row, both centred vertically in that half.
        /// </summary>
        private void DrawStringOneLine
        (Graphics g, RectangleF rect, Bitmap ico, string txt0, string txt1, Color color, string fontName)
        {
            try
            {
                float p0 = 0.024137931f;
                float p1 = 0.15862069f;
                float p2 = 0.089655176f;
                float p3 = 0.010344828f;
                float kp4 = 0.013793103f;
                float startX = p0 * _lcdSize;
                float startY = p1 * _lcdSize;
                float x0 = rect.X;
                float y0 = rect.Y;
                float startX1_i = _lcdSize * defStartX;
                float width1_i = rect.Width - startX1_i;
                float height_i = rect.Height / 2;
                // The box starts at half of the graph inset and is narrower by the whole inset, so
                // the margins are equal. At 240 it runs from about 21.5 to 218.5.
                RectangleF rect_0 = new RectangleF(startX1_i / 2, rect.Y, width1_i, height_i);
                using (Brush brush = new SolidBrush(color))
                {
                    using (var sf = new StringFormat()
                           {
                               LineAlignment = StringAlignment.Center,
                               Alignment = StringAlignment.Near
                           })
                    {
                        using (Font f0 =
                               new Font(fontName, 1 / 24.166666f * _lcdSize, FontStyle.Regular))
                        {
                            g.DrawString(txt0, f0, brush, rect_0, sf);
                        }

                        // Reuses the same box with far alignment, so the value ends at the box's
                        // right margin.
                        sf.Alignment = StringAlignment.Far;
                        using (Font f1 =
                               new Font(fontName, 0.05862069f * _lcdSize, FontStyle.Regular))
                        {
                            g.DrawString(txt1, f1, brush, rect_0, sf);
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
        }


        /// <summary>
        /// Draws bottom-aligned bars. Each height is the row height times the formatted value, so a
        /// value of 1 fills the row. The last element of values is drawn leftmost and element 0
        /// rightmost.
        /// </summary>
        private void DrawBars(Graphics g, RectangleF rect, DrawStackedItemInfo item, string txt0, string txt1,
            DataRecord data)
        {
            try
            {
                float[] vv = data.GetValues(PointCount, 0);
                float[] values = DrawStackedHelp.FormatRate(vv, data.dataType);
                float x, y, height;
                int timeIndex;
                float startX = defStartX * _lcdSize;
                // At _lcdSize 240, the start is about 43.0 and the bar width about 5.79. Stepping
                // by twice that, 17 bars end near 234.2, inside the canvas.
                float interval = defInterval * _lcdSize;
                x = rect.X + startX;
                timeIndex = values.Length - 1;
                using (Brush brush = new SolidBrush(item.GetColor0()))
                {
                    for (int wi = 0; wi < vv.Length; wi++)
                    {
                        height = rect.Height * values[timeIndex--];
                        y = rect.Y + (rect.Height - height);
                        g.FillRectangle(brush, new RectangleF(x, y, interval, height));
                        x += interval * 2;
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Uses the same x positions and heights as DrawBars, but joins them into one polyline
        /// drawn with a 2-pixel pen in the item's Color0.
        /// </summary>
        private void DrawHistoryLine(Graphics g, RectangleF rect, DrawStackedItemInfo item, string txt0, string txt1,
            Bitmap ico,
            DataRecord data)
        {
            try
            {
                float[] vv = data.GetValues(PointCount, 0);
                float[] values = DrawStackedHelp.FormatRate(vv, data.dataType);
                float x, y, height;
                int timeIndex;
                float startX = _lcdSize * defStartX;
                float interval = _lcdSize * defInterval;
                x = rect.X + startX;
                timeIndex = values.Length - 1;


                using (Pen pen = new Pen(item.GetColor0(), 2f))
                {
                    List<PointF> pointFs = new List<PointF>();
                    for (int wi = 0; wi < vv.Length; wi++)
                    {
                        height = rect.Height * values[timeIndex--];
                        y = rect.Y + (rect.Height - height);
                        pointFs.Add(new PointF(x, y));
                        x += interval * 2;
                    }

                    g.DrawLines(pen, pointFs.ToArray());
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Progress bar for the latest value. A full-width track is drawn in progressTrackColor, then the
        /// same pen is recoloured and drawn to values[0] of the width.
        /// </summary>
        private void DrawProgressBar(Graphics g, RectangleF rect, DrawStackedItemInfo item, string txt0, string txt1,
            Bitmap ico,
            DataRecord data)
        {
            try
            {
                // Only the latest sample is requested. values[0] is the fraction of the track to
                // fill.
                float[] values = DrawStackedHelp.FormatRate(data.GetValues(1, 0), data.dataType);
                float startX_i = _lcdSize * defStartX;
                float height_i = 0.027586207f * _lcdSize;
                float width1_i = rect.Width - startX_i;
                // Same left margin as DrawStringOneLine's text box, so the track lines up under
                // the text.
                float x = startX_i / 2 + rect.X;
                // Centres the pen's thickness in the lower half of the row. At 240, in the middle
                // row: 89.4 + 29.8 + (29.8 - 6.6)/2 ≈ 130.8.
                float y = rect.Height / 2 + (rect.Height / 2 - height_i) / 2 + rect.Y;
                using (Pen pen1 = new Pen(DrawStackedHelp.progressTrackColor, height_i)
                       {
                           StartCap = LineCap.Round,
                           EndCap = LineCap.Round
                       })
                {
                    // With round caps, each end reaches half a pen thickness past its point.
                    g.DrawLine(pen1, new PointF(x, y), new PointF(x + width1_i, y));
                    pen1.Color = item.GetColor0();
                    // A value of 0.5 fills half the track. The fill is drawn after the track so it
                    // stays visible on top of it.
                    g.DrawLine(pen1, new PointF(x, y), new PointF(x + width1_i * values[0], y));
                }
            }
            catch (Exception e)
            {
            }
        }
    }
}
