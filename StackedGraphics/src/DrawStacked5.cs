/*
 * Renders the current clock time as text for an LCD, either as a GDI+ Bitmap with the text
 * centered in one cell of a 3×3 grid, or as a SkiaSharp bitmap with the text snapped to the image
 * edges or center. Both drawing methods read the same settings. ShowMode picks one line or hours
 * above minutes, and FontSize scales the digits. drawStackedItemInfos[0] holds the 12/24-hour
 * choice and the two colors, and drawStackedItemInfos[1].mode picks the placement as row = mode /
 * 3, column = mode % 3. The nested RainbowFlowGenerator separately builds frames of a diagonal
 * multi-color gradient whose stops shift per frame, plus hue-spaced colors to feed it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using StackedGraphics;

namespace StackedGraphics
{
    //时间
    public class DrawStacked5 : DrawStackedObject
    {

        //显示模式  0 一行显示 1 两行显示
        public int ShowMode { get; set; } = 0;

        //字体大小 0 大 1 中 2 小
        public int FontSize { get; set; } = 0;

        /// <summary>
        /// Both entries are read by fixed index. Entry 0 carries the hour format in mode (0 =
        /// 12-hour with AM/PM, any other value = 24-hour) plus the digit and suffix colors. Entry 1
        /// contributes only its mode, as the placement index. An array with fewer than two entries
        /// makes either drawing method throw inside its try and return null.
        /// </summary>
        public DrawStackedItemInfo[] drawStackedItemInfos { get; set; } = { new DrawStackedItemInfo(), new DrawStackedItemInfo() };

        /// <summary>
        /// With these defaults, output is 24-hour time (entry 0 mode 1) in the grid's middle cell:
        /// mode 4 gives row 4 / 3 = 1 and column 4 % 3 = 1.
        /// </summary>
        public DrawStacked5()
        {

            stackedType = DrawStackedType.Mode5;

            drawStackedItemInfos[0].mode = 1;
            drawStackedItemInfos[1].mode = 4;
            // Color0 fills the digits. Color1 is read only for the AM/PM suffix, so it matters
            // only when entry 0's mode is 0.
            drawStackedItemInfos[0].SetColor0(Color.FromArgb(255, 255, 255));
            drawStackedItemInfos[0].SetColor1(Color.FromArgb(207, 238, 255));
        }

        /// <summary>
        /// Returns a new Bitmap that the caller owns and must dispose, or null when any step
        /// throws. The text block is centered inside the grid cell chosen by
        /// drawStackedItemInfos[1].mode.
        /// </summary>
        public Bitmap GetBitmapInGridCells(DataRecord[] datas, Color backColor, int temperatureType, int lcdWidth, int lcdHeight)
        {
            try
            {
                // Scale by FontSize: 0 gives 1.75, 1 gives 1.5, and any other value keeps 1.
                float fontScale = 1;

                if (FontSize == 0)
                {
                    fontScale *= 1.75f;
                }
                else if (FontSize == 1)
                {
                    fontScale *= 1.5f;
                }

                // The Bitmap takes lcdHeight as its width and lcdWidth as its height. All
                // placement below works from image.Width and image.Height, so it follows this
                // orientation.
                Bitmap image = new Bitmap(lcdHeight, lcdWidth);
                var f = "Source Han Sans SC";
                using (Graphics g = Graphics.FromImage(image))
                {
                    // A new Bitmap starts fully transparent; clearing first makes every pixel
                    // outside the text show backColor.
                    g.Clear(backColor);
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                    // The point size grows linearly with lcdWidth and with fontScale, so the
                    // digits keep a fixed share of the panel size.
                    using (Font font = new System.Drawing.Font(f, 0.06896552f * lcdWidth * fontScale, System.Drawing.FontStyle.Bold))
                    using (Brush brush = new SolidBrush(drawStackedItemInfos[0].GetColor0()))
                    using (StringFormat drawFormat = new StringFormat())
                    {
                        //绘摄时间
                        if (drawStackedItemInfos[0].mode == 0)
                        {
                            // The suffix font is a fixed 10 points, so unlike the digits it does
                            // not grow with lcdWidth or FontSize.
                            using (Font apFont = new System.Drawing.Font(f, 10, System.Drawing.FontStyle.Bold))
                            using (Brush apBrush = new SolidBrush(drawStackedItemInfos[0].GetColor1()))
                            {
                                // Reading the clock once keeps the digits and the AM/PM suffix
                                // from one instant, so an hour rollover between two reads can't
                                // mix them.
                                DateTime dateTime = DateTime.Now;

                                string apString = "";
                                // Hours 0–11 give AM and 12–23 give PM. For example, 13:05 is
                                // drawn as "01:05" plus "PM", and 00:30 as "12:30" plus "AM",
                                // since "hh" maps hour 0 to 12.
                                if (dateTime.Hour < 12)
                                {
                                    apString = "AM";
                                }
                                else
                                {
                                    apString = "PM";
                                }

                                // ShowMode 0 draws a single line; any other value stacks hours
                                // above minutes.
                                if (ShowMode == 0)
                                {
                                    string timeString = dateTime.ToString("hh:mm");
                                    SizeF timeSize = g.MeasureString(timeString, font);
                                    SizeF apSize = g.MeasureString(apString, apFont);

                                    // The suffix is drawn at the same top y right after the time.
                                    // The block is therefore as wide as both together but only as
                                    // tall as the time line.
                                    float textWidth = timeSize.Width + apSize.Width;
                                    float textheight = timeSize.Height;

                                    // Each cell is a third of the image in each direction.
                                    // Example: a 240×320 image and mode 4 put the cell origin at
                                    // (80, 106.7), and the block is then centered in that 80×106.7
                                    // cell. A mode of 9 or more gives row 3 or more, whose origin
                                    // is at or past the bottom edge.
                                    int v = drawStackedItemInfos[1].mode / 3;
                                    float py = image.Height / 3f * v;

                                    v = drawStackedItemInfos[1].mode % 3;
                                    float px = image.Width / 3f * v;
                                    // When the text is wider than a cell, this centering term is
                                    // negative, so the text starts left of the cell and spreads
                                    // into the neighboring ones.
                                    px += (image.Width / 3f - textWidth) / 2f;

                                    py += (image.Height / 3f - textheight) / 2f;

                                    g.DrawString(timeString, font, brush, new PointF(px, py));
                                    // The suffix starts where the measured time string ends, so
                                    // the two read as one word.
                                    g.DrawString(apString, apFont, apBrush, new PointF(px + timeSize.Width, py));

                                }
                                else
                                {
                                    // In the stacked 12-hour layout, hours and minutes are
                                    // measured and drawn as separate lines sharing one left edge.
                                    string timeString1 = dateTime.ToString("hh");
                                    string timeString2 = dateTime.ToString("mm");
                                    SizeF timeSize1 = g.MeasureString(timeString1, font);
                                    SizeF timeSize2 = g.MeasureString(timeString2, font);
                                    SizeF apSize = g.MeasureString(apString, apFont);

                                    // The width counts the hour line plus the suffix beside it,
                                    // and the minute line's width is not included. The height is
                                    // the sum of both lines.
                                    float textWidth = timeSize1.Width + apSize.Width;
                                    float textheight = timeSize1.Height + timeSize2.Height;

                                    int v = drawStackedItemInfos[1].mode / 3;
                                    float py = image.Height / 3f * v;

                                    v = drawStackedItemInfos[1].mode % 3;
                                    float px = image.Width / 3f * v;
                                    px += (image.Width / 3f - textWidth) / 2f;

                                    py += (image.Height / 3f - textheight) / 2f;

                                    g.DrawString(timeString1, font, brush, new PointF(px, py));
                                    // The minutes start exactly one hour-line height lower, so the
                                    // two lines touch without overlapping.
                                    g.DrawString(timeString2, font, brush, new PointF(px, py + timeSize1.Height));
                                    // The suffix goes beside the hours on the top line, not beside
                                    // the minutes.
                                    g.DrawString(apString, apFont, apBrush, new PointF(px + timeSize1.Width, py));

                                }
                            }
                        }
                        else
                        {
                            // The 24-hour branch uses "HH" (00–23) and draws no suffix, so 13:05
                            // appears as "13:05".
                            if (ShowMode == 0)
                            {
                                string timeString = DateTime.Now.ToString("HH:mm");
                                SizeF timeSize = g.MeasureString(timeString, font);

                                float textWidth = timeSize.Width;
                                float textheight = timeSize.Height;

                                int v = drawStackedItemInfos[1].mode / 3;
                                float py = image.Height / 3f * v;

                                v = drawStackedItemInfos[1].mode % 3;
                                float px = image.Width / 3f * v;
                                px += (image.Width / 3f - textWidth) / 2f;

                                py += (image.Height / 3f - textheight) / 2f;

                                g.DrawString(timeString, font, brush, new PointF(px, py));

                            }
                            else
                            {

                                // One clock reading feeds both lines, so the hours and minutes
                                // come from the same instant.
                                DateTime dateTime = DateTime.Now;
                                string timeString1 = dateTime.ToString("HH");
                                string timeString2 = dateTime.ToString("mm");
                                SizeF timeSize1 = g.MeasureString(timeString1, font);
                                SizeF timeSize2 = g.MeasureString(timeString2, font);

                                // Centering uses the wider of the two lines. The wider line is
                                // therefore centered in the cell, and the narrower one sits
                                // left-aligned under or above it.
                                float textWidth = timeSize1.Width > timeSize2.Width ? timeSize1.Width : timeSize2.Width;
                                float textheight = timeSize1.Height + timeSize2.Height;

                                int v = drawStackedItemInfos[1].mode / 3;
                                float py = image.Height / 3f * v;

                                v = drawStackedItemInfos[1].mode % 3;
                                float px = image.Width / 3f * v;
                                px += (image.Width / 3f - textWidth) / 2f;

                                py += (image.Height / 3f - textheight) / 2f;

                                g.DrawString(timeString1, font, brush, new PointF(px, py));
                                g.DrawString(timeString2, font, brush, new PointF(px, py + timeSize1.Height));

                            }
                        }
                    }
                }

                // By this point the Graphics, font and brushes are disposed, and only the Bitmap,
                // now owned by the caller, remains.
                return image;
            }
            catch (Exception ex)
            {
                // Any exception yields null instead of a partial image. For example, a zero
                // lcdWidth makes the Bitmap or Font constructor throw.
                return null;
            }
        }

        /// <summary>
        /// Same text choices as GetBitmapInGridCells, but placement differs. Each row or column index puts
        /// the text at the near edge (0), centered in the whole image (1), or flush with the far
        /// edge (any other value, including modes above 8).
        /// </summary>
        public override SkiaSharp.SKBitmap GetBitmap(DataRecord[] datas, Color backColor, int temperatureType, int lcdWidth, int lcdHeight)
        {
            // As in GetBitmapInGridCells, any exception yields null.
            try
            {
                float fontScale = 1;

                if (FontSize == 0)
                {
                    fontScale *= 1.75f;
                }
                else if (FontSize == 1)
                {
                    fontScale *= 1.5f;
                }

                // Here the GDI+ Bitmap is only a drawing surface disposed when this block ends.
                // The conversion to SKBitmap must therefore happen inside the block.
                using (Bitmap image = new Bitmap(lcdHeight, lcdWidth))
                {
                    var f = "Source Han Sans SC";
                    using (Graphics g = Graphics.FromImage(image))
                    {
                        g.Clear(backColor);
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                        using (Font font = new System.Drawing.Font(f, 0.06896552f * lcdWidth * fontScale, System.Drawing.FontStyle.Bold))
                        using (Brush brush = new SolidBrush(drawStackedItemInfos[0].GetColor0()))
                        using (StringFormat drawFormat = new StringFormat())
                        {
                            //绘摄时间
                            if (drawStackedItemInfos[0].mode == 0)
                            {
                                using (Font apFont = new System.Drawing.Font(f, 10, System.Drawing.FontStyle.Bold))
                                using (Brush apBrush = new SolidBrush(drawStackedItemInfos[0].GetColor1()))
                                {
                                    DateTime dateTime = DateTime.Now;

                                    string apString = "";
                                    if (dateTime.Hour < 12)
                                    {
                                        apString = "AM";
                                    }
                                    else
                                    {
                                        apString = "PM";
                                    }

                                    if (ShowMode == 0)
                                    {
                                        string timeString = dateTime.ToString("hh:mm");
                                        SizeF timeSize = g.MeasureString(timeString, font);
                                        SizeF apSize = g.MeasureString(apString, apFont);

                                        float textWidth = timeSize.Width + apSize.Width;
                                        float textheight = timeSize.Height;

                                        int v = drawStackedItemInfos[1].mode / 3;
                                        float py;
                                        // Example with an image height of 320 and a text height of
                                        // 60: row 0 gives py 0, row 1 gives 130, and row 2 gives
                                        // 260. Text taller than the image gets a negative py for
                                        // rows 1 and 2.
                                        if (v == 0)
                                        {
                                            py = 0;
                                        }
                                        else if (v == 1)
                                        {
                                            py = (image.Height - textheight) / 2f;
                                        }
                                        else
                                        {
                                            py = image.Height - textheight;
                                        }

                                        v = drawStackedItemInfos[1].mode % 3;
                                        float px;
                                        // Example with an image width of 240 and a text width of
                                        // 100: column 0 gives px 0, column 1 gives 70, and column
                                        // 2 gives 140, so the block's right edge meets the image
                                        // edge.
                                        if (v == 0)
                                        {
                                            px = 0;
                                        }
                                        else if (v == 1)
                                        {
                                            px = (image.Width - textWidth) / 2f;
                                        }
                                        else
                                        {
                                            px = image.Width - textWidth;
                                        }

                                        g.DrawString(timeString, font, brush, new PointF(px, py));
                                        g.DrawString(apString, apFont, apBrush, new PointF(px + timeSize.Width, py));

                                    }
                                    else
                                    {
                                        string timeString1 = dateTime.ToString("hh");
                                        string timeString2 = dateTime.ToString("mm");
                                        SizeF timeSize1 = g.MeasureString(timeString1, font);
                                        SizeF timeSize2 = g.MeasureString(timeString2, font);
                                        SizeF apSize = g.MeasureString(apString, apFont);

                                        // As in the grid method, the width is hours plus suffix.
                                        // The far-edge placement therefore lines up the suffix,
                                        // not the minutes, with the right edge.
                                        float textWidth = timeSize1.Width + apSize.Width;
                                        float textheight = timeSize1.Height + timeSize2.Height;

                                        int v = drawStackedItemInfos[1].mode / 3;
                                        float py;
                                        if (v == 0)
                                        {
                                            py = 0;
                                        }
                                        else if (v == 1)
                                        {
                                            py = (image.Height - textheight) / 2f;
                                        }
                                        else
                                        {
                                            py = image.Height - textheight;
                                        }

                                        v = drawStackedItemInfos[1].mode % 3;
                                        float px;
                                        if (v == 0)
                                        {
                                            px = 0;
                                        }
                                        else if (v == 1)
                                        {
                                            px = (image.Width - textWidth) / 2f;
                                        }
                                        else
                                        {
                                            px = image.Width - textWidth;
                                        }

                                        g.DrawString(timeString1, font, brush, new PointF(px, py));
                                        // Minutes start one hour-line height below the hours at
                                        // the same x, so row 2 places the bottom of the minute
                                        // line at the bottom edge.
                                        g.DrawString(timeString2, font, brush, new PointF(px, py + timeSize1.Height));
                                        g.DrawString(apString, apFont, apBrush, new PointF(px + timeSize1.Width, py));

                                    }
                                }
                            }
                            else
                            {
                                if (ShowMode == 0)
                                {
                                    // The clock is read directly here because only this one string
                                    // needs it.
                                    string timeString = DateTime.Now.ToString("HH:mm");
                                    SizeF timeSize = g.MeasureString(timeString, font);

                                    float textWidth = timeSize.Width;
                                    float textheight = timeSize.Height;

                                    int v = drawStackedItemInfos[1].mode / 3;
                                    float py;
                                    if (v == 0)
                                    {
                                        py = 0;
                                    }
                                    else if (v == 1)
                                    {
                                        py = (image.Height - textheight) / 2f;
                                    }
                                    else
                                    {
                                        py = image.Height - textheight;
                                    }

                                    v = drawStackedItemInfos[1].mode % 3;
                                    float px;
                                    if (v == 0)
                                    {
                                        px = 0;
                                    }
                                    else if (v == 1)
                                    {
                                        px = (image.Width - textWidth) / 2f;
                                    }
                                    else
                                    {
                                        px = image.Width - textWidth;
                                    }

                                    g.DrawString(timeString, font, brush, new PointF(px, py));

                                }
                                else
                                {

                                    DateTime dateTime = DateTime.Now;
                                    string timeString1 = dateTime.ToString("HH");
                                    string timeString2 = dateTime.ToString("mm");
                                    SizeF timeSize1 = g.MeasureString(timeString1, font);
                                    SizeF timeSize2 = g.MeasureString(timeString2, font);

                                    // The wider line sets the block width. In column 2 the wider
                                    // line touches the right edge, and the narrower one ends short
                                    // of it.
                                    float textWidth = timeSize1.Width > timeSize2.Width ? timeSize1.Width : timeSize2.Width;
                                    float textheight = timeSize1.Height + timeSize2.Height;

                                    int v = drawStackedItemInfos[1].mode / 3;
                                    float py;
                                    if (v == 0)
                                    {
                                        py = 0;
                                    }
                                    else if (v == 1)
                                    {
                                        py = (image.Height - textheight) / 2f;
                                    }
                                    else
                                    {
                                        py = image.Height - textheight;
                                    }

                                    v = drawStackedItemInfos[1].mode % 3;
                                    float px;
                                    if (v == 0)
                                    {
                                        px = 0;
                                    }
                                    else if (v == 1)
                                    {
                                        px = (image.Width - textWidth) / 2f;
                                    }
                                    else
                                    {
                                        px = image.Width - textWidth;
                                    }

                                    g.DrawString(timeString1, font, brush, new PointF(px, py));
                                    g.DrawString(timeString2, font, brush, new PointF(px, py + timeSize1.Height));

                                }
                            }
                        }
                    }
                    // ToSKBitmapFast copies the pixels into a new SKBitmap. The returned bitmap
                    // therefore stays valid after the GDI+ Bitmap is disposed at the end of this
                    // block.
                    return image.ToSKBitmapFast();


                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Holds only static methods and no state. Frames come from GenerateRainbowFlowAnimation,
        /// which draws each one through CreateGradientImage, and GenerateRainbowColors produces a
        /// color set to pass in.
        /// </summary>
        public class RainbowFlowGenerator
        {
            /// <summary>
            /// 生成彩虹流动动画序列
            /// </summary>
            /// <param name="width">图片宽度</param>
            /// <param name="height">图片高度</param>
            /// <param name="colors">彩虹颜色</param>
            /// <param name="frameCount">总帧数（决定动画速度和平滑度）</param>
            /// <param name="cycles">完成整个流动周期的次数（默认为1）</param>
            /// <returns>彩虹流动动画帧序列</returns>
            public static List<Bitmap> GenerateRainbowFlowAnimation(int width, int height,
                                                                   Color[] colors,
                                                                   int frameCount = 60,
                                                                   int cycles = 1)
            {
                // Each Bitmap added here belongs to the caller. A frameCount of 0 or less returns
                // an empty list.
                List<Bitmap> frames = new List<Bitmap>();

                // 计算最终颜色分布
                float[] finalPositions = new float[colors.Length];
                for (int i = 0; i < colors.Length; i++)
                {
                    // Stops start evenly spaced from 0 to 1; with 7 colors they sit at 0, 1/6,
                    // 2/6, … 1.
                    finalPositions[i] = (float)i / (colors.Length - 1);
                }

                // 为每一帧计算颜色位置偏移
                for (int frame = 0; frame < frameCount; frame++)
                {
                    // 计算当前帧的偏移量，实现流动效果
                    float offset = ((float)frame / frameCount) * cycles % 1.0f;

                    // 计算偏移后的颜色位置
                    float[] framePositions = new float[colors.Length];
                    // Frame f is shifted by f / frameCount × cycles, wrapped to [0, 1). With 60
                    // frames and cycles 1, frame 15 shifts by 0.25. With cycles 2 the same frame
                    // shifts by 0.5, so the pattern runs through twice across the sequence.
                    for (int i = 0; i < colors.Length; i++)
                    {
                        // Example with 7 stops and offset 0.25: the positions become 0.25, 0.417,
                        // 0.583, 0.75, 0.917, 0.083 and 0.25, because 1.0 + 0.25 wraps to 0.25.
                        framePositions[i] = (finalPositions[i] + offset) % 1.0f;
                    }

                    // 排序颜色和位置，确保渐变正确
                    Color[] frameColors = (Color[])colors.Clone();
                    // Sorting uses the positions as keys and moves the colors with them, so each
                    // color keeps its shifted stop. In the example the sixth color (at 0.083)
                    // comes first, and the two colors tied at 0.25 may end up in either order.
                    Array.Sort(framePositions, frameColors);

                    // 确保首末位置正确
                    framePositions[0] = 0.0f;
                    // Array.Sort above reorders only this frame's copy, so every frame starts from
                    // the caller's order and is shifted by its own offset. InterpolationColors rejects
                    // positions that don't start at 0 and end at 1. The ends are therefore pinned
                    // after sorting, which stretches the first and last colors to the edges.
                    framePositions[colors.Length - 1] = 1.0f;

                    // 创建当前帧的渐变图像
                    frames.Add(CreateGradientImage(width, height, frameColors, framePositions));
                }

                return frames;
            }

            /// <summary>
            /// 创建渐变图像
            /// </summary>
            private static Bitmap CreateGradientImage(int width, int height, Color[] colors, float[] positions)
            {
                // Each frame is a separate 32-bit ARGB image of the requested size.
                Bitmap image = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                using (Graphics g = Graphics.FromImage(image))
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;

                    // 使用对角渐变以获得更好的彩虹流动效果
                    using (LinearGradientBrush brush = new LinearGradientBrush(
                        new Point(0, 0),
                        new Point(width, height),
                        Color.Black, Color.Black))
                    {
                        // Colors and Positions must have the same length, with positions rising
                        // from 0 to 1. The caller's sorting and pinning supply that.
                        ColorBlend colorBlend = new ColorBlend
                        {
                            Colors = colors,
                            Positions = positions
                        };

                        // Setting InterpolationColors replaces the two end colors given to the
                        // constructor. The gradient runs along the diagonal from the top-left to
                        // the bottom-right corner.
                        brush.InterpolationColors = colorBlend;
                        g.FillRectangle(brush, 0, 0, width, height);
                    }
                }

                return image;
            }

            /// <summary>
            /// 生成经典彩虹颜色
            /// </summary>
            /// <param name="colorCount">彩虹颜色数量</param>
            /// <returns>彩虹颜色数组</returns>
            public static Color[] GenerateRainbowColors(int colorCount = 7)
            {
                // Hues are spaced 360 / colorCount degrees apart, starting at 0 and stopping short
                // of 360, so the last color doesn't repeat the first. For example, 7 colors use
                // hues 0, 51.4, 102.9 … 308.6. A colorCount of 0 returns an empty array.
                Color[] colors = new Color[colorCount];

                for (int i = 0; i < colorCount; i++)
                {
                    float hue = (i * 360f) / colorCount;
                    colors[i] = HsvToRgb(hue, 1f, 1f);
                }

                return colors;
            }

            /// <summary>
            /// HSV 转 RGB 颜色
            /// </summary>
            private static Color HsvToRgb(float h, float s, float v)
            {
                // Hue is wrapped into [0, 360), so 400 becomes 40 and -30 becomes 330.
                h = h % 360;
                if (h < 0) h += 360;

                // c is the strongest channel, x the middle one, and m the amount added to all
                // three. Example h = 90, s = 1, v = 1: c = 1, (90 / 60) % 2 = 1.5, so x = 1 × (1 −
                // 0.5) = 0.5 and m = 0.
                float c = v * s;
                float x = c * (1 - Math.Abs(((h / 60) % 2) - 1));
                float m = v - c;

                float r, g, b;

                // Each 60-degree sector decides which channel gets c, which gets x and which gets
                // 0. In the example, h = 90 falls in the second sector, giving r = 0.5, g = 1, b =
                // 0.
                if (h < 60)
                {
                    r = c; g = x; b = 0;
                }
                else if (h < 120)
                {
                    r = x; g = c; b = 0;
                }
                else if (h < 180)
                {
                    r = 0; g = c; b = x;
                }
                else if (h < 240)
                {
                    r = 0; g = x; b = c;
                }
                else if (h < 300)
                {
                    r = x; g = 0; b = c;
                }
                else
                {
                    r = c; g = 0; b = x;
                }

                // The int cast truncates, so 0.5 × 255 becomes 127 and the example yields (127,
                // 255, 0). With s and v in [0, 1], every channel stays within 0–255.
                return Color.FromArgb(
                    (int)((r + m) * 255),
                    (int)((g + m) * 255),
                    (int)((b + m) * 255)
                );
            }
        }
    }
}
