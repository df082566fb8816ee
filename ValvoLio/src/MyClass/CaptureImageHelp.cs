using DeviceHelp.Image;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace ValvoLio.MyClass
{
    /// <summary>
    /// 截取帧队列: each instance holds one frame. Start draws it into imageRect on a CanvasSize
    /// canvas, cuts captureRects[k] out of the canvas and adds that crop to imageFileWrites[k].
    /// </summary>
    public class CaptureImageHelp : IDisposable
    {
        #region 静态

        /// <summary>
        /// 画布大小
        /// </summary>
        public static SizeF CanvasSize;

        /// <summary>
        /// Where the frame is drawn on the canvas.
        /// </summary>
        public static RectangleF imageRect;

        /// <summary>
        /// 截取区域, one per writer of the same index.
        /// </summary>
        public static RectangleF[] captureRects;

        public static ImageFile.ImageFileWrite[] imageFileWrites;

        /// <summary>
        /// False once a writer has refused a frame (it is full); Clear sets it back.
        /// </summary>
        public static bool IsAdd { get; private set; } = true;

        static Queue<CaptureImageHelp> queue = new Queue<CaptureImageHelp>();

        /// <summary>
        /// Keeps Clear from releasing the writers while Start writes to them.
        /// </summary>
        static object writeLock = new object();

        public static void Add(CaptureImageHelp capture)
        {
            lock (queue)
            {
                queue.Enqueue(capture);
            }
        }

        /// <summary>
        /// 下一帧, null when the queue is empty.
        /// </summary>
        public static CaptureImageHelp GetNext()
        {
            lock (queue)
            {
                return queue.Count > 0 ? queue.Dequeue() : null;
            }
        }

        /// <summary>
        /// Drops the queued frames and disposes the writers.
        /// </summary>
        public static void Clear()
        {
            lock (writeLock)
            {
                lock (queue)
                {
                    while (queue.Count > 0)
                    {
                        queue.Dequeue().Dispose();
                    }
                }
                if (imageFileWrites != null)
                {
                    foreach (var item in imageFileWrites)
                    {
                        item.Dispose();
                    }
                    imageFileWrites = null;
                }
                IsAdd = true;
            }
        }

        #endregion

        Bitmap bitmap;

        /// <summary>
        /// Keeps a copy: callers dispose or reuse their bitmap.
        /// </summary>
        public CaptureImageHelp(Bitmap bmp)
        {
            bitmap = new Bitmap(bmp);
        }

        public void Start()
        {
            lock (writeLock)
            {
                if (imageFileWrites == null || captureRects == null)
                {
                    return;
                }
                using (Bitmap canvas = new Bitmap((int)CanvasSize.Width, (int)CanvasSize.Height, PixelFormat.Format24bppRgb))
                {
                    using (Graphics g = Graphics.FromImage(canvas))
                    {
                        g.Clear(Color.Black);
                        g.DrawImage(bitmap, imageRect);
                    }
                    for (int k = 0; k < imageFileWrites.Length && k < captureRects.Length; k++)
                    {
                        var write = imageFileWrites[k];
                        using (Bitmap crop = new Bitmap(write.Width, write.Height, PixelFormat.Format24bppRgb))
                        {
                            using (Graphics g = Graphics.FromImage(crop))
                            {
                                g.Clear(Color.Black);
                                g.DrawImage(canvas, new RectangleF(0, 0, crop.Width, crop.Height), captureRects[k], GraphicsUnit.Pixel);
                            }
                            if (!write.AddImage(crop))
                            {
                                IsAdd = false;
                            }
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            if (bitmap != null)
            {
                bitmap.Dispose();
                bitmap = null;
            }
        }
    }
}
