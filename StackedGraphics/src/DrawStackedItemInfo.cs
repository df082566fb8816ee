/*
 * Settings for one display slot: the metric mode, two colours stored as ARGB integers, and a
 * centre position in X and Y. The colour getters and setters convert between those integers and
 * System.Drawing.Color.
 */
using System;
using System.Drawing;

namespace StackedGraphics
{
    public class DrawStackedItemInfo
    {
        /// <summary>
        /// 数据的模式
        /// </summary>
        public int mode { get; set; }

        /// <summary>
        /// 颜色
        /// </summary>
        public int color0 { get; set; } =  Convert.ToInt32("FF00FEFF", 16); 

        /// <summary>
        /// 颜色2
        /// </summary>
        public int color1 { get; set; } =  Convert.ToInt32("FFFFFFFF", 16);

        /// <summary>
        /// 间距/位置
        /// </summary>
        public float X { get; set; } = 0.5f;
        /// <summary>
        /// In DrawStacked6, X and Y are fractions of the canvas that locate the slot's centre. The
        /// default 0.5 is the middle.
        /// </summary>
        public float Y { get; set; } = 0.5f;

        /// <summary>
        /// Stores the colour as its packed ARGB integer. GetColor0 rebuilds it with Color.FromArgb.
        /// </summary>
        public void SetColor0(Color color)
        {
            color0 = color.ToArgb();
        }

        public Color GetColor0()
        {
            return Color.FromArgb(color0);
        }

        public Color GetColor1()
        {
            return Color.FromArgb(color1);
        }

        public void SetColor1(Color color)
        {
            color1 = color.ToArgb();
        }
    }
}
