/*
 * Draws an analog clock showing the current local hour and minute: a dial image with hour and
 * minute hands rotated to the time, each painted in a single colour taken from
 * drawStackedItemInfos[0]. Scaled copies of the shared resource bitmaps are cached per dial size.
 * Changing DialSize disposes them and rebuilds them through SetDialSize, and the colour properties
 * recolour the cache in place under colorLock. GetBitmap first brings the size and colours in line
 * with the screen and settings, then, holding the lock, draws the dial, hour hand and minute hand
 * onto a fresh square. It returns the result as a SkiaSharp bitmap, or null on failure.
 */
using System;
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
    public class DrawStacked3 : DrawStackedObject
    {
        /// <summary>
        /// Static source images shared by every instance; they are only read and scaled into the
        /// per-instance handMin, handHour and dial.
        /// </summary>
        public static Bitmap defhandMin = new Bitmap(StackedGraphics.Properties.Resources.分针);
        public static Bitmap defhandHour = new Bitmap(StackedGraphics.Properties.Resources.时针);
        public static Bitmap defdial_circular = new Bitmap(StackedGraphics.Properties.Resources.圆形表盘);
        public static Bitmap defdial_square = new Bitmap(StackedGraphics.Properties.Resources.方形表盘);
        private int _dialSize;
        /// <summary>
        /// 表盘大小
        /// </summary>
        private int DialSize
        {
            get
            {
                return _dialSize;
            }
            // Setting a new size disposes the three cached bitmaps and rebuilds them. _dialSize
            // must be assigned before SetDialSize is called, because that method reads the field,
            // not its argument.
            set
            {
                if (_dialSize == value)
                    return;
                if (handHour != null)
                {
                    handHour.Dispose();
                    handHour = null;
                }
                if (handMin != null)
                {
                    handMin.Dispose();
                    handMin = null;
                }
                if (dial != null)
                {
                    dial.Dispose();
                    dial = null;
                }
                _dialSize = value;
                SetDialSize(_dialSize);
            }
        }
        public int FontSize { get; set; }
        /// <summary>
        /// Cached copies at DialSize × DialSize that are recoloured in place; GetBitmap rotates
        /// copies of the hands and does not change these.
        /// </summary>
        private Bitmap handMin;
        private Bitmap handHour;
        private Bitmap dial;


        /// <summary>
        /// 0 selects the circular dial image; any other value selects the square one.
        /// </summary>
        private int showMode;

        /// <summary>
        /// Colours are kept as ARGB ints so the equality checks compare exact values.
        /// </summary>
        private int _drawbackColor = Color.White.ToArgb();
        /// <summary>
        /// 表盘底色
        /// </summary>
        private int DrawBackColor
        {
            get
            {
                return _drawbackColor;
            }
            set
            {
                if (_drawbackColor == value) { return; }
                // The lock keeps GetBitmap from drawing while these pixels are being rewritten.
                lock (colorLock)
                {
                    _drawbackColor = value;
                    ReplaceBackColor(Color.FromArgb(value));
                }
            }
        }

        private int _drawColor = Color.White.ToArgb();
        /// <summary>
        /// 表盘指针颜色
        /// </summary>
        private int DrawColor
        {
            get
            {
                return _drawColor;
            }
            set
            {
                if (_drawColor == value) { return; }
                lock (colorLock)
                {
                    _drawColor = value;
                    ReplaceHandColor(Color.FromArgb(value));
                }
            }
        }
        public int ShowMode
        {
            get { return showMode; }
            set
            {
                if (showMode == value) { return; }
                showMode = value;
                // The old dial is replaced with a fresh scaled copy of the chosen image, so the
                // current background colour has to be applied again.
                if (dial != null)
                {
                    dial.Dispose();
                    dial = null;
                }
                System.Drawing.Image img;
                if (showMode == 0)
                {
                    img = defdial_circular;
                }
                else
                {
                    img = defdial_square;
                }
                dial = new Bitmap(DialSize, DialSize);

                using (Graphics g = System.Drawing.Graphics.FromImage(dial))
                {
                    g.DrawImage(img, new Rectangle(0, 0, _dialSize, _dialSize), new Rectangle(0, 0, img.Width, img.Height), GraphicsUnit.Pixel);
                }
                ReplaceBackColor(Color.FromArgb(DrawBackColor));
            }
        }

        public DrawStackedItemInfo[] drawStackedItemInfos { get; set; } = { new DrawStackedItemInfo(), new DrawStackedItemInfo(), new DrawStackedItemInfo() };

        /// <summary>
        /// Guards the cached bitmaps during recolouring and drawing.
        /// </summary>
        private object colorLock = new object();


        public DrawStacked3()
        {
            stackedType = DrawStackedType.Mode3;
            drawStackedItemInfos[0].mode = 0;
            drawStackedItemInfos[0].SetColor0(Color.FromArgb(255, 255, 255));

            // Both setters run before any bitmap exists. SetBitmapAllPixel's catch absorbs the
            // null bitmap, so only the stored colours matter until SetDialSize applies them.
            this.DrawBackColor = drawStackedItemInfos[0].color0;
            this.DrawColor = drawStackedItemInfos[0].color1;
            // showMode is assigned directly because the ShowMode setter would build a dial while
            // _dialSize is still 0, and a zero-sized Bitmap throws.
            showMode = drawStackedItemInfos[0].mode;

            // 480 is the starting size; GetBitmap resizes to the screen on its first call if the
            // screen differs.
            _dialSize = 480;
            SetDialSize(_dialSize);
        }

        /// <summary>
        /// Each source image is stretched to fill the whole square, so all three share one centre
        /// and scale. Colours are reapplied last because the fresh copies carry the resources' own
        /// colours. Any exception is swallowed, which can leave some of the bitmaps null.
        /// </summary>
        private void SetDialSize(int size)
        {
            try
            {
                handHour = new Bitmap(_dialSize, _dialSize);

                using (Graphics g = System.Drawing.Graphics.FromImage(handHour))
                {
                    g.DrawImage(defhandHour, new Rectangle(0, 0, _dialSize, _dialSize), new Rectangle(0, 0, defhandHour.Width, defhandHour.Height), GraphicsUnit.Pixel);
                }

                handMin = new Bitmap(_dialSize, _dialSize);

                using (Graphics g = System.Drawing.Graphics.FromImage(handMin))
                {
                    g.DrawImage(defhandMin, new Rectangle(0, 0, _dialSize, _dialSize), new Rectangle(0, 0, defhandMin.Width, defhandMin.Height), GraphicsUnit.Pixel);
                }
                dial = new Bitmap(_dialSize, _dialSize);
                System.Drawing.Image img;
                if (ShowMode == 0)
                {
                    img = defdial_circular;
                }
                else
                {
                    img = defdial_square;
                }
                using (Graphics g = System.Drawing.Graphics.FromImage(dial))
                {
                    g.DrawImage(img, new Rectangle(0, 0, _dialSize, _dialSize), new Rectangle(0, 0, img.Width, img.Height), GraphicsUnit.Pixel);
                }
                ReplaceHandColor(Color.FromArgb(DrawColor));
                ReplaceBackColor(Color.FromArgb(DrawBackColor));
            }
            catch
            {

            }
        }

        /// <summary>
        /// Rotates about the bitmap's centre by angle degrees, clockwise on screen because y grows
        /// downwards. The result keeps the source size, so corners swung outside are cut off. The
        /// caller owns the returned bitmap.
        /// </summary>
        public static Bitmap RotateImage(Bitmap bmp, float angle)
        {
            Bitmap returnBitmap = new Bitmap(bmp.Width, bmp.Height);
            using (Graphics g = Graphics.FromImage(returnBitmap))
            {
                g.TranslateTransform(bmp.Width / 2, bmp.Height / 2);
                g.RotateTransform(angle);
                g.TranslateTransform(-bmp.Width / 2, -bmp.Height / 2);
                g.DrawImageUnscaled(bmp, 0, 0);
            }
            return returnBitmap;
        }

        /// <summary>
        /// Keeps each pixel's alpha and replaces only its red, green and blue, so shapes and
        /// antialiased edges survive while the colour becomes uniform. Errors, including a null
        /// bitmap, are written to the console and swallowed. A 480 × 480 bitmap takes 230,400
        /// GetPixel and SetPixel pairs.
        /// </summary>
        public static void SetBitmapAllPixel(Bitmap bmp, Color color)
        {
            try
            {
                for (int x = 0; x < bmp.Width; x++)
                {
                    for (int y = 0; y < bmp.Height; y++)
                    {
                        bmp.SetPixel(x, y, Color.FromArgb(bmp.GetPixel(x, y).A, color.R, color.G, color.B));
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }
        public void ReplaceHandColor(Color color)
        {
            SetBitmapAllPixel(handMin, color);
            SetBitmapAllPixel(handHour, color);
        }

        public void ReplaceBackColor(Color color)
        {
            SetBitmapAllPixel(dial, color);
        }
        public override SkiaSharp.SKBitmap GetBitmap(DataRecord[] datas, Color backColor, int temperatureType, int lcdWidth, int lcdHeight)
        {
            try
            {
                int w = Math.Min(lcdWidth, lcdHeight);
                // On a size change the backing fields are written directly, which skips the
                // setters' recolouring of bitmaps that DialSize is about to discard; SetDialSize
                // then colours the new bitmaps with these values.
                if (w != DialSize)
                {
                    _drawColor = drawStackedItemInfos[0].color1;
                    _drawbackColor = drawStackedItemInfos[0].color0;
                    DialSize = w;
                }
                else
                {
                    // At the same size, the setters recolour only a colour that actually changed.
                    if (DrawColor != drawStackedItemInfos[0].color1)
                    {
                        DrawColor = drawStackedItemInfos[0].color1;
                    }
                    if (DrawBackColor != drawStackedItemInfos[0].color0)
                    {
                        DrawBackColor = drawStackedItemInfos[0].color0;
                    }

                }

                DateTime now = DateTime.Now;
                // Hours 13 to 23 become 1 to 11; 0 stays 0 and 12 stays 12, and both point the
                // same way.
                float hourValue = now.Hour > 12 ? now.Hour - 12 : now.Hour; //小时区间为[0,12]
                float minValue = now.Minute; //分钟区间为[0,60]

                using (Bitmap bitmap = new Bitmap(DialSize, DialSize))
                {
                    Bitmap imageSource = null;
                    // The dial and hands fill a square inset by 2.5% on each side: at 480 pixels
                    // that is (12, 12, 456, 456).
                    float rectX = bitmap.Width * 0.025f;
                    float rectY = bitmap.Height * 0.025f;
                    float rectW = bitmap.Width * 0.95f;
                    float rectH = bitmap.Height * 0.95f;
                    RectangleF rect = new RectangleF(rectX, rectY, rectW, rectH);


                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(backColor);

                        // The lock is held across all three draws so a colour change cannot
                        // rewrite the cached bitmaps mid-frame.
                        lock (colorLock)
                        {
                            g.DrawImage(dial, rect, new RectangleF(0, 0, dial.Width, dial.Height), GraphicsUnit.Pixel);

                            // The hour hand moves 30° per hour plus up to 30° more across the
                            // minutes of that hour; 360 / 12 is the integer 30. At 3:30 this gives
                            // 90 + 15 = 105°, and the minute hand is at 180°.
                            float angle = hourValue / 12 * 360 + (minValue / 60) * (360 / 12); //一个大格30度，然后一个小时范围为60，所以比例为30/60
                            // Each rotated copy is disposed right after it is drawn, and the
                            // cached hand is left untouched.
                            using (Bitmap bp = imageSource = RotateImage(handHour, angle))
                            {
                                g.DrawImage(imageSource, rect, new RectangleF(0, 0, imageSource.Width, imageSource.Height), GraphicsUnit.Pixel);
                            }
                            angle = minValue / 60 * 360;  //一个大格6度，然后一个分钟范围为60，所以比例为6/60
                            using (Bitmap bp = imageSource = RotateImage(handMin, angle))
                            {
                                g.DrawImage(imageSource, rect, new RectangleF(0, 0, imageSource.Width, imageSource.Height), GraphicsUnit.Pixel);
                            }

                        }
                    }
                    // The conversion happens before bitmap is disposed.
                    return bitmap.ToSKBitmapFast();
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }

}
