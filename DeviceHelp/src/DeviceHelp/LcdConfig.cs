/*
 * Keeps the display settings of one screen under a config section named after its UUID or its
 * size, and drives that screen from a background thread. Most property setters return early on an
 * unchanged value and call Write only while IsSave is set. OpenThread branches on GetDeviceType.
 * Video screens get Thread_Send, which draws the current background frame and the shared
 * lastDrawIco bitmap, rotates the result and pushes it through DllWrapper.DirPlayOneFrame. Other
 * screens get DownTheme, which waits on resetEvent and uploads every frame of the theme through
 * UpdateTheme. StartDownTask, StopDownTask and UpdateTheme coordinate through downLock, isDown and
 * downState, and CloseThread stops all of it in a fixed order.
 */
using DeviceHelp.Image;
using DeviceInfoHelp;
using HardwareHelp;
using SkiaSharp;
using StackedGraphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace DeviceHelp
{
    /// <summary>
    /// 显示器通用配置
    /// </summary>
    public class LcdConfig : ConfigObject, IDisposable
    {
        public static int defScreenWidth = 960;
        public static int defScreenHeight = 480;
        /// <summary>
        /// Device handle set through SetCode. Every DllWrapper call in this class passes code + 1,
        /// not code itself.
        /// </summary>
        uint code;
        /// <summary>
        /// User rotation, read on every frame by Thread_Send and during each upload. For square
        /// screens it is added to degree in quarter turns. For non-square screens only its odd or
        /// even part counts.
        /// </summary>
        int rotate;
        int fontSize;
        bool cpuLoad;
        bool cpuClock;
        bool gpuLoad;
        bool gpuClock;
        bool ram;
        bool timeDigital;
        int interval;
        int width;
        int height;
        Color foreColor = Color.White;
        int brightness = 100;
        string imagePath = "";
        bool imageDownLoad = true;
        string lcdName = "";

        float backOpacity = 1.0f;
        float drawOpacity = 1.0f;
        int backState = 1;
        int drawState = 1;
        /// <summary>
        /// Quarter turns set by SetDegree. A value of 1 or 3 swaps GetWidth and GetHeight, and
        /// Thread_Send multiplies it by 90 when it computes the frame angle.
        /// </summary>
        int degree;
        /// <summary>
        /// Created lazily by Thread_SendGdi once image has frames, and then reused for later
        /// frames.
        /// </summary>
        ImageConverterManager converterManager;
        /// <summary>
        /// Background animation for video screens. It is replaced by the ImagePath setter and
        /// disposed by CloseThread, both under lockObj, which Thread_Send also holds while it reads
        /// frames.
        /// </summary>
        ImageFile image;
        /// <summary>
        /// Selects which of the seven stacked layouts GetDrawStacked returns. The setter does not
        /// range-check, and any value outside 0 to 6 makes GetDrawStacked return null.
        /// </summary>
        public int StackedMode
        {
            get
            {
                return stackedMode;
            }
            set
            {
                if (value == stackedMode)
                {
                    return;
                }
                stackedMode = value;
                if (IsSave) Write("StackedMode", value);
            }
        }

        public string DrawStacked0
        {
            // Serializes the current slot object with SaveString, so the getter always reflects
            // the live object.
            get
            {
                return stacked0.SaveString();
            }
            set
            {
                // A null or empty string resets the slot to a fresh default object and does not
                // call Write.
                if (!string.IsNullOrEmpty(value))
                {
                    // The comparison serializes the current object first, so an identical string
                    // leaves the object and the config untouched.
                    if(value == DrawStacked0)
                    {
                        return;
                    }
                    // A parsed layout is accepted only when its stackedType matches the slot's own
                    // type, so a string saved for another slot is silently ignored. The cast below
                    // depends on that match.
                    IDrawStacked r0 = DrawStackedObject.ToIDrawStacked(value);
                    if(r0.stackedType != stacked0.stackedType)
                    {
                        return;
                    }
                    stacked0 = (DrawStacked0)r0;
                    if (IsSave) Write("DrawStacked0", value);
                }
                else
                {
                    stacked0 = new DrawStacked0();
                }
            }
        }

        /// <summary>
        /// Follows the same rules as DrawStacked0, for slot 1.
        /// </summary>
        public string DrawStacked1
        {
            get
            {
                return stacked1.SaveString();
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (value == DrawStacked1)
                    {
                        return;
                    }
                    IDrawStacked r0 = DrawStackedObject.ToIDrawStacked(value);
                    if (r0.stackedType != stacked1.stackedType)
                    {
                        return;
                    }
                    stacked1 = (DrawStacked1)r0;
                    if (IsSave) Write("DrawStacked1", value);
                }
                else
                {
                    stacked1 = new DrawStacked1();
                }
            }
        }

        /// <summary>
        /// Follows the same rules as DrawStacked0, for slot 2.
        /// </summary>
        public string DrawStacked2
        {
            get
            {
                return stacked2.SaveString();
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (value == DrawStacked2)
                    {
                        return;
                    }
                    IDrawStacked r0 = DrawStackedObject.ToIDrawStacked(value);
                    if (r0.stackedType != stacked2.stackedType)
                    {
                        return;
                    }
                    stacked2 = (DrawStacked2)r0;
                    if (IsSave) Write("DrawStacked2", value);
                }
                else
                {
                    stacked2 = new DrawStacked2();
                }
            }
        }

        /// <summary>
        /// Follows the same rules as DrawStacked0, for slot 3.
        /// </summary>
        public string DrawStacked3
        {
            get
            {
                return stacked3.SaveString();
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (value == DrawStacked3)
                    {
                        return;
                    }
                    IDrawStacked r0 = DrawStackedObject.ToIDrawStacked(value);
                    if (r0.stackedType != stacked3.stackedType)
                    {
                        return;
                    }
                    stacked3 = (DrawStacked3)r0;
                    if (IsSave) Write("DrawStacked3", value);
                }
                else
                {
                    stacked3 = new DrawStacked3();
                }
            }
        }

        /// <summary>
        /// Follows the same rules as DrawStacked0, for slot 4.
        /// </summary>
        public string DrawStacked4
        {
            get
            {
                return stacked4.SaveString();
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if(value == DrawStacked4)
                    {
                        return;
                    }
                    IDrawStacked r0 = DrawStackedObject.ToIDrawStacked(value);
                    if(r0.stackedType != stacked4.stackedType)
                    {
                        return;
                    }
                    stacked4 = (DrawStacked4)r0;
                    if (IsSave) Write("DrawStacked4", value);
                }
                else
                {
                    stacked4 = new DrawStacked4();
                }
            }
        }

        /// <summary>
        /// Follows the same rules as DrawStacked0, for slot 5.
        /// </summary>
        public string DrawStacked5
        {
            get
            {
                return stacked5.SaveString();
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if(value == DrawStacked5)
                    {
                        return;
                    }
                    IDrawStacked r0 = DrawStackedObject.ToIDrawStacked(value);
                    if(r0.stackedType != stacked5.stackedType)
                    {
                        return;
                    }
                    stacked5 = (DrawStacked5)r0;
                    if (IsSave) Write("DrawStacked5", value);
                }
                else
                {
                    stacked5 = new DrawStacked5();
                }
            }
        }

        /// <summary>
        /// Follows the same rules as DrawStacked0, for slot 6, the slot that stackedMode selects by
        /// default.
        /// </summary>
        public string DrawStacked6
        {
            get
            {
                return stacked6.SaveString();
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if(value == DrawStacked6)
                    {
                        return;
                    }
                    IDrawStacked r0 = DrawStackedObject.ToIDrawStacked(value);
                    if(r0.stackedType != stacked6.stackedType)
                    {
                        return;
                    }
                    stacked6 = (DrawStacked6)r0;
                    if (IsSave) Write("DrawStacked6", value);
                }
                else
                {
                    stacked6 = new DrawStacked6();
                }
            }
        }

        /// <summary>
        /// Builds a per-device file name from the UUID string, so each screen has its own
        /// stacked-layout file under defConfigPath.
        /// </summary>
        public string GetStackedGraphicsPath()
        {
            return Path.Combine(defConfigPath, "Stacked_" + GetUUID() + ".ini");
        }

        /// <summary>
        /// Returns the theme folders that fit this panel. A square panel gets one folder. A
        /// non-square panel gets both orientations: for 960 by 480 these are "960_480" and then
        /// "480_960".
        /// </summary>
        public string [] DefThemesPath()
        {
            if (width == height)
            {
                return new string[] { Path.Combine(defThemePath, string.Format("{0}_{1}", width, height)) };
            }
            else
            {
                return new string[] { Path.Combine(defThemePath, string.Format("{0}_{1}", width, height)), Path.Combine(defThemePath, string.Format("{0}_{1}", height, width)) };
            }
        }

        public int GetDegree()
        {
            return degree;
        }
        public void SetDegree(int degree)
        {
            this.degree = degree;
        }

        /// <summary>
        /// Reports the height after the degree rotation. With width 960, height 480 and degree 1,
        /// GetHeight returns 960 and GetWidth returns 480. Degrees 0, 2 and any other value leave
        /// the sizes unswapped.
        /// </summary>
        public int GetHeight()
        {
            if (degree == 1 || degree == 3)
            {
                return width;
            }
            return height;
        }
        public int GetWidth()
        {
            if (degree == 1 || degree == 3)
            {
                return height;
            }
            return width;
        }

        public void SetCode(uint code)
        {
            this.code = code;
        }

        public uint GetCode()
        {
            return code;
        }

        /// <summary>
        /// Four device ID bytes copied in by the UUID constructor. GetUUID formats them, and bit 0
        /// of the first byte is read by GetDeviceType.
        /// </summary>
        byte[] uuid = new byte[4];

        /// <summary>
        /// 重设屏幕名称
        /// </summary>
        /// <param name="val"></param>
        public void SetLcdName(string val)
        {
            // Writes straight through ReadWriteINI under the key LcdName, without checking IsSave,
            // so a rename is stored even while the other setters are not saving. A null or empty
            // name is stored as "".
            if (val == lcdName) return;
            lcdName = val;
            if (string.IsNullOrEmpty(val))
            {
                ReadWriteINI.WriteIniData(section, "LcdName", "", filePath);
            }
            else
            {
                ReadWriteINI.WriteIniData(section, "LcdName", val.ToString(), filePath);
            }
        }

        public string LcdName
        {
            get
            {
                return lcdName;
            }
        }
        /// <summary>
        /// 是否显示CPU负载
        /// </summary>
        public bool CpuLoad
        {
            get
            {
                return cpuLoad;
            }
            set
            {
                // Same pattern as every setting below: an equal value returns at once, so Write is
                // reached only for real changes and only while IsSave is true.
                if (cpuLoad == value) return;
                cpuLoad = value;
                if (IsSave) Write("CpuLoad", value);
            }
        }
        /// <summary>
        /// 是否显示CPU频率
        /// </summary>
        public bool CpuClock
        {
            get
            {
                return cpuClock;
            }
            set
            {
                if (cpuClock == value) return;
                cpuClock = value;
                if (IsSave) Write("CpuClock", value);
            }
        }
        /// <summary>
        /// 是否显示GPU负载
        /// </summary>
        public bool GpuLoad
        {
            get
            {
                return gpuLoad;
            }
            set
            {
                if (gpuLoad == value) return;
                gpuLoad = value;
                if (IsSave) Write("GpuLoad", value);
            }
        }
        /// <summary>
        /// 是否显示GPU频率
        /// </summary>
        public bool GpuClock
        {
            get
            {
                return gpuClock;
            }
            set
            {
                if (gpuClock == value) return;
                gpuClock = value;
                if (IsSave) Write("GpuClock", value);
            }
        }
        /// <summary>
        /// 是否显示内存
        /// </summary>
        public bool Ram
        {
            get
            {
                return ram;
            }
            set
            {
                if (ram == value) return;
                ram = value;
                if (IsSave) Write("Ram", value);
            }
        }
        /// <summary>
        /// 时间电子钟显示
        /// </summary>
        public bool TimeDigital
        {
            get
            {
                return timeDigital;
            }
            set
            {
                if (timeDigital == value) return;
                timeDigital = value;
                if (IsSave) Write("TimeDigital", value);
            }
        }
        /// <summary>
        /// 更新间隔
        /// </summary>
        public int Interval
        {
            get
            {
                return interval;
            }
            // Update interval with no range check. Reset sets it to 0.
            set
            {
                if (interval == value) return;
                interval = value;
                if (IsSave) Write("Interval", value);
            }
        }
        /// <summary>
        /// 显示旋转
        /// </summary>
        public int Rotate
        {
            get
            {
                return rotate;
            }
            set
            {
                if (rotate == value) return;
                rotate = value;
                if (IsSave) Write("Rotate", value);
            }
        }
        /// <summary>
        /// 字体大小
        /// </summary>
        public int FontSize
        {
            get
            {
                return fontSize;
            }
            // Font size with no range check. Reset sets it to 0.
            set
            {
                if (fontSize == value) return;
                fontSize = value;
                if (IsSave) Write("FontSize", value);
            }
        }
        /// <summary>
        /// 前景颜色（未贴图效果下）
        /// </summary>
        public Color ForeColor
        {
            get
            {
                return foreColor;
            }
            set
            {
                if (foreColor == value) return;
                foreColor = value;
                if (IsSave) Write("ForeColor", value);
            }
        }
        /// <summary>
        /// 亮度百分比
        /// </summary>
        public int Brightness
        {
            // Brightness percentage, 100 by default. It is stored as given and not clamped.
            get
            {
                return brightness;
            }
            set
            {
                if (brightness == value) return;
                brightness = value;
                if (IsSave) Write("Brightness", value);
            }
        }
        /// <summary>
        /// 背景图片路径
        /// </summary>
        public string ImagePath
        {
            get
            {
                // The field holds a path relative to defThemePath. The getter rebuilds the full
                // path, or returns "" when nothing is set.
                if (string.IsNullOrEmpty(imagePath)) return "";
                return Path.Combine(defThemePath, imagePath);
            }
            set
            {
                // Strips defThemePath wherever it occurs, then any leading separators, so only the
                // relative part is stored. For example defThemePath + "\480_480\a.th" becomes
                // "480_480\a.th". A null value throws here, before the comparison.
                value = value.Replace(defThemePath, "").TrimStart('/').TrimStart('\\');
                if (imagePath == value) return;
                imagePath = value;
                // Only a video screen with a running thread reloads the animation at once. Upload
                // screens pick up the new path the next time DownTheme runs UpdateTheme.
                if (GetDeviceType() == EnumDevicetype.VideoScreen && thSend != null)
                {
                    // Holding lockObj keeps Thread_Send from drawing a frame of the image while it
                    // is being disposed and replaced.
                    lock (lockObj)
                    {
                        if (image != null)
                        {
                            image.Dispose();
                        }
                        image = ImageFile.LoadFile(ImagePath);
                        // Playback restarts at the first frame of the new file.
                        playIndex = 0;
                        if (image != null)
                        {
                            // The frame period in milliseconds comes from the file's frame rate:
                            // 25 fps gives 1000 / 25 = 40 ms. A missing file falls back to 40 ms.
                            fpstime = 1000 / image.Fps;
                        }
                        else
                        {
                            fpstime = 40;
                        }
                    }
                }
                if (IsSave) Write("ImagePath", value);
            }
        }
        /// <summary>
        /// 图片是否已下载到存储器
        /// </summary>
        public bool ImageDownLoad
        {
            get
            {
                return imageDownLoad;
            }
            set
            {
                if (imageDownLoad == value) return;
                imageDownLoad = value;
                if (IsSave) Write("ImageDownLoad", value);
            }
        }


        /// <summary>
        /// 壁纸显示透明度
        /// </summary>
        public float BackOpacity
        {
            get
            {
                return backOpacity;
            }
            set
            {
                // Expected between 0 and 1. Thread_Send turns it into a paint alpha, and
                // UpdateTheme and Thread_SendGdi darken frames by 1 minus this value.
                if (backOpacity == value) return;
                backOpacity = value;
                if (IsSave) Write("BackOpacity", value);
            }
        }
        /// <summary>
        /// 绘制图像显示透明度
        /// </summary>
        public float DrawOpacity
        {
            get
            {
                return drawOpacity;
            }
            set
            {
                if (drawOpacity == value) return;
                drawOpacity = value;
                if (IsSave) Write("DrawOpacity", value);
            }
        }
        public int BackState
        {
            get
            {
                return backState;
            }
            // Zero hides the background layer in Thread_Send and gives a black background in
            // Thread_SendGdi. Any other value shows the background.
            set
            {
                if (backState == value) return;
                backState = value;
                if (IsSave) Write("BackState", value);
            }
        }
        public int DrawState
        {
            get
            {
                return drawState;
            }
            // Zero stops Thread_Send from drawing lastDrawIco. Any other value shows it.
            set
            {
                if (drawState == value) return;
                drawState = value;
                if (IsSave) Write("DrawState", value);
            }
        }

        /// <summary>
        /// One layout object per stacked mode. Each is replaced only through its DrawStacked
        /// property or by Reset.
        /// </summary>
        DrawStacked0 stacked0 = new DrawStacked0();
        DrawStacked1 stacked1 = new DrawStacked1();
        DrawStacked2 stacked2 = new DrawStacked2();
        DrawStacked3 stacked3 = new DrawStacked3();
        DrawStacked4 stacked4 = new DrawStacked4();
        DrawStacked5 stacked5 = new DrawStacked5();
        DrawStacked6 stacked6 = new DrawStacked6();
        /// <summary>
        /// Six is the default mode. Reset restores it by writing the field directly.
        /// </summary>
        int stackedMode = 6;

        int lastResetTime = Environment.TickCount;
        /// <summary>
        /// Guards image, playIndex and converterManager between the render threads, the ImagePath
        /// setter and CloseThread.
        /// </summary>
        object lockObj = new object();
        /// <summary>
        /// Frame period in milliseconds. The render loops copy it into a local at the start of each
        /// frame, so a change takes effect on the next frame.
        /// </summary>
        int fpstime = 40;
        /// <summary>
        /// Thread_Send holds this lock while it reads and draws lastDrawIco.
        /// </summary>
        public object drawIcoLock = new object();
        /// <summary>
        /// Overlay bitmap centred over the background on each Thread_Send frame. It is only drawn,
        /// never disposed, by this class.
        /// </summary>
        public SkiaSharp.SKBitmap lastDrawIco { get; set; }


        /// <summary>
        /// Blends every pixel toward color in place, with weight color.A * opacity / 255. When the
        /// bitmap is stored in another format, such as the 24-bit canvas of Thread_SendGdi,
        /// LockBits provides a converted 32-bit ARGB buffer and UnlockBits writes it back.
        /// </summary>
        void ApplyTransparentColorFast(System.Drawing.Bitmap bmp, System.Drawing.Color color, float opacity)
        {
            BitmapData bmpData = bmp.LockBits(
                new Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format32bppArgb);

            try
            {
                unsafe
                {
                    byte* ptr = (byte*)(void*)bmpData.Scan0;
                    // Stride can exceed Width * 4. The padding bytes at the end of each row are
                    // skipped so that ptr starts the next row correctly.
                    int padding = bmpData.Stride - (bmp.Width * 4);

                    // 直接操作原始字节
                    byte alpha = (byte)(color.A * opacity);
                    // The cast truncates: black at opacity 0.25 gives alpha (byte)63.75 = 63.
                    byte red = color.R;
                    byte green = color.G;
                    byte blue = color.B;

                    for (int y = 0; y < bmp.Height; y++)
                    {
                        for (int x = 0; x < bmp.Width; x++)
                        {
                            // 颜色混合计算（简化版）
                            float blend = alpha / 255f;
                            float opp = 1 - blend;

                            // 直接修改像素字节
                            ptr[0] = (byte)(blue * blend + ptr[0] * opp);
                            ptr[1] = (byte)(green * blend + ptr[1] * opp);
                            ptr[2] = (byte)(red * blend + ptr[2] * opp);
                            // The alpha channel moves toward opaque. With opacity 1 and an opaque
                            // color, blend is 1 and every pixel becomes that color at full alpha,
                            // which is how callers clear a canvas to black.
                            ptr[3] = (byte)(alpha + ptr[3] * opp);

                            ptr += 4;
                        }
                        ptr += padding;
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(bmpData);
            }
        }

        /// <summary>
        /// Render loop for video screens. It runs until thFlag is cleared. Each pass clears the
        /// canvas, draws the background and the overlay, rotates the frame, sends it, and then
        /// sleeps for the rest of the frame period.
        /// </summary>
        void Thread_Send()
        {
            int s;
            // The canvas size is read once when the thread starts, fpstime again for every frame.
            // A later SetDegree changes the rotation angle but not the canvas size.
            int fpstime = this.fpstime;

            int width = GetWidth();
            int height = GetHeight();

            // Canvas and paint are created once and reused for every frame, then disposed after
            // the loop ends.
            SKBitmap canvasBitmap = new SKBitmap(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            SKCanvas canvas = new SKCanvas(canvasBitmap);
            SKPaint paint = new SKPaint();
            while (thFlag)
            {
                s = Environment.TickCount;
                fpstime = this.fpstime;
                // 清空画布
                canvas.Clear(SKColors.Black); // 黑色背景
                // The background is read under lockObj so that the ImagePath setter and
                // CloseThread cannot dispose image during the draw.
                lock (lockObj)
                {
                    // 绘制背景
                    if (image != null && image.Count > 0 && BackOpacity > 0 && BackState!=0)
                    {
                        // The index wraps to 0 when it runs past the end, including after a swap
                        // to a shorter file. The post-increment then cycles frames 0 to Count - 1.
                        if(playIndex < 0 || playIndex >= image.Count)
                        {
                            playIndex = 0;
                        }
                        // White with an alpha scales the bitmap's opacity: BackOpacity 0.5 gives
                        // alpha (byte)127.5 = 127.
                        paint.Color = SKColors.White.WithAlpha((byte)(BackOpacity*255));
                        // Each decoded frame is disposed right after drawing, so only one frame is
                        // held per pass.
                        using (SKBitmap skb = image.GetSKBitmap(playIndex++))
                        {
                            canvas.DrawBitmap(skb, 0, 0, paint);
                        }
                    }
                }

                //显示综合绘图内容
                lock (drawIcoLock)
                {
                    // 绘制图标（可选）
                    if (lastDrawIco != null && DrawOpacity > 0 && DrawState != 0)
                    {
                        // Centres the overlay. A 400-pixel overlay on a 480-pixel canvas lands at
                        // x = 40, and an overlay larger than the canvas gets a negative offset.
                        float x = (canvasBitmap.Width - lastDrawIco.Width) / 2f;
                        float y = (canvasBitmap.Height - lastDrawIco.Height) / 2f;
                        canvas.DrawBitmap(lastDrawIco, x, y);
                    }
                }
                canvas.Flush();

                // Square panels combine both rotations modulo a full turn: degree 1 with rotate 2
                // gives 3 * 90 = 270. Non-square panels keep degree and add only a half turn for
                // odd rotate: degree 1 with rotate 3 gives 90 + 180 = 270, and rotate 2 gives 90.
                float degrees;
                if (width == height)
                {
                    degrees = ((degree + rotate) % 4) * 90;
                }
                else
                {
                    degrees = (degree * 90) + ((rotate % 2) * 180);
                }

                // The rotated copy is converted to a System.Drawing bitmap, serialized with
                // ImageHelp.ToBytes and sent to device code + 1. Both intermediate bitmaps are
                // disposed at the end of each frame.
                using (SKBitmap rotatedBitmap = canvasBitmap.CloneAndRotateWithAutoSize(degrees))
                {
                    using (Bitmap frame = rotatedBitmap.ToSystemDrawingBitmap())
                    {
                        byte[] bmpbytes = ImageHelp.ToBytes(frame);
                        DllWrapper.DirPlayOneFrame(code + 1, bmpbytes, (uint)bmpbytes.Length, 256);
                    }
                }
                // Sleeps for whatever is left of the period: with 40 ms per frame and 15 ms of
                // work it sleeps 25 ms, and an overrun skips the sleep. The int subtraction of
                // TickCount values stays correct across the counter's wraparound.
                s = fpstime - (Environment.TickCount - s);
                if (s > 0)
                {
                    Thread.Sleep(s);
                }
            }
            canvas.Dispose();
            canvasBitmap.Dispose();
            paint.Dispose();
        }

        /// <summary>
        /// GDI+ render loop. It builds the canvas with width and height swapped for non-square
        /// panels, feeds it from ImageConverterManager, and rotates every frame back before sending
        /// it to device code + 1.
        /// </summary>
        void Thread_SendGdi()
        {
            int s;
            int fpstime = this.fpstime;

            int width, height;
            // A 960 by 480 panel gets a 480 by 960 canvas. The 90 or 270 degree turn below
            // restores the panel's own orientation.
            if (this.width != this.height)
            {
                height = this.width;
                width = this.height;
            }
            else
            {
                width = this.width;
                height = this.height;
            }

            Bitmap canvas = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            Graphics graphics = Graphics.FromImage(canvas);
            // The converter is created only when image has frames. Without one, every pass sends a
            // black frame at a 200 ms period.
            lock (lockObj)
            {
                if (image != null && image.Count > 0 && converterManager == null)
                {
                    converterManager = new ImageConverterManager(image);
                    converterManager.StartConversionTasks();
                }
            }
            
            while (thFlag)
            {
                s = Environment.TickCount;
                try
                {
                    lock (lockObj)
                    {
                        if (converterManager != null)
                        {
                            //设置透明度
                            if (BackOpacity == 0||BackState ==0)
                            {
                                ApplyTransparentColorFast(canvas, Color.Black, 1f);
                            }
                            else
                            {
                                // GetNextImage returns only once a frame is queued, and it is
                                // called here while lockObj is held. The using statement disposes
                                // the bitmap that this loop takes over.
                                using (Bitmap _image = converterManager.GetNextImage())
                                {
                                    if (_image != null)
                                    {
                                        ImageOverlay.CenterOverlayInPlace(canvas, _image);
                                    }
                                    else
                                    {
                                        ApplyTransparentColorFast(canvas, Color.Black, 1f);
                                    }
                                    //设置透明度
                                    if (_image != null && BackOpacity != 1)
                                    {
                                        // Darkens the overlaid frame by the missing opacity:
                                        // BackOpacity 0.8 blends in black at 0.2.
                                        ApplyTransparentColorFast(canvas, Color.Black, 1f - BackOpacity);
                                    }
                                }
                            }
                            fpstime = this.fpstime;
                        }
                        else
                        {
                            ApplyTransparentColorFast(canvas, Color.Black, 1f);
                            fpstime = 200;
                        }

                        // The canvas is copied into a fresh bitmap each frame, so RotateFlip can
                        // change the frame's size without touching the reused canvas.
                        using (Bitmap frame = new Bitmap(canvas.Width, canvas.Height))
                        {
                            ImageOverlay.CenterOverlayInPlace(frame, canvas);
                            //旋转画面以适应设备方向
                            if (width == height)
                            {
                                // Square panels map rotate 1, 2 and 3 to 270, 180 and 90 degrees,
                                // and leave 0 unrotated. Non-square panels always turn: 90 degrees
                                // for odd Rotate and 270 degrees for even.
                                if (rotate == 1)
                                {
                                    frame.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                }
                                else if (rotate == 2)
                                {
                                    frame.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                }
                                else if (rotate == 3)
                                {
                                    frame.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                }
                            }
                            else if (Rotate % 2 == 1)
                            {
                                frame.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            }
                            else
                            {
                                frame.RotateFlip(RotateFlipType.Rotate270FlipNone);
                            }
                            byte[] bmpbytes = ImageHelp.ToBytes(frame);
                            DllWrapper.DirPlayOneFrame(code + 1, bmpbytes, (uint)bmpbytes.Length, 256);
                        }
                        
                    }


                }
                catch (Exception ex)
                {
                   
                }
                
                // Same timing as Thread_Send. Any exception during a frame is caught above, so the
                // loop still reaches this step and keeps running.
                s = fpstime - (Environment.TickCount - s);
                if (s > 0)
                {
                    Thread.Sleep(s);
                }

            }

            graphics.Dispose();
            canvas.Dispose();
        }

        /// <summary>
        /// Returns the live reference, which the ImagePath setter or CloseThread may dispose later.
        /// </summary>
        public ImageFile GetNowImage()
        {
            return image;
        }

        public string GetUUID()
        {
            return DLLWrapperHelp.ToUUIDString(uuid);
        }

        public StackedGraphics.IDrawStacked GetDrawStacked()
        {
            // Maps StackedMode 0 to 6 onto the matching slot object. Any other value returns null.
            if (StackedMode == 0)
            {
                return stacked0;
            }
            else if (StackedMode == 1)
            {
                return stacked1;
            }
            else if (StackedMode == 2)
            {
                return stacked2;
            }
            else if (StackedMode == 3)
            {
                return stacked3;
            }
            else if (StackedMode == 4)
            {
                return stacked4;
            }
            else if (StackedMode == 5)
            {
                return stacked5;
            }
            else if(StackedMode == 6)
            {
                return stacked6;
            }
            return null;
        }


        /// <summary>
        /// Same mapping for an explicit mode, independent of StackedMode.
        /// </summary>
        public StackedGraphics.IDrawStacked GetDrawStacked(int mode)
        {
            if (mode == 0)
            {
                return stacked0;
            }
            else if (mode == 1)
            {
                return stacked1;
            }
            else if (mode == 2)
            {
                return stacked2;
            }
            else if (mode == 3)
            {
                return stacked3;
            }
            else if (mode == 4)
            {
                return stacked4;
            }
            else if (mode == 5)
            {
                return stacked5;
            }
            else if (mode == 6)
            {
                return stacked6;
            }
            return null;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="width">设备宽度</param>
        /// <param name="height">设备高度</param>
        public LcdConfig(int width, int height) : base(Path.Combine(defConfigPath, "LcdCongif.ini"), "lcd" + width.ToString("000") + "_" + height.ToString("000"))
        {
            this.width = width;
            this.height = height;
        }


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="uuid">设备唯一编码</param>
        /// <param name="width">设备宽度</param>
        /// <param name="height">设备高度</param>
        public LcdConfig(byte[] uuid, int width, int height) : base(Path.Combine(defConfigPath, "LcdCongif.ini"), DLLWrapperHelp.ToUUIDString(uuid))
        {
            // Copies exactly four bytes. An array shorter than four makes Array.Copy throw.
            Array.Copy(uuid, 0, this.uuid, 0, 4);
            this.width = width;
            this.height = height;
            // Reads the stored display name first. Only when none is stored does it fall back to a
            // fixed name for 480 by 480 panels, or to the UUID string for any other size.
            lcdName = ReadWriteINI.ReadIniData(section, "LcdName", "", filePath);
            if (string.IsNullOrEmpty(lcdName))
            {
                if (width == 480 && height == 480)
                {
                    lcdName = "LC series";
                }
                else
                {
                    lcdName = DLLWrapperHelp.ToUUIDString(uuid);
                }
            }
            // When no path is held, it stores the default theme from GetDefThemePath, which may
            // still be "" if no default file exists.
            if (string.IsNullOrEmpty(imagePath))
            {
                imagePath = GetDefThemePath();
            }
        }

        /// <summary>
        /// Looks for the default theme file under the size folder and returns a path relative to
        /// defThemePath. Non-square panels try width_height first, then height_width. It returns ""
        /// when neither file exists.
        /// </summary>
        string GetDefThemePath()
        {
            if (width == height)
            {
                string relativePath1 = Path.Combine(string.Format("{0}_{1}", width, height), "00000000000000000000000000000000def00.th");
                if (File.Exists(Path.Combine(defThemePath, relativePath1)))
                {
                    return relativePath1;
                }
            }
            else
            {
                string relativePath1 = Path.Combine(string.Format("{0}_{1}", width, height), "00000000000000000000000000000000def00.th");
                string relativePath2 = Path.Combine(string.Format("{0}_{1}", height, width), "00000000000000000000000000000000def00.th");

                if (File.Exists(Path.Combine(defThemePath, relativePath1)))
                {
                    return relativePath1;
                }
                else if (File.Exists(Path.Combine(defThemePath, relativePath2)))
                {
                    return relativePath2;
                }
            }
            return "";
        }

        /// <summary>
        /// 重设显示设置
        /// </summary>
        public void Reset()
        {
            // The properties are assigned through their setters, so each changed value reaches
            // Write while IsSave is true. imagePath, the seven slots and stackedMode are assigned
            // to fields directly, so they skip both Write and the video image reload.
            Rotate = 0;
            FontSize = 0;
            ForeColor = Color.White;
            Brightness = 100;
            imagePath = GetDefThemePath();
            ImageDownLoad = true;

            CpuLoad = false;
            CpuClock = false;
            GpuLoad = false;
            GpuClock = false;
            Ram = false;
            TimeDigital = false;

            BackOpacity = 1;
            DrawOpacity = 1;
            BackState = 1;
            DrawState = 1;
            Interval = 0;

            stacked0 = new DrawStacked0();
            stacked1 = new DrawStacked1();
            stacked2 = new DrawStacked2();
            stacked3 = new DrawStacked3();
            stacked4 = new DrawStacked4();
            stacked5 = new DrawStacked5();
            stacked6 = new DrawStacked6();
            stackedMode = 6;
        }

        /// <summary>
        /// Disposing only stops the worker thread and releases the current image, through
        /// CloseThread.
        /// </summary>
        public void Dispose()
        {
            CloseThread();
        }

        public void OpenThread()
        {
            try
            {
                // A second call while a worker exists does nothing. After CloseThread clears
                // thSend, a new thread can be started.
                if (thSend != null)
                {
                    return;
                }
                // Video screens load the theme and stream it. Other screens start DownTheme, which
                // blocks until StartDownTask signals.
                if (GetDeviceType() == EnumDevicetype.VideoScreen)
                {
                    image = ImageFile.LoadFile(ImagePath);
                    // Same frame-period rule as the ImagePath setter: 1000 / Fps milliseconds, or
                    // 40 ms without a file. The canvas size that Thread_Send uses is fixed at this
                    // point.
                    fpstime = image != null ? 1000 / image.Fps : 40;
                    thFlag = true;
                    thSend = new Thread(Thread_Send);
                    thSend.Start();
                }
                else
                {
                    thFlag = true;
                    thSend = new Thread(DownTheme);
                    thSend.Start();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Cleared to make UpdateTheme return before it starts, or throw at its next check during
        /// an upload. Set again once no upload is running.
        /// </summary>
        bool isDown;
        public void StartDownTask(int index)
        {
            // Waits until no upload is running (downState false), then arms isDown and wakes
            // DownTheme.
            isDown = false;
            while (true)
            {
                lock (downLock)
                {
                    if (!downState)
                    {
                        break;
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }
            }
            isDown = true;
            // resetEvent is an AutoResetEvent, so one Set releases one WaitOne. Several calls made
            // before DownTheme waits again collapse into one upload.
            resetEvent.Set(); // 发送信号
        }
        /// <summary>
        /// 终止Thread
        /// </summary>
        public void StopDownTask()
        {
            // Clearing isDown makes a running UpdateTheme abort at its next check. The loop waits
            // for that upload to finish, and isDown is set again afterwards.
            isDown = false;
            while (true)
            {
                lock (downLock)
                {
                    if (!downState)
                    {
                        break;
                    }
                    else
                    {
                        Thread.Sleep(10);

                    }
                }
            }
            isDown = true;
        }

        /// <summary>
        /// Starts unsignalled, so DownTheme blocks until the first StartDownTask or CloseThread.
        /// </summary>
        AutoResetEvent resetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Guards isDown checks, downState, and the device calls that UpdateTheme makes inside its
        /// frame loop.
        /// </summary>
        object downLock = new object(); // 锁对象
        /// <summary>
        /// 更新下载主题
        /// </summary>
        void UpdateTheme(string path)
        {
            ImageFile file = null;
            byte[] bytes;
            int attempt;
            try
            {
                lock (downLock)
                {
                    if(!isDown) return;
                    // While downState is true, StartDownTask and StopDownTask keep polling. The
                    // finally block is what clears it again.
                    downState = true;
                }
                //载入主题文件
                file = ImageFile.LoadFile(path);

                if (file == null)
                {
                    throw new Exception("无效文件");
                }
                int fps = file.Fps;

                bytes = null;
                attempt = 0;
                //尝试三次，一次错了就尝试再来
                for (attempt = 0; attempt < 3; attempt++)
                {
                    lock (downLock)
                    {
                        if (!isDown)
                        {
                            throw new Exception("外部终止");
                        }
                        //向硬件发送开始指令
                        if (1 != DllWrapper.SetVideoDownload(code + 1, (uint)file.Count, 0, (uint)fps))
                        {
                            continue;
                        }
                    }
                    int i = 0;
                    //循环每张图片
                    for (i = 0; i < file.Count; i++)
                    {
                        //发送图像数据
                        lock (downLock)
                        {
                            if (!isDown)
                            {
                                throw new Exception("外部终止");
                            }

                            //设置透明度
                            if (BackOpacity != 1)
                            {
                                using (Bitmap _image = file.GetBitmapPng(i))
                                {
                                    //设置透明度
                                    if (BackOpacity != 1)
                                    {
                                        ApplyTransparentColorFast(_image, Color.Black, 1f - BackOpacity);
                                    }
                                    //旋转画面以适应设备方向
                                    if (width == 480 && height == 480)
                                    {
                                        if (rotate == 1)
                                        {
                                            _image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                        }
                                        else if (rotate == 2)
                                        {
                                            _image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                        }
                                        else if (rotate == 3)
                                        {
                                            _image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                        }
                                    }
                                    bytes = ImageHelp.ToBytes(_image);
                                    if (1 != DllWrapper.SetDisplayVideo(code + 1, bytes, (uint)bytes.Length))
                                    {
                                        break;
                                    }
                                    // This continue, and the one in the 480 by 480 branch, skip
                                    // the 20 ms pause below. Only frames sent through the final
                                    // raw-byte branch are followed by it.
                                    continue;
                                }
                            }

                            // At full opacity, a 480 by 480 panel with rotate 0 sends the stored
                            // bytes unchanged. Rotates 1, 2 and 3 decode the frame and turn it by
                            // 270, 180 and 90 degrees.
                            if (width == 480 && height == 480)
                            {
                                if (rotate == 0)
                                {
                                    bytes = file.GetBytes(i);
                                }
                                else
                                {
                                    using (Bitmap _image = file[i])
                                    {
                                        //旋转画面以适应设备方向
                                        if (width == 480 && height == 480)
                                        {
                                            if (rotate == 1)
                                            {
                                                _image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                            }
                                            else if (rotate == 2)
                                            {
                                                _image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                            }
                                            else if (rotate == 3)
                                            {
                                                _image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                            }
                                        }
                                        bytes = ImageHelp.ToBytes(_image);
                                    }
                                }
                                //发送图像数据
                                if (1 != DllWrapper.SetDisplayVideo(code + 1, bytes, (uint)bytes.Length))
                                {
                                    break;
                                }
                                continue;
                            }

                            // Any other panel size sends the stored bytes with no rotation or
                            // opacity applied.
                            bytes = file.GetBytes(i);
                            //发送图像数据
                            if (1 != DllWrapper.SetDisplayVideo(code + 1, bytes, (uint)bytes.Length))
                            {
                                break;
                            }
                        }
                        Thread.Sleep(20);
                    }
                    // i reaches Count only when no send failed. After a break, i is smaller and
                    // the outer loop starts another attempt.
                    if (i >= file.Count)
                    {
                        lock (downLock)
                        {
                            ImageDownLoad = true;
                            DllWrapper.SetVideoOver(code + 1);
                            break;
                        }
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                return;
            }
            finally
            {
                // Runs on success, abort and failure alike. It releases the file and clears
                // downState so that pending Start or Stop calls can return.
                if (file != null)
                {
                    file.Dispose();
                }
                lock (downLock)
                {
                    downState = false;
                }
            }
        }

       

        /// <summary>
        /// True while UpdateTheme owns an upload. It is set and cleared only under downLock.
        /// </summary>
        bool downState;
        /// <summary>
        /// Upload worker for non-video screens. Each signal uploads whatever ImagePath holds at
        /// that moment. A signal received after thFlag is cleared ends the loop. On a video screen
        /// it returns at once.
        /// </summary>
        public void DownTheme()
        {
            try
            {
                if (GetDeviceType() == EnumDevicetype.VideoScreen)
                {
                    return;
                }
                while (true)
                {
                    // 线程会在此阻塞，直到收到信号
                    resetEvent.WaitOne();
                    if (!thFlag)
                    {
                        break;
                    }
                    UpdateTheme(ImagePath);
                }

            }
            catch (Exception ex)
            {
            }
        }

        public void CloseThread()
        {
            try
            {
                if (thFlag)
                {
                    thFlag = false;
                }
                if (thSend != null)
                {
                    // Order matters. thFlag is cleared first so both loops see it. StopDownTask
                    // then makes a running UpdateTheme abort at its next isDown check and waits
                    // until downState drops. The Set wakes DownTheme, which finds thFlag false and
                    // leaves, so Join can return.
                    StopDownTask();
                    resetEvent.Set(); // 发送信号
                    thSend.Join();
                    thSend = null;
                }
                // After Join no worker thread is running, and lockObj still keeps any ImagePath
                // setter call from racing this disposal.
                lock (lockObj)
                {
                    if (image != null)
                    {
                        image.Dispose();
                        image = null;
                    }
                }
                
            }
            catch (Exception ex)
            {
               
            }
        }

        /// <summary>
        /// 判断 0视频 1按键
        /// </summary>
        /// <returns></returns>
        public int GetDeviceType()
        {
            // Bit 0 of the first UUID byte picks the path. 0 streams live frames through
            // Thread_Send; 1 uploads the theme to device memory through DownTheme. OpenThread,
            // DownTheme and the ImagePath setter all branch on this value.
            return uuid[0] & 1;
        }

        /// <summary>
        /// Loop condition for Thread_Send, Thread_SendGdi and DownTheme. OpenThread sets it and
        /// CloseThread clears it.
        /// </summary>
        bool thFlag;
        /// <summary>
        /// Non-null while a worker thread exists. OpenThread and CloseThread both test it.
        /// </summary>
        Thread thSend;
        /// <summary>
        /// Next background frame for Thread_Send. It is reset to 0 whenever the image is replaced.
        /// </summary>
        int playIndex;

        /// <summary>
        /// Keeps a queue of converted frames ahead of Thread_SendGdi. One thread-pool batch at a
        /// time tops the queue up to MaxBufferCount, reading frames in order and wrapping at the
        /// end of the file. GetNextImage starts a batch when the queue falls below MinBufferCount
        /// and hands ownership of each dequeued bitmap to its caller.
        /// </summary>
        class ImageConverterManager : IDisposable
        {
            /// <summary>
            /// Takes ownership of one decoded frame, converts it on the thread pool and disposes
            /// the source afterwards. State turns true even when conversion fails, and
            /// ConversionBitmap then stays null.
            /// </summary>
            class BitmapToPng
            {
                Bitmap bmp;
                public bool State { get; private set; }
                public Bitmap ConversionBitmap { get; private set; }

                public BitmapToPng(Bitmap bmp)
                {
                    this.bmp = bmp;
                }
                public void Conversion()
                {
                    ThreadPool.QueueUserWorkItem(_Conversion, null);
                }
                void _Conversion(object state)
                {
                    try
                    {
                        ConversionBitmap = ConvertJpegToPng(bmp);
                    }
                    catch
                    {

                    }
                    State = true;
                    bmp.Dispose();
                }

                /// <summary>
                /// Redraws the frame at the same size into a new 32-bit ARGB bitmap held in memory.
                /// It returns null if creating or drawing fails.
                /// </summary>
                private static Bitmap ConvertJpegToPng(Bitmap jpegImage)
                {
                    try
                    {
                        Bitmap pngImage = new Bitmap(jpegImage.Width, jpegImage.Height, PixelFormat.Format32bppArgb);

                        using (Graphics gp2 = Graphics.FromImage(pngImage))
                        { gp2.DrawImage(jpegImage, 0, 0, jpegImage.Width, jpegImage.Height); }

                        return pngImage;
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
            private readonly ImageFile _imageFile;
            private int _currentIndex;
            /// <summary>
            /// Dispose sets this to -1 so that no queue length falls below it, which stops
            /// GetNextImage from starting new batches.
            /// </summary>
            public int MinBufferCount { get; set; } = 10; // 最小缓冲区（任务不足就启动线程补充）
            /// <summary>
            /// Counts running batches. The checks under _workerLock keep it at 0 or 1.
            /// </summary>
            int conversionFlag;
            public int MaxBufferCount { get; set; } = 20; // 最大缓冲区
            readonly object _workerLock = new object();
            Queue<Bitmap> queue = new Queue<Bitmap>();
            readonly object queueLock = new object();

            public ImageConverterManager(ImageFile imageFile)
            {
                _imageFile = imageFile;
                _currentIndex = 0;
            }


            /// <summary>
            /// The worker repeats the conversionFlag check, so two queued workers never fill the
            /// queue at the same time.
            /// </summary>
            void StartConversionTasks(object obj)
            {
                lock (_workerLock)
                {
                    if (conversionFlag > 0)
                    {
                        return;
                    }
                    conversionFlag++;
                }
                try
                {
                    int tasksNeeded;
                    lock (queueLock)
                    {
                        // Fills only the gap: a queue of 7 with MaxBufferCount 20 requests 13
                        // frames. A full queue requests none.
                        tasksNeeded = MaxBufferCount - queue.Count;
                    }

                    Bitmap bmp = null;
                    BitmapToPng btp = null;
                    List<BitmapToPng> bitmapToPngList = new List<BitmapToPng>();
                    for (int i = 0; i < tasksNeeded; i++)
                    {

                        // Frames are read in file order, and _currentIndex wraps to 0 after the
                        // last one, so playback loops.
                        bmp = _imageFile.GetBitmap(_currentIndex);

                        _currentIndex++;
                        if (_currentIndex >= _imageFile.Count)
                        {
                            _currentIndex = 0;
                        }
                        if (bmp != null)
                        {
                            btp = new BitmapToPng(bmp);
                            btp.Conversion();
                            bitmapToPngList.Add(btp);
                        }
                    }
                    // Waits for the conversions in list order, polling every 10 ms, and the i--
                    // retries the same entry. The queue therefore keeps frame order even though
                    // conversions finish in any order. Failed conversions are dropped.
                    for (int i = 0; i < bitmapToPngList.Count; i++)
                    {
                        if (bitmapToPngList[i].State)
                        {
                            lock (queueLock)
                            {
                                if (bitmapToPngList[i].ConversionBitmap != null)
                                {
                                    queue.Enqueue(bitmapToPngList[i].ConversionBitmap);
                                }
                            }
                        }
                        else
                        {
                            i--;
                            Thread.Sleep(10);
                        }
                    }
                    bitmapToPngList.Clear();
                }
                catch
                {
                }
                lock (_workerLock)
                {
                    conversionFlag--;
                }
            }

            /// <summary>
            /// Queues the batch worker on the thread pool unless one is already counted as running.
            /// </summary>
            public void StartConversionTasks()
            {
                lock (_workerLock)
                {
                    if (conversionFlag > 0)
                    {
                        return;
                    }
                    ThreadPool.QueueUserWorkItem(StartConversionTasks);
                }
            }

            // 获取下一张PNG格式图片
            public Bitmap GetNextImage()
            {
                lock (queueLock)
                {
                    if (queue.Count < MinBufferCount)
                    {
                        StartConversionTasks();
                    }
                }
                while (true)
                {
                    lock (queueLock)
                    {
                        if (queue.Count > 0)
                        {
                            return queue.Dequeue();
                        }
                    }
                }

            }

            /// <summary>
            /// Stops new refills, waits until any running batch has finished, then disposes the
            /// bitmaps left in the queue. The ImageFile passed to the constructor is not disposed
            /// here.
            /// </summary>
            public void Dispose()
            {
                MinBufferCount = -1;

                while (true)
                {
                    lock (_workerLock)
                    {
                        if (conversionFlag == 0)
                        {
                            break;
                        }
                    }
                }
                lock (queueLock)
                {
                    foreach (var bmp in queue)
                    {
                        bmp.Dispose();
                    }
                    queue.Clear();
                }
            }
        }
    }
}
