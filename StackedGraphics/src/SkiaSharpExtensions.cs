/*
 * Extension helpers that move pixels between GDI+ Bitmaps and SkiaSharp SKBitmaps by raw memory
 * copies, convert a GDI+ Color to SKColor, and make rotated or faded copies of an SKBitmap on an
 * SKCanvas. Each returns a new object and leaves its source unchanged. Every pixel copy runs
 * between LockBits and an UnlockBits placed in a finally block.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

public static class SkiaSharpExtensions
{

    /// <summary>
    /// 将System.Drawing.Color转换为SKColor
    /// </summary>
    public static SkiaSharp.SKColor ToSKColor(this Color color)
    {
        // SKColor's constructor takes red, green, blue and alpha in that order, and the channels
        // are read by name, so no byte reordering is needed.
        return new SkiaSharp.SKColor(color.R, color.G, color.B, color.A);
    }


    /// <summary>
    /// 将SKBitmap快速转换为Bitmap（直接复制像素数据）
    /// </summary>
    public static Bitmap ToSystemDrawingBitmap(this SkiaSharp.SKBitmap skImage)
    {
        // The whole buffer is copied in one block with no format conversion, so the source rows
        // must already match Format32bppPArgb's layout. MemoryCopy throws if RowBytes × Height
        // exceeds Stride × Height.
        using (var srcpixels = skImage.PeekPixels())
        {
            // 创建GDI+位图
            var bitmap = new Bitmap(skImage.Width, skImage.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

            // 锁定GDI+位图
            var bitmapData = bitmap.LockBits(
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly,
                bitmap.PixelFormat);

            try
            {
                unsafe
                {
                    // 直接复制像素数据
                    System.Buffer.MemoryCopy(
                        (void*)srcpixels.GetPixels(),
                        (void*)bitmapData.Scan0,
                        bitmapData.Stride * bitmapData.Height,
                        srcpixels.RowBytes * srcpixels.Height);
                }
            }
            finally
            {
                bitmap.UnlockBits(bitmapData);
            }

            return bitmap;
        }
    }





    /// <summary>
    /// 将Bitmap快速转换为SKBitmap（使用直接内存操作）
    /// </summary>
    public static unsafe SkiaSharp.SKBitmap ToSKBitmapFast(this Bitmap bitmap)
    {
        // 创建指定格式的SKBitmap
        var skBitmap = new SkiaSharp.SKBitmap(
            bitmap.Width,
            bitmap.Height,
            SkiaSharp.SKColorType.Bgra8888,
            SkiaSharp.SKAlphaType.Premul);

        // 锁定位图数据
        BitmapData bitmapData = bitmap.LockBits(
            new Rectangle(0, 0, bitmap.Width, bitmap.Height),
            ImageLockMode.ReadOnly,
            PixelFormat.Format32bppPArgb);

        try
        {
            IntPtr sourcePtr = bitmapData.Scan0;
            IntPtr destPtr = skBitmap.GetPixels();
            // Copying row by row with each side's own pitch keeps the rows aligned even when GDI+
            // Stride and Skia RowBytes differ. LockBits with Format32bppPArgb converts a Bitmap
            // stored in another format on the way out.
            int rowBytes = bitmap.Width * 4; // 每像素4字节(BGRA)

            // 逐行复制数据
            for (int y = 0; y < bitmap.Height; y++)
            {
                // 源数据的偏移量
                byte* source = (byte*)sourcePtr + y * bitmapData.Stride;
                // 目标数据的偏移量
                byte* dest = (byte*)destPtr + y * skBitmap.RowBytes;

                // 直接内存复制，避免逐像素操作
                System.Buffer.MemoryCopy(source, dest, skBitmap.RowBytes, rowBytes);
            }
        }
        finally
        {
            bitmap.UnlockBits(bitmapData);
        }

        return skBitmap;
    }

    /// <summary>
    /// The new size is the bounding box of the rotated rectangle, truncated to int. For example,
    /// 240×320 at 90° becomes 320×240, and 100×100 at 45° becomes 141×141.
    /// </summary>
    public static SkiaSharp.SKBitmap CloneAndRotateWithAutoSize(this SkiaSharp.SKBitmap source, float degrees)
    {
        double angleInRadians = degrees * Math.PI / 180.0;
        double cos = Math.Abs(Math.Cos(angleInRadians));
        double sin = Math.Abs(Math.Sin(angleInRadians));

        // 计算旋转后的尺寸
        int width = (int)(source.Width * cos + source.Height * sin);
        int height = (int)(source.Width * sin + source.Height * cos);

        // 创建自动缩放尺寸的新位图
        var result = new SkiaSharp.SKBitmap(width, height, source.ColorType, source.AlphaType);

        using (var canvas = new SkiaSharp.SKCanvas(result))
        {
            canvas.Clear(SkiaSharp.SKColors.Transparent);

            // The translate-rotate-translate sequence maps the source center onto the result
            // center, so the rotation turns about the middle of the image.
            canvas.Translate(width / 2f, height / 2f);
            canvas.RotateDegrees(degrees);
            canvas.Translate(-source.Width / 2f, -source.Height / 2f);

            canvas.DrawBitmap(source, 0, 0);
        }

        return result;
    }

    public static SkiaSharp.SKBitmap ChangeBitmapOpacityWithCanvas(this SkiaSharp.SKBitmap original, float opacity)
    {
        // The opacity is clamped to [0, 1]. Drawing through a white paint whose alpha is opacity ×
        // 255, truncated, fades the copy; 0.5 gives alpha 127.
        SkiaSharp.SKBitmap newBitmap = new SkiaSharp.SKBitmap(original.Width, original.Height, false);

        // 确保透明度在0.0到1.0之间
        if (opacity < 0.0f) opacity = 0.0f;
        if (opacity > 1.0f) opacity = 1.0f;

        using (var canvas = new SkiaSharp.SKCanvas(newBitmap))
        {
            canvas.Clear(SkiaSharp.SKColors.Transparent);

            // 创建画笔并设置透明度
            using (var paint = new SkiaSharp.SKPaint())
            {
                paint.Color = SkiaSharp.SKColors.White.WithAlpha((byte)(opacity * 255));
                canvas.DrawBitmap(original, 0, 0, paint);
            }
        }
        return newBitmap;
    }
}
