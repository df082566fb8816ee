/*
 * Composes up to four metric readouts and a clock on one LCD-sized canvas. Each of the four slots
 * holds a DataRecordType mode and a centre given as a fraction of the canvas. GetBitmap draws
 * every non-None slot centred on its point: the clock comes from GetTimeBitmap, and the others use
 * GetDrawString, which yields a caption line above a value-plus-unit line. GetItemsBmp renders the
 * same slots into separate bitmaps, with null for empty slots, so their sizes and positions can be
 * laid out elsewhere. A static Graphics, created on first use and shared by all instances, does
 * text measuring.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;

namespace StackedGraphics
{
    public class DrawStacked6 : DrawStackedObject
    {
        public int ShowMode { get; set; } = 0;

        /// <summary>
        /// Font scale: 0 gives 1.75×, 1 gives 1.5× and any other value gives 1×. The same mapping
        /// is repeated in GetItemsBmp, GetBitmap and GetTimeBitmap, so all of them size text alike.
        /// </summary>
        public int FontSize { get; set; } = 0;

        /// <summary>
        /// Passed to GetTimeBitmap. 0 draws a 12-hour clock with AM/PM, and any other value draws a
        /// 24-hour clock.
        /// </summary>
        public int DrawMode { get; set; } = 0;

        /// <summary>
        /// Passed to GetTimeBitmap. 0 puts the time on one line, and any other value stacks hours
        /// above minutes.
        /// </summary>
        public int LayoutMode { get; set; } = 0;

        /// <summary>
        /// Slot order is both the drawing order and the order of the array GetItemsBmp returns.
        /// </summary>
        public DrawStackedItemInfo[] drawStackedItemInfos { get; set; } =
        [
            new DrawStackedItemInfo(),new DrawStackedItemInfo(), new DrawStackedItemInfo(), new DrawStackedItemInfo()
        ];

        /// <summary>
        /// By default only slot 3 is shown, as CPU temperature at the bottom-right. All slots are
        /// white.
        /// </summary>
        public DrawStacked6()
        {
            stackedType = DrawStackedType.Mode6;
            drawStackedItemInfos[0].mode = (int)DataRecordType.None;
            drawStackedItemInfos[1].mode = (int)DataRecordType.None;
            drawStackedItemInfos[2].mode = (int)DataRecordType.None;
            drawStackedItemInfos[3].mode = (int)DataRecordType.TemperatureCPU;
            drawStackedItemInfos[0].SetColor0(Color.FromArgb(255, 255, 255));
            drawStackedItemInfos[1].SetColor0(Color.FromArgb(255, 255, 255));
            drawStackedItemInfos[2].SetColor0(Color.FromArgb(255, 255, 255));
            drawStackedItemInfos[3].SetColor0(Color.FromArgb(255, 255, 255));
            // Centres as fractions of the canvas: (0.2, 0.2) is near the top-left and (0.8, 0.8)
            // near the bottom-right.
            drawStackedItemInfos[0].X = 0.2f;
            drawStackedItemInfos[0].Y = 0.2f;

            drawStackedItemInfos[1].X = 0.8f;
            drawStackedItemInfos[1].Y = 0.2f;

            drawStackedItemInfos[2].X = 0.2f;
            drawStackedItemInfos[2].Y = 0.8f;

            drawStackedItemInfos[3].X = 0.8f;
            drawStackedItemInfos[3].Y = 0.8f;
        }

        /// <summary>
        /// t0 is the number, t1 the unit and t2 the caption. val is the 0–1 ratio from FormatRate.
        /// Calling it also raises the shared maxima in DrawStackedHelp when a sample exceeds them.
        /// data must not be null.
        /// </summary>
        void GetDrawString(DataRecord data, out string t0, out string t1, out string t2, out float val, int temperatureType)
        {
            var v = data.GetValue(0);
            val = v.FormatRate(data.dataType);

            if (data.dataType == DataRecordType.TemperatureCPU)
            {
                if (temperatureType == 0)
                {
                    // Temperatures print the raw sample, which is not clamped, so 105 shows as
                    // "105".
                    t0 = v.ToString("0") ?? "";
                    t1 = "°C";
                }
                else
                {
                    t0 = (CelsiusToFahrenheit(v).ToString("0")) ?? "";
                    t1 = "°F";
                }
                t2 = "CPU";
            }
            else if (data.dataType == DataRecordType.TemperatureGPU)
            {
                if (temperatureType == 0)
                {
                    t0 = v.ToString("0") ?? "";
                    t1 = "°C";
                }
                else
                {
                    t0 = (CelsiusToFahrenheit(v).ToString("0")) ?? "";
                    t1 = "°F";
                }
                t2 = "GPU";
            }
            else if (data.dataType == DataRecordType.UsageRateCPU)
            {
                // Usage prints the clamped ratio times 100, so 150 becomes 100 and 42.6 becomes
                // "43".
                t0 = (val * 100).ToString("0")?? "";
                t1 = "%";
                t2 = "CPU";
            }
            else if (data.dataType == DataRecordType.UsageRateGPU)
            {
                t0 = (val * 100).ToString("0") ?? "";
                t1 = "%";
                t2 = "GPU";
            }
            else if (data.dataType == DataRecordType.PowerCPU)
            {
                t0 =v.ToString("0") ?? "";
                t1 = "W";
                t2 = "CPU";
            }
            else if (data.dataType == DataRecordType.FanSpeed)
            {
                t0 = v.ToString("0") ?? "";
                t1 = "RPM";
                t2 = "FAN";
            }
            else if (data.dataType == DataRecordType.ColockCPU)
            {
                t0 = v.ToString("0") ?? "";
                t1 = "Mhz";
                t2 = "CPU";
            }
            else if (data.dataType == DataRecordType.ColockGPU)
            {
                t0 = v.ToString("0") ?? "";
                t1 = "Mhz";
                t2 = "GPU";
            }
            else if (data.dataType == DataRecordType.UsageRateRAM)
            {
                t0 =v.ToString("0") ?? "";
                t1 = "GB";
                t2 = "RAM";
            }
            else if (data.dataType == DataRecordType.NetworkUp)
            {
                // v2 is the speed after repeated division by 1024, and n is the matching unit
                // name.
                DrawStackedHelp.ToNetworkBytesName(v, out var v2, out var n);
                t0 = v2.ToString("0") ?? "";
                t1 = n;
                t2 = "Up";
            }
            else if (data.dataType == DataRecordType.NetworkDown)
            {
                DrawStackedHelp.ToNetworkBytesName(v, out var v2, out var n);
                t0 = v2.ToString("0") ?? "";
                t1 = n;
                t2 = "Down";
            }
            else
            {
                // Types with no branch produce three empty strings, so the slot draws only a blank
                // line break.
                t0 = "";
                t1 = "";
                t2 = "";
            }
        }

        /// <summary>
        /// Font em size is defFontSize × lcdWidth × fontScale. For example, 480 × 0.04137931 × 1.75
        /// ≈ 34.8.
        /// </summary>
        static float defFontSize = 0.04137931f;

        /// <summary>
        /// A scratch surface used only to measure text. It is created on the first GetItemSize
        /// call, kept for the process, and shared by every instance.
        /// </summary>
        static System.Drawing.Bitmap? bmpSize = null;
        static System.Drawing.Graphics? gSize = null;

        /// <summary>
        /// Returns the unconstrained size of txt in font, measured on the shared scratch Graphics.
        /// </summary>
        private static System.Drawing.SizeF GetItemSize(string txt, Font font, StringFormat stringFormat)
        {
            if (gSize == null)
            {
                bmpSize = new System.Drawing.Bitmap(480, 480);
                gSize = System.Drawing.Graphics.FromImage(bmpSize);
                gSize.SmoothingMode = SmoothingMode.HighQuality;
                gSize.InterpolationMode = InterpolationMode.HighQualityBicubic;
                gSize.PixelOffsetMode = PixelOffsetMode.HighQuality;
                gSize.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            }
            return gSize.MeasureString(txt, font);
        }

        /// <summary>
        /// One slot's pre-rendered bitmap, paired with the relative centre copied from its item
        /// info.
        /// </summary>
        public class DrawItem
        {
            public double X;
            public double Y;
            public DrawStackedItemInfo itemInfo;
            public System.Drawing.Bitmap? bitmap;
        }

        /// <summary>
        /// 提前绘制字符 来测量绘制位置
        /// </summary>
        public DrawItem[] GetItemsBmp(DataRecord[] datas, System.Drawing.Color backColor, int temperatureType, int lcdWidth, int lcdHeight)
        {
            // Gets one entry per slot, in slot order. A failure cuts the list short at that slot.
            var rs = new List<DrawItem>();
            try
            {
                // Same scale as GetBitmap, so the measured tiles match what GetBitmap would draw.
                var fontScale = 1f;
                if (FontSize == 0)
                {
                    fontScale *= 1.75f;
                }
                else if (FontSize == 1)
                {
                    fontScale *= 1.5f;
                }
                var fs = "Source Han Sans SC";


                
                {
                    using var sf = new StringFormat();
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;

                    // One font serves every slot. It is disposed when the block ends, after all
                    // tiles are drawn.
                    using var font = new Font(fs, defFontSize * lcdWidth * fontScale, FontStyle.Bold);


                    foreach (var item in drawStackedItemInfos)
                    {
                        if (item.mode == (int)DataRecordType.None)
                        {

                            // A null placeholder keeps each result index aligned with its slot
                            // index.
                            rs.Add(null);

                        }
                        else if (item.mode == (int)DataRecordType.ClockTime)
                        {
                            //时钟，特殊处理

                            var bitmapTime = GetTimeBitmap(backColor, lcdWidth, lcdHeight, FontSize, item.GetColor0(),item.GetColor0(), DrawMode, LayoutMode);

                            // bitmap stays null when GetTimeBitmap fails.
                            rs.Add(new DrawItem()
                            {
                                X = item.X,
                                Y = item.Y,
                                bitmap = bitmapTime,
                                itemInfo = item,
                            });
                        }
                        else
                        {
                            // When no record matches, this returns null. GetDrawString then
                            // throws, and the catch returns only the items built so far.
                            var dataRec = datas.DrawStackedItemSearch(item.mode);
                            GetDrawString(dataRec, out var t0, out var t1, out var t2, out var val, temperatureType);
                            // Two lines, caption then value and unit, for example "CPU\r\n65°C".
                            var text = t2 + "\r\n" + t0 + t1;


                            var txtSize = GetItemSize(text, font, sf);

                            // The tile is sized to the measured text with fractions truncated, so
                            // it fits the text box with no margin.
                            var bmp = new System.Drawing.Bitmap((int)txtSize.Width, (int)txtSize.Height);

                            using var g = System.Drawing.Graphics.FromImage(bmp);

                            // The background is filled with backColor so the tile blends onto a
                            // canvas of the same colour.
                            g.Clear(backColor);
                            g.SmoothingMode = SmoothingMode.HighQuality;
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;


                            var rectF = new RectangleF(new PointF(0, 0), txtSize);

                            using (var brush = new SolidBrush(item.GetColor0()))
                            {
                                g.DrawString(text, font, brush, rectF, sf);
                            }

                            // The tile bitmap is returned without being disposed here, so it stays
                            // with the caller.
                            rs.Add(new DrawItem()
                            {
                                X = item.X,
                                Y = item.Y,
                                bitmap = bmp,
                                itemInfo = item,
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            // May hold nulls for empty slots and can be shorter than the slot array after a
            // failure.
            return rs.ToArray();
        }

        /// <summary>
        /// Redraws the whole canvas on each call. A slot's centre is its X and Y times the canvas
        /// size, and each item's box is centred on that point.
        /// </summary>
        public override SKBitmap GetBitmap(DataRecord[] datas, Color backColor, int temperatureType, int lcdWidth, int lcdHeight)
        {
            try
            {
                var fontScale = 1f;
                if (FontSize == 0)
                {
                    fontScale *= 1.75f;
                }
                else if (FontSize == 1)
                {
                    fontScale *= 1.5f;
                }

                // The bitmap is lcdHeight wide and lcdWidth tall. Item centres below come from
                // bmp.Size, so they follow this orientation.
                using var bmp = new System.Drawing.Bitmap(lcdHeight, lcdWidth);

                var fs = "Source Han Sans SC";

                using var g = Graphics.FromImage(bmp);
                g.Clear(backColor);
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

                

                using var sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;

                using var font = new Font(fs, defFontSize * lcdWidth * fontScale, FontStyle.Bold);

                foreach (var item in drawStackedItemInfos)
                {
                        
                    // None slots leave their area as plain background.
                    if (item.mode != (int)DataRecordType.None)
                    {

                        // Example: on a 480-wide canvas with X 0.8 and a 120-px-wide clock, cX =
                        // 384 − 60 = 324.
                        if (item.mode == (int)DataRecordType.ClockTime)
                        {
                            //时钟，特殊处理
                            using var bitmapTime = GetTimeBitmap(backColor, lcdWidth, lcdHeight,FontSize, item.GetColor0(), item.GetColor0(), DrawMode, LayoutMode);
                            var txtSize1 = new SizeF(bitmapTime.Width, bitmapTime.Height);
                            var cX1 = bmp.Size.Width * item.X - txtSize1.Width / 2f;
                            var cY1 = bmp.Size.Height * item.Y - txtSize1.Height / 2f;
                            var rectF1 = new RectangleF(new PointF(cX1, cY1), txtSize1);
                            g.DrawImage(bitmapTime, rectF1);
                            continue;
                        }
                        else
                        {
                            var dataRec = datas.DrawStackedItemSearch(item.mode);
                            GetDrawString(dataRec, out var t0, out var t1, out var t2, out var val, temperatureType);

                            var text = t2 + "\r\n" + t0 + t1;


                            // Measured with the canvas size as the layout area, so long text wraps
                            // within the canvas rather than running beyond it.
                            var txtSize = g.MeasureString(text, font, bmp.Size, sf);


                            // Example: a 480-wide canvas, X 0.2 and text 100 wide give cX = 96 −
                            // 50 = 46. Text near an edge can start off-canvas and is clipped.
                            var cX = bmp.Size.Width * item.X - txtSize.Width / 2f;
                            var cY = bmp.Size.Height * item.Y - txtSize.Height / 2f;
                            var rectF = new RectangleF(new PointF(cX, cY), txtSize);

                            using (var brush = new SolidBrush(item.GetColor0()))
                            {
                                g.DrawString(text, font, brush, rectF, sf);
                            }
                        }
                    }
                }

                // The conversion runs before the using declarations dispose the GDI+ bitmap.
                return bmp.ToSKBitmapFast();
            }
            catch (Exception ex)
            {
                // Any failure, including a missing record or a null clock bitmap, yields null for
                // the whole frame.
                return null;
            }
        }

        /// <summary>
        /// 绘制时钟
        /// </summary>
        /// <param name="drawMode">0双刻度 1单刻度</param>
        /// <param name="layoutMode">0水平 1垂直</param>
        public static Bitmap GetTimeBitmap(System.Drawing.Color backColor, int lcdWidth, int lcdHeight, int fontSize, Color color0,Color color1, int drawMode, int layoutMode)
        {
            // Draws the time from the top-left of a full-size scratch bitmap. It records the
            // extent of the text and then copies only that region into a tightly sized bitmap.
            try
            {
                var fontScale = 1f;
                if (fontSize == 0)
                {
                    fontScale *= 1.75f;
                }
                else if (fontSize == 1)
                {
                    fontScale *= 1.5f;
                }

                System.Drawing.Bitmap resBitmap = null;

                // The scratch canvas is lcdHeight by lcdWidth. It is disposed when this block
                // ends, after its used region has been copied out.
                using (var bmp = new System.Drawing.Bitmap(lcdHeight, lcdWidth))
                {

                    var fs = "Source Han Sans SC";

                    float txtSizeW = 0, txtSizeH = 0;

                    using (var g = Graphics.FromImage(bmp))
                    {
                        g.Clear(backColor);
                        g.SmoothingMode = SmoothingMode.HighQuality;
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

                        // The main digit font follows the LCD width and fontScale. For example,
                        // 480 × 0.06896552 × 1.75 ≈ 57.9.
                        using (var font = new Font(fs, 0.06896552f * lcdWidth * fontScale, FontStyle.Bold))
                        {
                            using (var brush = new SolidBrush(color0))
                            {

                                using (var sf = new StringFormat())
                                {
                                    if (drawMode == 0)
                                    {
                                        // The AM/PM font is a fixed 10 points and does not scale
                                        // with the LCD or fontSize.
                                        using (var font2 = new Font(fs, 10, FontStyle.Bold))
                                        {
                                            using (var brush2 = new SolidBrush(color1))
                                            {
                                                // The time is read once, so the hour, minutes and
                                                // AM/PM all come from the same instant.
                                                var now = DateTime.Now;
                                                string ap;
                                                if (now.Hour < 12)
                                                {
                                                    ap = "AM";
                                                }
                                                else
                                                {
                                                    ap = "PM";
                                                }

                                                // One line: "hh:mm" with AM/PM placed right after
                                                // it. Width is the sum of both widths, and height is
                                                // that of the time text.
                                                if (layoutMode == 0)
                                                {
                                                    var txt = now.ToString("hh:mm");
                                                    var txtSize1 = g.MeasureString(txt, font);
                                                    var txtSize2 = g.MeasureString(ap, font2);
                                                    txtSizeW = txtSize1.Width + txtSize2.Width;
                                                    txtSizeH = txtSize1.Height;
                                                    var cX1 = 0;
                                                    var cY1 = 0;
                                                    g.DrawString(txt, font, brush, new PointF(cX1, cY1));
                                                    g.DrawString(ap, font2, brush2, new PointF(cX1 + txtSize1.Width, cY1));
                                                }
                                                else
                                                {
                                                    // Hours are above minutes, and AM/PM sits to the
                                                    // right of the hours. Width is hours plus AM/PM, and
                                                    // height is both lines.
                                                    var h = now.ToString("hh");
                                                    var m = now.ToString("mm");
                                                    var txtSize1 = g.MeasureString(h, font);
                                                    var txtSize2 = g.MeasureString(m, font);
                                                    var txtSize3 = g.MeasureString(ap, font2);
                                                    txtSizeW = txtSize1.Width + txtSize3.Width;
                                                    txtSizeH = txtSize1.Height + txtSize2.Height;
                                                    var cX1 = 0;
                                                    var cY1 = 0;
                                                    g.DrawString(h, font, brush, new PointF(cX1, cY1));
                                                    g.DrawString(m, font, brush, new PointF(cX1, cY1 + txtSize1.Height));
                                                    g.DrawString(ap, font2, brush2, new PointF(cX1 + txtSize1.Width, cY1));
                                                }
                                            }
                                        }
                                        
                                    }
                                    else
                                    {
                                        if (layoutMode == 0)
                                        {
                                            var txt = DateTime.Now.ToString("HH:mm");
                                            var txtSize = g.MeasureString(txt, font);
                                            txtSizeW = txtSize.Width;
                                            txtSizeH = txtSize.Height;
                                            var cX = 0;
                                            var cY = 0;
                                            g.DrawString(txt, font, brush, new PointF(cX, cY));
                                        }
                                        else
                                        {
                                            var now = DateTime.Now;
                                            var h = now.ToString("HH");
                                            var m = now.ToString("mm");
                                            var txtSize1 = g.MeasureString(h, font);
                                            var txtSize2 = g.MeasureString(m, font);
                                            // With no AM/PM, the width is whichever line is wider.
                                            txtSizeW = txtSize1.Width > txtSize2.Width ? txtSize1.Width : txtSize2.Width;
                                            txtSizeH = txtSize1.Height + txtSize2.Height;
                                            var cX = 0;
                                            var cY = 0;
                                            g.DrawString(h, font, brush, new PointF(cX, cY));
                                            g.DrawString(m, font, brush, new PointF(cX, cY + txtSize1.Height));
                                        }
                                        
                                    }
                                }
                            }
                        }
                    }

                    //按照时钟范围重置大小
                    if (txtSizeW != 0 && txtSizeH != 0)
                    {
                        // The size is truncated, so a 123.7 × 45.2 extent gives a 123 × 45 bitmap.
                        resBitmap = new System.Drawing.Bitmap((int)(txtSizeW), (int)(txtSizeH));
                        using (var g = Graphics.FromImage(resBitmap))
                        {
                            // Copies the top-left region of the scratch canvas almost 1:1 into the
                            // result.
                            g.DrawImage(bmp, new RectangleF(0, 0, txtSizeW, txtSizeH), new RectangleF(0, 0, resBitmap.Width, resBitmap.Height), GraphicsUnit.Pixel);
                        }
                    }

                    // null when no extent was recorded. Otherwise the caller receives the cropped
                    // bitmap.
                    return resBitmap;
                }
            }
            catch (Exception ex)
            {
                // Drawing failures return null.
                return null;
            }
        }

    }
}
