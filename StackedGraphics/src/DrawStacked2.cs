/*
 * Renders a square monitoring panel for one data record: it finds the record chosen by
 * drawStackedItemInfos[0].mode, turns its latest value into a rounded number with a unit, and
 * draws a label, that reading, a colour dot and a shaded history curve. GetBitmap sizes everything
 * from _lcdSize by multiplying the fractional rectangles below by it. It builds the curve image
 * through MakeAreaAboveCurveTransparent before drawing it onto the panel. The panel is drawn with
 * System.Drawing and returned as a SkiaSharp bitmap, or null if any step throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;

using static System.Net.Mime.MediaTypeNames;

using Image = System.Drawing.Image;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;
using Brushes = System.Drawing.Brushes;

namespace StackedGraphics
{
    /// <summary>
    /// Configured through drawStackedItemInfos[0]: mode selects the record, color0 paints the
    /// curve, its shading and the dot, and color1 paints the text.
    /// </summary>
    public class DrawStacked2 : DrawStackedObject
    {
        public int ShowMode { get; set; }
        /// <summary>
        /// A value of 1 shrinks the drawn panel to 75% of the shorter screen side and 2 shrinks it
        /// to 50%; any other value keeps the full side.
        /// </summary>
        public int FontSize { get; set; }
        /// <summary>
        /// Only the first entry is read by this class.
        /// </summary>
        public DrawStackedItemInfo[] drawStackedItemInfos { get; set; }= { new DrawStackedItemInfo(), new DrawStackedItemInfo(), new DrawStackedItemInfo() };
        /// <summary>
        /// Each rectangle is given as fractions of the panel side; GetBitmap multiplies X, Y, Width
        /// and Height by _lcdSize to get pixels.
        /// </summary>
        private RectangleF rectKd0 = new RectangleF(0.010344828f, 0.0862069f, 0.97931033f, 0.06896552f);
        private RectangleF rectKd1 = new RectangleF(0.010344828f, 0.49655172f, 0.97931033f, 0.06896552f);
        /// <summary>
        /// Bounds of the filled dot: with a 240-pixel panel it is about 5.8 pixels wide, placed at
        /// about (230.1, 114.2).
        /// </summary>
        private RectangleF rectCir = new RectangleF(0.95862067f, 0.47586206f, 0.024137931f, 0.024137931f);
        /// <summary>
        /// Area for the history curve: the full width and about 38% of the side tall.
        /// </summary>
        private RectangleF rectData = new RectangleF(0.0f, 0.13103448f, 1f, 0.38275862f);
        private RectangleF rectBorder = new RectangleF(0.089655176f, 0.6172414f, 0.8206897f, 0.29655173f);
        private RectangleF rectt0 = new RectangleF(0.13793103f, 0.64827585f, 0.7241379f, 0.06896552f);
        private RectangleF rectt1 = new RectangleF(0.13793103f, 0.7241379f, 0.7241379f, 0.096551724f);
        private RectangleF rectt2 = new RectangleF(0.13793103f, 0.82758623f, 0.7241379f, 0.06896552f);
        /// <summary>
        /// Side in pixels of the square panel for the current GetBitmap call, after the FontSize
        /// reduction.
        /// </summary>
        private int _lcdSize;
        public DrawStacked2(){
            stackedType = DrawStackedType.Mode2;
            // Defaults to CPU temperature, a purple curve and white text.
            drawStackedItemInfos[0].mode = (int)DataRecordType.TemperatureCPU;
            drawStackedItemInfos[0].SetColor0(Color.FromArgb(169, 1, 254));
            drawStackedItemInfos[0].SetColor1(Color.FromArgb(255, 255, 255));
        }

        /// <summary>
        /// 曲线下方区域纵向渐变填充，上方保持透明
        /// </summary>
        public static Bitmap MakeAreaAboveCurveTransparent(SizeF size, Color color, params float[] args)
        {
            // args are fractions of the height: 0 sits on the bottom edge and 1 on the top. The
            // int sizes bound the bitmap and the gradient, and the float size places the curve
            // points.
            int width = (int)size.Width;
            int height = (int)size.Height;
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);

            List<PointF> list = new List<PointF>();
            float valMax = 0;

            // Points are spread evenly, so the first lies at x = 0 and the last at x = width.
            // Example: width 100, height 50 and args {0.2, 0.8, 0.4} give (0, 40), (50, 10) and
            // (100, 30), and valMax ends at 40.
            float xSpacing = size.Width / (args.Length - 1);
            float x, valY;

            for (int i = 0; i < args.Length; i++)
            {
                x = xSpacing * i;
                valY = args[i] * size.Height;
                // valMax tracks the highest point in pixels above the bottom edge, which later
                // sets where the gradient starts.
                if (valY > valMax)
                    valMax = valY;
                // Screen y grows downwards, so each value is subtracted from the height.
                list.Add(new PointF(x, size.Height - valY));
            }

            using (GraphicsPath pathBg = new GraphicsPath())
            {
                using (GraphicsPath pathLine = new GraphicsPath())
                {
                    // pathBg is the region above the curve: the same points with the ends
                    // repeated, traced by a cardinal spline of tension 0.5 and closed along the
                    // top edge from (width, 0) back to (0, 0).
                    List<PointF> listBg = new List<PointF>();
                    listBg.Add(new PointF(0, list.First().Y));
                    listBg.AddRange(list);
                    listBg.Add(new PointF(size.Width, list.Last().Y));

                    pathBg.AddCurve(listBg.ToArray(), 0.5f);

                    pathBg.AddLine(new PointF(size.Width, 0), new PointF(0, 0));
                    pathBg.CloseFigure();

                    // pathLine is the curve alone, with the same tension, for the stroke drawn
                    // last.
                    pathLine.AddCurve(list.ToArray(), 0.5f);
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;

                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        g.CompositingQuality = CompositingQuality.HighQuality;
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;

                        // The gradient runs from fully opaque at the highest point to fully
                        // transparent at the bottom edge. With height 100 and a peak value of 0.6,
                        // it starts at y = 40. With every value 0 the peak lies on the bottom edge:
                        // there is nothing to shade, and a gradient from a point to itself is invalid.
                        valY = size.Height - valMax;
                        if (valY < height)
                        using (LinearGradientBrush linearGradient = new LinearGradientBrush(new PointF(0, valY), new PointF(0, height), Color.FromArgb(255, color.R, color.G, color.B), Color.FromArgb(0, color.R, color.G, color.B)))
                        {
                            g.FillRectangle(linearGradient, 0, valY, width, height - valY);
                        }
                        // SourceCopy makes the next fill replace pixels rather than blend with
                        // them, so painting with a fully transparent brush wipes the gradient
                        // above the curve back to transparency. Under SourceOver that fill would
                        // change nothing.
                        g.CompositingMode = CompositingMode.SourceCopy;

                        using (Brush br = new SolidBrush(Color.FromArgb(0, 0, 0, 0)))
                        {
                            g.FillPath(br, pathBg);
                        }

                        // The 2-pixel stroke is drawn after the clearing so it is not wiped; round
                        // joins and caps keep the peaks and ends smooth.
                        using (Pen p = new Pen(color, 2))
                        {
                            p.LineJoin = LineJoin.Round;
                            p.MiterLimit = 10;
                            p.EndCap = LineCap.Round;
                            p.StartCap = LineCap.Round;
                            // Blending is restored so the stroke's antialiased edges mix with the
                            // gradient instead of replacing it with partly transparent pixels.
                            g.CompositingMode = CompositingMode.SourceOver;
                            g.DrawPath(p, pathLine);
                        }
                    }
                }

            }

            // The caller owns the returned bitmap and must dispose it.
            return bitmap;
        }
        public static void FillRoundedRectangle(Graphics graphics, Brush brush, RectangleF bounds, int cornerRadius)
        {
            // Each corner is a quarter arc in a square of side 2 × cornerRadius, traced clockwise
            // from the top-left; CloseFigure adds the straight edges between them. Example: bounds
            // of 100 × 40 at the origin with radius 8 put the arc squares at (0, 0), (84, 0), (84,
            // 24) and (0, 24).
            float diameter = cornerRadius * 2;
            SizeF sizeF = new SizeF(diameter, diameter);
            RectangleF arc = new RectangleF(bounds.Location, sizeF);

            using GraphicsPath path = new GraphicsPath();

            // 左上角
            path.AddArc(arc, 180, 90);

            // 右上角
            arc.X = bounds.Right - diameter;
            path.AddArc(arc, 270, 90);

            // 右下角
            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 0, 90);

            // 左下角
            arc.X = bounds.Left;
            path.AddArc(arc, 90, 90);

            path.CloseFigure();

            // The path is disposed on return, while the caller keeps ownership of graphics and
            // brush.
            graphics.FillPath(brush, path);
        }
        /// <summary>
        /// Returns null when anything throws. With no matching record, or a None record, the panel
        /// holds only backColor.
        /// </summary>
        public override SkiaSharp.SKBitmap GetBitmap(DataRecord[] datas, Color backColor, int temperatureType, int lcdWidth, int lcdHeight)
        {
            try
            {
                // Example: a 480 × 320 screen gives 320, and FontSize 1 reduces it to 240; every
                // later size and position scales from this value.
                _lcdSize = Math.Min(lcdWidth, lcdHeight);
                //_lcdSize适当缩小
                if (FontSize == 1)
                {
                    _lcdSize = (int)(_lcdSize * 0.75f);
                }
                else if (FontSize == 2)
                {
                    _lcdSize = (int)(_lcdSize * 0.5f);
                }
                // The panel is square whatever the screen's aspect ratio.
                using (Bitmap snap = new Bitmap(_lcdSize, _lcdSize))
                {
                    using (Graphics g = Graphics.FromImage(snap))
                    {
                        g.Clear(backColor);
                        g.SmoothingMode = SmoothingMode.HighQuality;
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                        DataRecord value = null;
                        string str = "";
                        string str2 = "";
                        string str3 = "";
                        // Only drawStackedItemInfos[0].mode selects the record shown.
                        value = DrawStackedHelp.DrawStackedItemSearch(datas, drawStackedItemInfos[0].mode);

                        if (value != null)
                        {
                            if(value.dataType == DataRecordType.None)
                            {
                                return snap.ToSKBitmapFast();
                            }

                            // Each branch below turns the record's current value, GetValue(0),
                            // into str2, rounded to a whole number by the 0 format, and puts a
                            // unit in str3. Temperatures stay in Celsius when temperatureType is 0
                            // and go through CelsiusToFahrenheit otherwise. For example, 47.6
                            // shows as 48°C or 118°F.
                            if (value.dataType == DataRecordType.TemperatureCPU)
                            {
                                var val = value.GetValue(0);
                                if (temperatureType == 0)
                                {
                                    str2 = val.ToString("0") ?? "";
                                    str3 = "°C";
                                }
                                else
                                {
                                    str2 = CelsiusToFahrenheit(val).ToString("0") ?? "";
                                    str3 = "°F";
                                }
                            }
                            else if (value.dataType == DataRecordType.TemperatureGPU)
                            {
                                var val = value.GetValue(0);
                                if (temperatureType == 0)
                                {
                                    str2 = val.ToString("0") ?? "";
                                    str3 = "°C";
                                }
                                else
                                {
                                    str2 = CelsiusToFahrenheit(val).ToString("0") ?? "";
                                    str3 = "°F";
                                }
                            }
                            else if (value.dataType == DataRecordType.UsageRateCPU)
                            {
                                var val = value.GetValue(0);
                                str2 = val.ToString("0") ?? "";
                                str3 = "%";
                            }
                            else if (value.dataType == DataRecordType.UsageRateGPU)
                            {
                                var val = value.GetValue(0);
                                str2 = val.ToString("0") ?? "";
                                str3 = "%";
                            }
                            else if (value.dataType == DataRecordType.PowerCPU)
                            {
                                var val = value.GetValue(0);
                                str2 = val.ToString("0") ?? "";
                                str3 = "W";
                            }
                            else if (value.dataType == DataRecordType.FanSpeed)
                            {
                                var val = value.GetValue(0);
                                str2 = val.ToString("0") ?? "";
                                str3 = "RPM";
                            }
                            else if (value.dataType == DataRecordType.ColockCPU)
                            {
                                var val = value.GetValue(0);
                                str2 = val.ToString("0") ?? "";
                                str3 = "Mhz";
                            }
                            else if (value.dataType == DataRecordType.ColockGPU)
                            {
                                var val = value.GetValue(0);
                                str2 = val.ToString("0") ?? "";
                                str3 = "Mhz";
                            }
                            else if (value.dataType == DataRecordType.UsageRateRAM)
                            {
                                var val = value.GetValue(0);
                                str2 = val.ToString("0") ?? "";
                                str3 = "GB";
                            }
                            else if (value.dataType == DataRecordType.NetworkUp || value.dataType == DataRecordType.NetworkDown)
                            {
                                // ToNetworkBytesName returns both the scaled number and its unit,
                                // so str3 comes from that call rather than being fixed here.
                                DrawStackedHelp.ToNetworkBytesName(value.GetValue(0), out float val, out str3);
                                str2 = val.ToString("0");
                            }
                            else
                            {
                                // Any other type leaves the value and unit empty; str is still
                                // filled from the type below.
                                str = "";
                                str2 = "";
                                str3 = "";
                            }

                            // The label is set for every type that reaches this point.
                            str = DrawStackedHelp.DataRecordTypeToString(value.dataType);

                            // GetValues(60, 1) supplies the history, and FormatRate maps it into
                            // the values passed as args. With a 240-pixel panel the curve image is
                            // 240 × 91 pixels and is drawn at y ≈ 31.4.
                            using (var area = MakeAreaAboveCurveTransparent(new SizeF(rectData.Width * _lcdSize, rectData.Height * _lcdSize), drawStackedItemInfos[0].GetColor0(), DrawStackedHelp.FormatRate(value.GetValues(60, 1), value.dataType)))
                            {
                                g.DrawImage(area, new PointF(rectData.X * _lcdSize, rectData.Y * _lcdSize));
                            }
                            // The dot uses the curve colour, color0.
                            using (var brushColor = new SolidBrush(drawStackedItemInfos[0].GetColor0()))
                            {
                                var rect = new RectangleF(rectCir.X * _lcdSize, rectCir.Y * _lcdSize, 
                                    rectCir.Width * _lcdSize, rectCir.Height * _lcdSize);
                                g.FillEllipse(brushColor, rect);
                            }
                            using (var textBrush = new SolidBrush(drawStackedItemInfos[0].GetColor1()))
                            {
                                using (StringFormat sf = new StringFormat())
                                {
                                    // Text is left-aligned and vertically centred in each
                                    // rectangle.
                                    sf.LineAlignment = StringAlignment.Center;
                                    sf.Alignment = StringAlignment.Near;

                                    sf.Alignment = StringAlignment.Near;

                                    // Font sizes are fractions of the panel side, in points, which
                                    // is the default unit of this Font constructor. At 240 pixels
                                    // the label is about 9.9 points and the reading about 13.2.
                                    using (Font fontText = new Font("Source Han Sans SC", 0.04137931f * _lcdSize, FontStyle.Regular))
                                    {
                                        var rect = new RectangleF(rectt0.X * _lcdSize, rectt0.Y * _lcdSize,
                                            rectt0.Width * _lcdSize, rectt0.Height * _lcdSize);
                                        g.DrawString(str, fontText, textBrush, rect, sf);
                                    }
                                    using (Font fontText = new Font("Source Han Sans SC", 0.055172414f * _lcdSize, FontStyle.Regular))
                                    {
                                        var rect = new RectangleF(rectt1.X * _lcdSize, rectt1.Y * _lcdSize,
                                            rectt1.Width * _lcdSize, rectt1.Height * _lcdSize);
                                        // The number and unit are drawn as one string, for example
                                        // 48°C.
                                        g.DrawString(str2 + str3, fontText, textBrush, rect, sf);
                                    }
                                    
                                }
                            }
                        }
                    }
                    // The conversion happens inside the using block, before snap is disposed.
                    return snap.ToSKBitmapFast();
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
