using System.Drawing;

namespace StackedGraphics.Properties
{
    /// <summary>
    /// The images embedded from src/Resources, each loaded as a new Bitmap.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap FanSpeedICO => Load("FanSpeedICO");
        internal static Bitmap TemperatureCPUICO => Load("TemperatureCPUICO");
        internal static Bitmap UsageRateCPUICO => Load("UsageRateCPUICO");
        /// <summary>分针 minute hand, pointing at 12 with the pivot at the centre</summary>
        internal static Bitmap 分针 => Load("分针");
        /// <summary>时针 hour hand</summary>
        internal static Bitmap 时针 => Load("时针");
        internal static Bitmap 圆形表盘 => Load("圆形表盘");
        internal static Bitmap 方形表盘 => Load("方形表盘");

        private static Bitmap Load(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("StackedGraphics.Resources." + name + ".png"))
            {
                return new Bitmap(stream);
            }
        }
    }
}
