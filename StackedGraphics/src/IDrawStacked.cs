using System.Drawing;
using SkiaSharp;

namespace StackedGraphics
{
    /// <summary>
    /// One overlay layout: draws the readings onto a bitmap of the screen's size.
    /// </summary>
    public interface IDrawStacked
    {
        DrawStackedType stackedType { get; }

        SKBitmap GetBitmap(DataRecord[] datas, Color backColor, int temperatureType, int lcdWidth, int lcdHeight);
    }
}
