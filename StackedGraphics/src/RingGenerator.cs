using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace StackedGraphics
{
    /// <summary>
    /// 圆环生成: a transparent image with an arc of an annulus centred in it.
    /// </summary>
    public static class RingGenerator
    {
        /// <summary>
        /// The arc lies between innerRadius and outerRadius, starts at startAngle (GDI+ degrees,
        /// clockwise from 3 o'clock) and runs over sweepAngle with round ends. Its colour goes from
        /// color0 to color1 over fullSweep degrees. A sweep of 0 or NaN gives an empty image.
        /// </summary>
        public static Bitmap CreateRoundedRing(int width, int height, int outerRadius, int innerRadius,
            float startAngle, float sweepAngle, Color color0, Color color1, float fullSweep = 360f)
        {
            var bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height));
            if (float.IsNaN(sweepAngle) || sweepAngle <= 0 || outerRadius <= innerRadius)
            {
                return bitmap;
            }
            sweepAngle = Math.Min(sweepAngle, 360f);
            float thickness = outerRadius - innerRadius;
            float radius = (outerRadius + innerRadius) / 2f;
            var cx = width / 2f;
            var cy = height / 2f;
            var arcRect = new RectangleF(cx - radius, cy - radius, radius * 2, radius * 2);

            using (var g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // One short arc per step, each in the colour of its place along fullSweep.
                int steps = Math.Max(1, (int)Math.Ceiling(sweepAngle));
                float step = sweepAngle / steps;
                for (int i = 0; i < steps; i++)
                {
                    using (var pen = new Pen(Lerp(color0, color1, (i + 0.5f) * step / fullSweep), thickness))
                    {
                        // A little overlap hides the seams between the steps.
                        g.DrawArc(pen, arcRect, startAngle + i * step, Math.Min(step + 0.5f, sweepAngle - i * step));
                    }
                }
                FillCap(g, cx, cy, radius, thickness, startAngle, color0);
                FillCap(g, cx, cy, radius, thickness, startAngle + sweepAngle, Lerp(color0, color1, sweepAngle / fullSweep));
            }
            return bitmap;
        }

        private static void FillCap(Graphics g, float cx, float cy, float radius, float thickness, float angle, Color color)
        {
            double a = angle * Math.PI / 180;
            float x = cx + (float)(Math.Cos(a) * radius);
            float y = cy + (float)(Math.Sin(a) * radius);
            using (var brush = new SolidBrush(color))
            {
                g.FillEllipse(brush, x - thickness / 2, y - thickness / 2, thickness, thickness);
            }
        }

        private static Color Lerp(Color color0, Color color1, float t)
        {
            t = Math.Max(0, Math.Min(1, t));
            return Color.FromArgb(
                (int)(color0.A + (color1.A - color0.A) * t),
                (int)(color0.R + (color1.R - color0.R) * t),
                (int)(color0.G + (color1.G - color0.G) * t),
                (int)(color0.B + (color1.B - color0.B) * t));
        }
    }
}
