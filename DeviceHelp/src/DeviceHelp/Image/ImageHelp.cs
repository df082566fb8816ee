/*
 * Extension and static helpers over System.Drawing bitmaps: encoding to byte arrays, JPEG by
 * default, and decoding back, a raw B, G, R, A pixel dump, alpha scaling, quarter-turn rotation,
 * recolouring, high-quality resizing, and drawing or measuring text. The loading, decoding and
 * resizing helpers report failure with null or false. ToBytes, BitmapToBytes, AdjustOpacity and
 * RotateImage let exceptions reach the caller. ImageFile relies on ToBytes to store frames as JPEG
 * and on KiResizeImage to scale frames to the file's size.
 */
using SkiaSharp;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;

namespace DeviceHelp.Image
{
        public static class ImageHelp
        {

            /// <summary>
            /// 将图片转成byte数组
            /// </summary>
            /// <param name="bmp"></param>
            /// <param name="format"></param>
            /// <returns></returns>
            public static byte[] ToBytes(this Bitmap bmp, ImageFormat format)
            {
                byte[] data = null;
                using (MemoryStream memory = new MemoryStream())
                {
                    // The bitmap is encoded into memory in the requested format, and the whole
                    // stream is copied into an array of exactly its length.
                    bmp.Save(memory, format);
                    data = new byte[memory.Length];
                    memory.Position = 0;
                    memory.Read(data, 0, data.Length);
                }
                return data;
            }

            /// <summary>
            /// Dumps the pixels row by row, top to bottom, at 4 bytes each in B, G, R, A order, so
            /// a 2 × 1 bitmap gives 8 bytes; any exception returns null.
            /// </summary>
            public static byte[] ToLcdBytes(this Bitmap bmp) {
                try
                {
                    byte[] bytes = new byte[bmp.Width * bmp.Height * 4];
                    int index = 0;
                    for (int y = 0; y < bmp.Height; y++)
                    {
                        for (int x = 0; x < bmp.Width; x++)
                        {
                            bytes[index++] = bmp.GetPixel(x, y).B;
                            bytes[index++] = bmp.GetPixel(x, y).G;
                            bytes[index++] = bmp.GetPixel(x, y).R;
                            bytes[index++] = bmp.GetPixel(x, y).A;
                        }
                    }
                    return bytes;
                }
                catch (Exception e)
                {
                    return null;
                }
            }

            /// <summary>
            /// 将图片转成jpg的byte数组
            /// </summary>
            /// <param name="bmp"></param>
            /// <returns></returns>
            public static byte[] ToBytes(this Bitmap bmp)
            {
                // JPEG has no alpha channel, so bitmaps encoded through this overload lose their
                // transparency.
                return bmp.ToBytes(ImageFormat.Jpeg);
            }

            /// <summary>
            /// Scales every pixel's alpha in place by opacity, truncating the result: alpha 200 at
            /// opacity 0.5 becomes 100. Only Format32bppArgb bitmaps are accepted; other formats
            /// throw ArgumentException before any pixel changes. The project needs unsafe code
            /// enabled for this method.
            /// </summary>
            public static void AdjustOpacity(this Bitmap bitmap, float opacity)
            {
                if (bitmap.PixelFormat != PixelFormat.Format32bppArgb)
                {
                    throw new ArgumentException("Bitmap must be in Format32bppArgb format");
                }

                // Lock the bitmap's bits.
                BitmapData bmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, bitmap.PixelFormat);

                try
                {
                    unsafe
                    {
                        byte* ptr = (byte*)bmpData.Scan0;
                        int bytesPerPixel = 4; // 32bpp argb means 4 bytes per pixel

                        for (int y = 0; y < bitmap.Height; y++)
                        {
                            // Rows start Stride bytes apart, which can exceed Width * 4, so each
                            // row pointer is computed from Stride rather than from the end of the
                            // previous row.
                            byte* row = ptr + (y * bmpData.Stride);

                            for (int x = 0; x < bitmap.Width; x++)
                            {
                                // Byte 3 of each pixel is alpha, because 32bpp ARGB is laid out in
                                // memory as B, G, R, A.
                                int pixelIndex = x * bytesPerPixel;
                                // Calculate the new alpha value
                                row[pixelIndex + 3] = (byte)(row[pixelIndex + 3] * opacity);
                            }
                        }
                    }
                }
                finally
                {
                    // Unlocking in finally releases the bits even when the loop throws.
                    bitmap.UnlockBits(bmpData);
                }
            }

            /// <summary>
            /// 将byte数组转成图片
            /// </summary>
            /// <param name="bytes"></param>
            /// <returns>如果异常.返回null</returns>
            public static Bitmap ToBitmap(this byte[] bytes)
            {
                // Returns null for null or undecodable bytes. The bitmap reads from the stream for
                // as long as it lives, so the stream is left open.
                try
                {
                    MemoryStream memory = new MemoryStream();
                    memory.Write(bytes, 0, bytes.Length);
                    // Rewound so the decoder sees the data from its first byte.
                    memory.Position = 0;
                    return new Bitmap(memory);
                }
                catch (Exception e)
                {
                    return null;
                }
            }

            /// <summary>
            /// angle counts clockwise quarter turns: 0 returns a plain copy, 1 and 3 give 90 and
            /// 270 degrees on a canvas with width and height swapped, and any other value gives 180
            /// degrees. The result is a new bitmap owned by the caller, and the input is not
            /// disposed.
            /// </summary>
            public static Bitmap RotateImage(this Bitmap bmp, int angle)
            {
                bmp.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                if (angle == 0) return new Bitmap(bmp);

                var angles = 0f;
                Bitmap rotatedImage;
                //如果旋转度为90度和270度（因为图片需要调长宽,所以bitmap的长宽需要调换）
                if (angle == 1 || angle == 3)
                {
                    angles = angle * 90;
                    rotatedImage = new Bitmap(bmp.Height, bmp.Width);
                }
                else
                {
                    angles = 180f;
                    rotatedImage = new Bitmap(bmp.Width, bmp.Height);
                }

                using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(rotatedImage))
                {
                    // The origin moves to the canvas centre and the image is drawn centred on it,
                    // so it turns about its middle: a 200 × 100 image at angle 1 goes on a 100 ×
                    // 200 canvas with origin (50, 100) and is drawn at (-100, -50).
                    gfx.TranslateTransform(rotatedImage.Width / 2, rotatedImage.Height / 2);
                    gfx.RotateTransform(angles);
                    gfx.TranslateTransform(0, 0);
                    gfx.DrawImage(bmp
                                 , new Point(-bmp.Width / 2, -bmp.Height / 2));
                }
                return rotatedImage;
            }

            /// <summary>
            /// 设置图片颜色
            /// </summary>
            /// <param name="bmp"></param>
            /// <param name="color"></param>
            public static void SetBitmapAllPixel(System.Drawing.Bitmap bmp, System.Drawing.Color color)
            {
                try
                {
                    for (int i = 0; i < bmp.Width; i++)
                    {
                        for (int j = 0; j < bmp.Height; j++)
                        {
                            // Each pixel keeps its own alpha and takes the colour's R, G and B, so
                            // shape and transparency survive the recolouring.
                            bmp.SetPixel(i, j, System.Drawing.Color.FromArgb(bmp.GetPixel(i, j).A, color.R, color.G, color.B));
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }

            /// <summary>
            /// 读取图片转成Bitmap
            /// </summary>
            /// <param name="sPath"></param>
            /// <param name="width">读取图片转成gif最好宽度为1032</param>
            /// <param name="height">读取图片转成gif最好高度为1032</param>
            /// <returns></returns>
            public static Bitmap LoadImg(string sPath, int width = 0, int height = 0)
            {
                try
                {
                    // A Bitmap built from a path keeps that file open for as long as the bitmap
                    // lives.
                    Bitmap image = new Bitmap(sPath);
                    // Resizing happens only when both width and height are non-zero and differ
                    // from the loaded size; the ref overload swaps in the scaled bitmap and
                    // disposes the original.
                    if (width != 0 && height != 0)
                    {
                        if (width != image.Width || height != image.Height)
                        {
                            if (KiResizeImage(ref image, width, height) == false)
                            {
                                image.Dispose();
                                // The empty exception only routes to the catch, so a failed resize
                                // returns null just like a failed load.
                                throw new Exception();
                            }
                        }
                    }

                    return image;
                }
                catch (Exception e)
                {
                    return null;
                }
            }


            /// <summary>
            /// 读取图片转成Bitmap
            /// </summary>
            /// <param name="sPath"></param>
            /// <param name="width">读取图片转成gif最好宽度为1032</param>
            /// <param name="height">读取图片转成gif最好高度为1032</param>
            /// <returns></returns>
            public static Bitmap LoadStreamImg(string sPath, int width = 0, int height = 0)
            {
                try
                {

                    using (Stream stream = System.IO.File.Open(sPath, FileMode.Open))
                    {
                        // A bitmap reads from its stream for as long as it lives, and this one
                        // closes on return, so the image is copied off it.
                        Bitmap image;
                        using (Bitmap decoded = new Bitmap(stream))
                        {
                            image = new Bitmap(decoded);
                        }
                        if (width != 0 && height != 0)
                        {
                            if (width != image.Width || height != image.Height)
                            {
                                if (KiResizeImage(ref image, width, height) == false)
                                {
                                    image.Dispose();
                                    throw new Exception();
                                }
                            }
                        }
                        return image;
                    }
                }
                catch (Exception e)
                {
                    return null;
                }
            }

            /// <summary>
            /// Encodes as JPEG unless both encoder and encoderParams are given; supplying only one
            /// of them still gives JPEG.
            /// </summary>
            public static byte[] BitmapToBytes(Bitmap bmp, ImageCodecInfo encoder = null, EncoderParameters encoderParams = null)
            {
                using (MemoryStream mStream = new MemoryStream())
                {
                    byte[] data = null;
                    if (encoder == null || encoderParams == null)
                    {
                        bmp.Save(mStream, ImageFormat.Jpeg);
                        data = new Byte[mStream.Length];
                        mStream.Position = 0;
                        mStream.Read(data, 0, data.Length);
                    }
                    else
                    {
                        bmp.Save(mStream, encoder, encoderParams);
                        data = new Byte[mStream.Length];
                        mStream.Position = 0;
                        mStream.Read(data, 0, data.Length);
                    }
                    mStream.Close();
                    return data;
                }
            }

            /// <summary>
            /// 图片高清算法调大小
            /// </summary>
            /// <param name="bmp"></param>
            /// <param name="newW"></param>
            /// <param name="newH"></param>
            /// <returns></returns>
            public static bool KiResizeImage(ref Bitmap bmp, int newW, int newH)
            {
                try
                {
                    // Stretches the whole source to exactly newW × newH with bicubic filtering,
                    // without keeping the aspect ratio.
                    Bitmap b = new Bitmap(newW, newH);

                    using (Graphics g = Graphics.FromImage(b))
                    {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        // 设置高质量,低速度呈现平滑程度
                        g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        g.DrawImage(bmp, new Rectangle(0, 0, newW, newH), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
                        g.Save();
                        // On success the input is disposed and the caller's reference now points
                        // at the scaled bitmap; on failure the caller's bitmap is left in place
                        // and false is returned.
                        bmp.Dispose();
                        bmp = b;
                        return true;
                    }
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// 图片高清算法调大小
            /// </summary>
            /// <param name="bmp"></param>
            /// <param name="newW"></param>
            /// <param name="newH"></param>
            /// <returns></returns>
            public static Bitmap KiResizeImage(Bitmap bmp, int newW, int newH)
            {
                try
                {
                    // Unlike the ref overload, the input stays with the caller; the scaled copy is
                    // returned, or null on failure.
                    Bitmap b = new Bitmap(newW, newH);

                    using (Graphics g = Graphics.FromImage(b))
                    {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        // 设置高质量,低速度呈现平滑程度
                        g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        g.DrawImage(bmp, new Rectangle(0, 0, newW, newH), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
                        g.Save();
                    }
                    return b;
                }
                catch
                {
                    return null;
                }
            }


            /// <summary>
            /// Draws txt onto bmp in place, left-aligned from the top-left corner and wrapped
            /// within the bitmap's bounds; any failure is silently ignored.
            /// </summary>
            public static void TextToImage(Bitmap bmp, string txt, Font font, Color color)
            {
                try
                {
                    using Graphics graph = Graphics.FromImage(bmp);
                    graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    // 设置高质量,低速度呈现平滑程度
                    graph.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    graph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    using Brush brush = new SolidBrush(color);// 绘画滑刷.
                    using StringFormat strF = new StringFormat();
                    strF.Alignment = StringAlignment.Near;//水平呈现
                    graph.DrawString(txt, font, brush, new Rectangle(0, 0, bmp.Width, bmp.Height), strF);
                    graph.Save();

                }
                catch
                {

                }
            }


            /// <summary>
            /// Measures str on the shared _txtbmp surface and rounds each dimension up to a whole
            /// pixel, so 12.3 becomes 13 and 12.0 stays 12. Null or empty strings measure 0 × 0.
            /// </summary>
            public static Size GetStringSize(string str, Font font)
            {
                if (string.IsNullOrEmpty(str))
                {
                    return new Size(0, 0);
                }

                using Graphics gpx = Graphics.FromImage(_txtbmp);
                gpx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                gpx.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                gpx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                var size = gpx.MeasureString(str, font);
                int x;
                // % 1 leaves only the fractional part, so any fraction at all rounds the value up.
                if ((size.Width % 1) != 0)
                {
                    x = (int)size.Width + 1;

                }
                else
                {
                    x = (int)size.Width;
                }
                int y;
                if ((size.Height % 1) != 0)
                {
                    y = (int)size.Height + 1;

                }
                else
                {
                    y = (int)size.Height;
                }

                return new Size(x, y);

            }


            /// <summary>
            /// Same measurement and rounding, but the text wraps at width, so the height grows with
            /// the number of lines.
            /// </summary>
            public static Size GetStringSize(string str, Font font, int width)
            {
                if (string.IsNullOrEmpty(str))
                {
                    return new Size(0, 0);
                }
                using Graphics gpx = Graphics.FromImage(_txtbmp);
                gpx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                gpx.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                gpx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                var size = gpx.MeasureString(str, font, width);

                int x;
                if ((size.Width % 1) != 0)
                {
                    x = (int)size.Width + 1;

                }
                else
                {
                    x = (int)size.Width;
                }
                int y;
                if ((size.Height % 1) != 0)
                {
                    y = (int)size.Height + 1;

                }
                else
                {
                    y = (int)size.Height;
                }


                return new Size(x, y);

            }

            /// <summary>
            /// Only gives Graphics.FromImage a surface for measuring; nothing is drawn on it.
            /// </summary>
            static Bitmap _txtbmp = new Bitmap(100, 100);




        }
}
