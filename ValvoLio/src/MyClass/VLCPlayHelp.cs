/*
 * Wraps a LibVLC player that decodes video into an in-memory GDI+ bitmap instead of a window. A
 * Play overload parses the file and sets Width and Height. OnPlaying then creates a 32-bit bitmap
 * of that size and registers Lock, Unlock and Display, so VLC writes each frame straight into the
 * bitmap's locked pixels. GetBitmap hands out clones for snapshots, and OnStopped frees the
 * bitmap. _frameLock guards the bitmap and lock flag between VLC's callbacks and callers.
 */
using LibVLCSharp.Shared;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace ValvoLio.MyClass
{
    public class VLCPlayHelp : IDisposable
    {
        // 视频参数
        public uint Width = 1920, Height = 1080;

        // 持有的比特图对象与锁对象
        private readonly object _frameLock = new object();
        private LibVLC _libVLC;
        private MediaPlayer _mediaPlayer;
        /// <summary>
        /// The frame target; created in OnPlaying, released in OnStopped, and read or written only
        /// under _frameLock.
        /// </summary>
        private Bitmap _frameBitmap;
        public Action<Object> DisplayClick;
        /// <summary>
        /// Set when the media ends; reset by every Play overload.
        /// </summary>
        public bool PlayOnceComplete { get; set; }

        /// <summary>
        /// Duration read from the parsed media; only the autoPlay overload of Play sets it.
        /// </summary>
        public long videoDuration;

        public bool _isLoop = false;
        /// <summary>
        /// When set, Display pauses on the first frame rendered, leaving that frame in the bitmap.
        /// </summary>
        private bool pauseOnFirstFrame;
        public bool IsLoop
        {
            get
            {
                return _isLoop;
            }
            set
            {
                _isLoop = value;
            }
        }

        public MediaPlayer mediaPlay
        {
            get { return _mediaPlayer; }
        }

        public VLCPlayHelp()
        {
            // Loads the native VLC libraries; it must run before the LibVLC instance is created.
            Core.Initialize();

            _libVLC = new LibVLC();
            _mediaPlayer = new MediaPlayer(_libVLC);
            _mediaPlayer.Playing += OnPlaying; // 表示正在渲染中
            _mediaPlayer.Stopped += OnStopped; // 表示停止了渲染
            // Playback is muted.
            _mediaPlayer.Volume = 0;
            _mediaPlayer.EndReached += MediaPlayer_EndReached;
        }

        public void Dispose()
        {
            try
            {
                Stop();
                _mediaPlayer.Dispose();
                _libVLC.Dispose();
            }
            catch { }
        }



        private void MediaPlayer_EndReached(object sender, EventArgs e)
        {
            try
            {
                PlayOnceComplete = true;
            }
            catch { }
        }


        public void Play()
        {
            try
            {
                PlayOnceComplete = false;
                _mediaPlayer.Play();
            }
            catch { }
        }

        /// <summary>
        /// Parses the file, waits up to delay ms for parsing to finish, and takes its size and
        /// duration from a video track. Returns false when no tracks are found or the track found
        /// is not video. With autoPlay false, playback stops on the first frame.
        /// </summary>
        public bool Play(String fileName, bool autoPlay, int delay = 500)
        {
           
            PlayOnceComplete = false;
            using var media = new Media(_libVLC, fileName);
            media.Parse(MediaParseOptions.ParseNetwork, -1);
            // Sleeps in 20 ms steps until parsing ends: with delay 500, at most 25 sleeps.
            for (int i = delay, t = 0; !media.IsParsed && t < i; t = t + 20)
            {
                Thread.Sleep(20);
            }
            if (media.Tracks.Length == 0)
            {
                return false;
            }
            var track = media.Tracks.FirstOrDefault(t => t.TrackType == TrackType.Video);
            if (track.TrackType == TrackType.Video)
            {
                Width = track.Data.Video.Width;
                Height = track.Data.Video.Height;
                videoDuration = media.Duration;
                // A zero track size falls back to 1920x1080, so the bitmap and frame format are
                // never zero-sized.
                if (Width == 0)
                {
                    Width = 1920;
                }
                if (Height == 0)
                {
                    Height = 1080;
                }
                pauseOnFirstFrame = !autoPlay;
                _mediaPlayer.Play(media);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as the other overload, but the frames are rendered at the caller's width and height
        /// instead of the track's size. It waits up to about 100 ms by the tick count for tracks to
        /// appear, and sets no duration or first-frame pause.
        /// </summary>
        public bool Play(String fileName, int width, int height)
        {
            PlayOnceComplete = false;
            using var media = new Media(_libVLC, fileName);
            media.Parse(MediaParseOptions.ParseNetwork, -1);

            for (int i = 100, t = Environment.TickCount; (Environment.TickCount - t) <= i && media.Tracks.Length == 0;)
            {
                Thread.Sleep(10);
            }
            if (media.Tracks.Length == 0)
            {
                return false;
            }
            var track = media.Tracks.FirstOrDefault(t => t.TrackType == TrackType.Video);
            if (track.TrackType == TrackType.Video)
            {
                Width = (uint)width;
                Height = (uint)height;
                _mediaPlayer.Play(media);
                return true;
            }
            return false;
        }

        public void Stop()
        {
            try
            {
                _mediaPlayer.Stop();
            }
            catch { }
        }
        public void Pause()
        {
            try
            {
                _mediaPlayer.Pause();
            }
            catch { }
        }
        /// <summary>
        /// Runs under _frameLock: any pending bit lock is released before the bitmap is disposed,
        /// so a later Playing starts with a new one.
        /// </summary>
        private void OnStopped(object sender, EventArgs e)
        {
            lock (_frameLock)
            {
                if (_frameBitmap != null)
                {
                    if (isLock)
                    {
                        //已经异步锁定（需异步回调解锁）
                        _frameBitmap.UnlockBits(new BitmapData());
                        isLock = false;  
                    }
                    _frameBitmap.Dispose();
                    _frameBitmap = null;
                }
            }
        }
        /// <summary>
        /// Runs on every Playing event, including a resume after a pause. The output format is RV32
        /// with a row pitch of Width * 4 bytes, matching the bitmap's 32-bit pixels: 1920 wide
        /// gives 7680 bytes per row.
        /// </summary>
        private void OnPlaying(object sender, EventArgs e)
        {
            lock (_frameLock)
            {
                // Resuming after a pause raises Playing again: a bitmap of the same size is kept,
                // as VLC may still be decoding into it.
                if (_frameBitmap != null && (_frameBitmap.Width != Width || _frameBitmap.Height != Height))
                {
                    _frameBitmap.Dispose();
                    _frameBitmap = null;
                }

                // 根据视频参数创建比特图
                if (_frameBitmap == null)
                {
                    _frameBitmap = new Bitmap((int)Width, (int)Height, PixelFormat.Format32bppRgb);
                }
            }

            // 设置视频格式：RV32表示从视频帧到渲染时所使用的颜色格式
            _mediaPlayer.SetVideoFormat("RV32", Width, Height, Width * 4);

            // 设置相关回调：Lock(绑定新一帧数据), Unlock(解除绑定), Display(渲染) 
            _mediaPlayer.SetVideoCallbacks(Lock, Unlock, Display);
        }

        bool isLock = false;
        /// <summary>
        /// Called by VLC before decoding a frame: the whole bitmap is locked for writing and its
        /// first pixel address is written into planes. The bitmap stays locked until Unlock or
        /// OnStopped releases it.
        /// </summary>
        private IntPtr Lock(IntPtr opaque, IntPtr planes)
        {
            lock (_frameLock)
            {
                // 对比特图进行独占锁定
                var data = _frameBitmap.LockBits(
                    new Rectangle(0, 0, _frameBitmap.Width, _frameBitmap.Height),
                    ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);

                // 写入视频像素地址的指针
                Marshal.WriteIntPtr(planes, data.Scan0);
                isLock = true;
            }
            // This value is passed back to Unlock and Display as the picture argument; neither
            // uses it.
            return IntPtr.Zero;
        }

        /// <summary>
        /// 异步解锁
        /// </summary> 
        private void Unlock(IntPtr opaque, IntPtr picture, IntPtr planes)
        {
            // Releases the bitmap only if Lock locked it; the isLock flag keeps a second unlock
            // from reaching GDI+.
            lock (_frameLock)
            {
                // 释放独占锁定
                if (_frameBitmap != null && isLock)
                {
                    _frameBitmap.UnlockBits(new BitmapData());
                    isLock = false;
                }
            }
        }
        /// <summary>
        /// The only rendering step is the one-time pause for a file opened without autoPlay.
        /// </summary>
        private void Display(IntPtr opaque, IntPtr picture)
        {
            if (pauseOnFirstFrame)
            {
                pauseOnFirstFrame = false;
                mediaPlay.Pause();
            }
        }

        /// <summary>
        /// Returns a clone of the current frame taken under _frameLock, so it does not overlap a
        /// VLC write. Returns null when no bitmap exists or cloning throws.
        /// </summary>
        public Bitmap GetBitmap()
        {
            lock (_frameLock)
            {
                try
                {
                    if (_frameBitmap != null)
                    {
                       return (Bitmap)_frameBitmap.Clone();
                    }
                    return null; 
                }
                catch
                {
                    return null; 
                } 
            }
        }
    }
}
