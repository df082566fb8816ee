/*
 * A WPF user control that shows a still image, an animated GIF or a video inside a panel, lets the
 * user pan it by dragging and zoom it with the wheel, and captures what is shown. LoadFile stops
 * the previous media, chooses a path by file extension, records the source pixel size in
 * mediaSize, then fits and centres the image by setting its Width, Height and Margin. A
 * DispatcherTimer started in the constructor draws VLC's current frame into the image, but only
 * while fileType is video. Pan and zoom change only the image's size and Margin, and the capture
 * methods read those back to map the visible panel onto source pixels. Stop resets fileType to
 * none, which turns off frame drawing and dragging.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using RectangleF = System.Drawing.RectangleF;
using ValvoLio.MyClass;

namespace ValvoLio.Controls.MyControls
{
    /// <summary>
    /// 捕获桢图
    /// </summary>
    public partial class CaptureFrameControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set by a left press only when media is loaded and cleared on release; Border_MouseMove
        /// moves the image only while this is true and the button is still down.
        /// </summary>
        private bool isDragging = false; // 标志变量，用于跟踪拖动操作
        /// <summary>
        /// Pointer position relative to the image at the last press, the reference point for drag
        /// offsets.
        /// </summary>
        private Point mouseOffset; // 用于记录鼠标按下时相对于控件的偏移量

        /// <summary>
        /// Source size in pixels of the loaded media, used for the initial fit, the zoom limits and
        /// the capture mapping.
        /// </summary>
        private SizeF mediaSize;
        private VLCPlayHelp vlc;
        private DispatcherTimer timerPlay;
        public enum FileType
        {
            none,
            video,
            picture,
            gif
        }
        /// <summary>
        /// Hours appear only when the span has a nonzero Hours part: 75 seconds gives "01:15" and
        /// 3725 seconds gives "01:02:05". Hours is the 0 to 23 component, so whole days are not
        /// shown.
        /// </summary>
        public static string TimeSpanToString(TimeSpan span)
        {
            try
            {
                if (span.Hours > 0)
                {
                    return string.Format("{0:D2}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds);
                }
                return string.Format("{0:D2}:{1:D2}", span.Minutes, span.Seconds);
            }
            catch (Exception)
            {
                return "00:00";
            }
        }
        #region 属性

        /// <summary>
        /// LoadFile sets this on failure, and it holds a generic message in place of the exception
        /// it caught.
        /// </summary>
        public Exception LastError { get; set; }
        /// <summary>
        /// Set only after a load succeeds; CaptureFrameBitmap reloads still images from this path.
        /// </summary>
        public string filePath { get; private set; } = "";
        /// <summary>
        /// 当前是否暂停
        /// </summary>
        public bool IsPaused
        {
            get
            {
                // True whenever VLC is not playing, which includes the case where no video is
                // loaded.
                return !this.vlc.mediaPlay.IsPlaying;
            }
        }
        public FileType fileType { get; set; }

        #endregion
        #region 构造函数

        public CaptureFrameControl()
        {
            InitializeComponent();
            vlc = new VLCPlayHelp();
            this.timerPlay = new DispatcherTimer();
            // 1/24 second is about 41.7 ms, so frames are pulled at roughly 24 per second whatever
            // the video's own rate.
            this.timerPlay.Interval = TimeSpan.FromSeconds(1f / 24);
            this.timerPlay.Tick += (sender, e) =>
            {
                try
                {
                    if (this.fileType == FileType.video)
                    {
                        // When the helper reports that one pass has finished, the same media is
                        // started again, so videos loop.
                        if (vlc.PlayOnceComplete)
                        {
                            vlc.PlayOnceComplete = false;
                            vlc.mediaPlay.Play(vlc.mediaPlay.Media);
                        }
                        // A null bitmap means no frame is ready yet. The using disposes each frame
                        // after it is drawn.
                        using (Bitmap bitmap = vlc.GetBitmap())
                        {
                            if (bitmap == null)
                            {
                                return;
                            }
                            GlobalObject.DrawImage(this.image, bitmap);
                        }
                    }
                }
                catch (Exception)
                {
                }
            };
            // The timer runs for the life of the control and does nothing unless a video is
            // loaded.
            this.timerPlay.Start();
        }
        #endregion
        #region 成员方法


        /// <summary>
        /// 加载一个文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public async Task<bool> LoadFile(string filePath)
        {
            try
            {
                // The extension is lowercased and its dot removed, so "Photo.JPG" becomes "jpg".
                // Only bmp, png, jpg, gif, mov and mp4 are accepted.
                string ext = System.IO.Path.GetExtension(filePath).ToLower().TrimStart(new char[] { '.' });
                // Stopping first clears the previous GIF animation and video and sets fileType to
                // none, which it stays if this load fails.
                this.Stop();
                if (ext == "bmp" || ext == "png" || ext == "jpg")
                {
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(filePath);
                    // OnLoad reads the whole image into memory when EndInit runs.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    this.image.Source = bitmap;
                    this.mediaSize = new SizeF(bitmap.PixelWidth, bitmap.PixelHeight);
                    this.fileType = FileType.picture;
                }
                else if (ext == "gif")
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = new Uri(filePath);
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.EndInit();
                    this.mediaSize = new SizeF(image.PixelWidth, image.PixelHeight);
                    this.image.Source = image;
                    WpfAnimatedGif.ImageBehavior.SetAnimatedSource(this.image, image);
                    WpfAnimatedGif.ImageBehavior.SetRepeatBehavior(this.image, System.Windows.Media.Animation.RepeatBehavior.Forever);
                    this.fileType = FileType.gif;
                }
                else if (ext == "mov" || ext == "mp4")
                {
                    // A false result is turned into an exception so that the catch block handles
                    // it like any other failure.
                    if (!vlc.Play(filePath, false, 500))
                    {
                        throw new Exception("无效文件");
                    }
                    this.mediaSize = new SizeF(vlc.Width, vlc.Height);
                    this.fileType = FileType.video;
                }
                else
                {
                    throw new Exception("无效的文件");
                }

                this.filePath = filePath;
                // Fit inside the control with the aspect ratio kept. For an 800x600 control and
                // 1920x1080 media, scale = min(0.417, 0.556) = 0.417, giving 800x450 with left 0
                // and top 75. If the control has no size yet, scale is 0 and the image gets zero
                // size.
                double scale = Math.Min(this.ActualWidth / this.mediaSize.Width, this.ActualHeight / this.mediaSize.Height);
                double width = this.mediaSize.Width * scale;
                double height = this.mediaSize.Height * scale;
                double left = (this.ActualWidth - width) / 2;
                // Margins are equal on opposite sides so the image stays centred; drag and zoom
                // keep changing them in pairs.
                double right = left;
                double top = (this.ActualHeight - height) / 2;
                double bottom = top;

                this.image.Width = width;
                this.image.Height = height;
                this.image.Margin = new Thickness(left, top, right, bottom);
                return true;
            }
            catch (Exception)
            {
                // Every failure, an unsupported extension included, leaves the control stopped
                // with no media and returns false.
                this.Stop();
                this.LastError = new Exception("文件打开失败");
                return false;
            }
        }

        /// <summary>
        /// 捕获一帧图片
        /// </summary>
        /// <returns></returns>
        public RenderTargetBitmap CaptureFrame()
        {
            try
            {
                int width = (int)panel.ActualWidth;
                int height = (int)panel.ActualHeight;

                if (height > 0 && width > 0)
                {
                    RenderTargetBitmap renderBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                    renderBitmap.Render(panel);

                    return renderBitmap;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 捕获当前媒体区的图片
        /// </summary>
        /// <returns></returns>
        public Bitmap CaptureFrameBitmap()
        {
            try
            {
                if (fileType == FileType.video)
                {
                    return this.vlc.GetBitmap();
                }
                if (fileType == FileType.picture || fileType == FileType.gif)
                {
                    return DeviceHelp.Image.ImageHelp.LoadImg(this.filePath, 0, 0);
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }

        }
        public Bitmap CaptureFrameBitmap(float scale)
        {
            try
            {
                scale = 1;
                float left, top, height, width;
                float scaleX;
                // Source pixels per displayed pixel, taken from the width only and used for both
                // axes; this works because the fit and the zoom steps keep the aspect ratio. A
                // 1920-wide source shown 800 wide gives 2.4.
                scaleX = (float)(this.mediaSize.Width / this.image.ActualWidth / scale);
                // The panel's origin in source pixels: a top margin of 75 at a ratio of 2.4 puts
                // the rectangle's top at -180, and an 800x600 panel covers 1920x1440 source
                // pixels.
                left = -(float)(this.image.Margin.Left / scale * scaleX);
                top = -(float)(this.image.Margin.Top / scale * scaleX);

                height = (float)(this.panel.ActualHeight * scaleX);
                width = (float)(this.panel.ActualWidth * scaleX);

                // If no frame is available, the method returns null. The returned bitmap belongs
                // to the caller.
                using (Bitmap bitmap = this.CaptureFrameBitmap())
                {
                    if (bitmap == null) return null;
                    // The output has the panel's pixel size, and it is cleared to black before the
                    // visible part of the source is drawn into it.
                    Bitmap vRet = new Bitmap((int)(panel.ActualWidth / scale), (int)(panel.ActualHeight / scale));
                    using (Graphics g = Graphics.FromImage(vRet))
                    {
                        g.Clear(System.Drawing.Color.Black);
                        g.DrawImage(bitmap, new System.Drawing.RectangleF(0f, 0f, vRet.Width, vRet.Height), new System.Drawing.RectangleF(left, top, width, height), GraphicsUnit.Pixel);
                    }
                    return vRet;
                }
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// 获取选取的区域
        /// </summary>
        /// <returns></returns>
        public RectangleF GetCaptureRect()
        {
            float left, top, height, width;
            float scaleX;
            scaleX = (float)(this.mediaSize.Width / this.image.ActualWidth);
            left = -(float)(this.image.Margin.Left * scaleX);
            top = -(float)(this.image.Margin.Top * scaleX);

            height = (float)(this.panel.ActualHeight * scaleX);
            width = (float)(this.panel.ActualWidth * scaleX);
            return new RectangleF(left, top, width, height);
        }
        /// <summary>
        /// Unlike the overload without a scale, this returns the image's own bounds in panel units
        /// divided by scale, not source pixels.
        /// </summary>
        public RectangleF GetCaptureRect(float scale)
        {
            float left = (float)(this.image.Margin.Left / scale);
            float top = (float)(this.image.Margin.Top / scale);
            float width;
            float height = (float)(this.image.ActualHeight / scale);
            width = (float)(this.image.ActualWidth / scale);
            return new RectangleF(left, top, width, height);
        }

        #endregion

        #region 业务逻辑

        /// <summary>
        /// Clips the border to a rounded rectangle, using the top-left radius for every corner, so
        /// a zoomed or dragged image does not draw outside it.
        /// </summary>
        private void Border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                Border temp = sender as Border;
                if (temp.ActualWidth > 0 && temp.ActualHeight > 0)
                {
                    Rect rect = new Rect(0, 0, temp.ActualWidth, temp.ActualHeight);
                    temp.Clip = new RectangleGeometry() { Rect = rect, RadiusX = temp.CornerRadius.TopLeft, RadiusY = temp.CornerRadius.TopLeft };
                }
            }
            catch (Exception)
            {
            }
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.isDragging)
                {
                    this.isDragging = false; // 结束拖动操作
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The position is measured against the image, which moves with every step, so its
        /// difference from the press point is the movement since the last step. The offset is added
        /// to left and top and taken from right and bottom, so the image shifts and keeps its size.
        /// </summary>
        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (this.isDragging && e.LeftButton == MouseButtonState.Pressed)
                {
                    Point currentMousePosition = e.GetPosition(this.image);
                    double offsetX = currentMousePosition.X - this.mouseOffset.X;
                    double offsetY = currentMousePosition.Y - this.mouseOffset.Y;

                    double left = this.image.Margin.Left + offsetX;
                    double top = this.image.Margin.Top + offsetY;
                    double right = this.image.Margin.Right - offsetX;
                    double bottom = this.image.Margin.Bottom - offsetY;
                    this.image.Margin = new Thickness(left, top, right, bottom);
                }
            }
            catch (Exception)
            {
            }
        }
        //按下鼠标
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // With no media loaded there is nothing to drag, so a press does not start a drag.
                if (this.fileType == FileType.none)
                {
                    return;
                }
                this.isDragging = true; // 开始拖动操作
                this.mouseOffset = e.GetPosition(this.image);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the sign of the wheel delta is used, so each wheel event is one zoom step.
        /// </summary>
        private void Border_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            SetScale(e.Delta);
        }
        /// <summary>
        /// Each step changes the displayed size by 10% of its current value and splits the change
        /// across opposite margins to keep the centre. For example, 800x450 grows to 880x495 while
        /// each side margin shrinks by 40 and top and bottom by 22.5. Zooming out stops before 20%
        /// of the source size and zooming in stops before 200%.
        /// </summary>
        public void SetScale(int delta)
        {
            try
            {
                if (this.image == null)
                {
                    return;
                }
                double scaleW = this.image.ActualWidth * 0.1;
                double scaleH = this.image.ActualHeight * 0.1;
                double temW, temH;
                double left, top, right, bottom;
                left = this.image.Margin.Left;
                top = this.image.Margin.Top;
                right = this.image.Margin.Right;
                bottom = this.image.Margin.Bottom;
                if (delta < 0)
                {
                    temW = this.image.ActualWidth - scaleW;
                    temH = this.image.ActualHeight - scaleH;
                    if (temW <= this.mediaSize.Width * 0.2 || temH <= this.mediaSize.Height * 0.2)
                    {
                        return;
                    }
                    scaleW /= 2;
                    scaleH /= 2;
                    left += scaleW;
                    right += scaleW;
                    top += scaleH;
                    bottom += scaleH;
                }
                else
                {
                    temW = this.image.ActualWidth + scaleW;
                    temH = this.image.ActualHeight + scaleH;

                    if (temW >= this.mediaSize.Width * 2 || temH >= this.mediaSize.Height * 2)
                    {
                        return;
                    }
                    scaleW /= 2;
                    scaleH /= 2;
                    left -= scaleW;
                    right -= scaleW;
                    top -= scaleH;
                    bottom -= scaleH;
                }
                this.image.Width = temW;
                this.image.Height = temH;
                this.image.Margin = new Thickness(left, top, right, bottom);

            }
            catch (Exception)
            {
            }
        }
        #region 媒体相关
        /// <summary>
        /// Media.Duration is in milliseconds and is returned in seconds. If it cannot be read, for
        /// example with no media, 100 is returned.
        /// </summary>
        public double GetVideoDuration()
        {
            try
            {
                return this.vlc.mediaPlay.Media.Duration / 1000f;

            }
            catch (Exception)
            {
                return 100;
            }
        }
        public string GetVideoDurationString()
        {
            try
            {
                if (this.fileType != FileType.video)
                {
                    return "00:00";
                }
                return TimeSpanToString(TimeSpan.FromSeconds(GetVideoDuration()));
            }
            catch (Exception)
            {
                return "00:00";
            }
        }
        /// <summary>
        /// Seconds are converted to VLC milliseconds, so 12.5 becomes 12500.
        /// </summary>
        public void SetVideoPosition(double value)
        {
            try
            {
                vlc.mediaPlay.Time = (long)(value * 1000);
            }
            catch (Exception)
            {
            }
        }
        public double GetVideoPosition()
        {
            try
            {
                return this.vlc.mediaPlay.Time / 1000f;

            }
            catch (Exception)
            {
                return 0;
            }
        }
        public string GetVideoPositionString()
        {
            try
            {
                if (this.fileType != FileType.video)
                {
                    return "00:00";
                }
                return TimeSpanToString(TimeSpan.FromSeconds(GetVideoPosition()));
            }
            catch (Exception)
            {
                return "00:00";
            }
        }
        /// <summary>
        /// Does nothing unless a video is loaded and not already playing.
        /// </summary>
        public void Play()
        {
            try
            {
                if (this.fileType != FileType.video)
                {
                    return;
                }
                if (!this.vlc.mediaPlay.IsPlaying)
                {
                    this.vlc.Play();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// fileType is reset before VLC is stopped, so the timer stops drawing even if the VLC call
        /// throws. LoadFile calls this before every load.
        /// </summary>
        public void Stop()
        {
            try
            {
                this.fileType = FileType.none;
                this.vlc.Stop();
                if (this.image != null)
                {
                    WpfAnimatedGif.ImageBehavior.SetAnimatedSource(this.image, null);
                    this.image.Source = null;
                }
            }
            catch (Exception)
            {
            }
        }
        public void Pause()
        {
            try
            {
                if (this.vlc.mediaPlay.IsPlaying)
                {
                    this.vlc.Pause();
                }
            }
            catch (Exception)
            {
            }
        }


        #endregion

        #endregion
 
    }
}
