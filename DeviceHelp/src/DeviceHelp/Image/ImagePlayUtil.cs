/*
 * Plays an ImageFile by handing its frames, one encoded stream at a time, to the PlayFrame
 * callback from a background thread started in the constructor. Each pass of the loop takes
 * _lockObj, picks the frame, advances playIndex and wraps it to 0 past the end. It then calls the
 * callback outside the lock, disposes the stream and sleeps thDelay milliseconds. Setting image
 * swaps the source under the same lock, disposes the previous ImageFile and derives the delay from
 * its Fps; Play and Pause only toggle IsPlay.
 */
using System;
using System.Linq;
using System.Threading;
using System.Drawing;
using System.IO;

namespace DeviceHelp.Image
{
    public class ImagePlayUtil : IDisposable
    {
      

        /// <summary>
        /// 获得即将要播放的桢
        /// </summary>
        /// <param name="stream"></param>
        public delegate void VideoPlayFrame(Stream stream);
        /// <summary>
        /// Called on the playback thread with a frame stream that is disposed as soon as the call
        /// returns, so a handler must read or copy it before returning.
        /// </summary>
        public VideoPlayFrame PlayFrame; //获取播放桢

        /// <summary>
        /// 播放线程
        /// </summary>
        private Thread _thread;
       

        public bool IsPlay { get; private set; }


        private ImageFile _image;

        /// <summary>
        /// 重新设置播放源，被动方式更新
        /// </summary>
        public ImageFile image {
            get {
                return _image;
            }
            // The player takes ownership of the assigned ImageFile: replacing it disposes the old
            // one and restarts at frame 0.
            set {
              

                lock (_lockObj)
                {
                    try
                    {
                        // Assigning the current image again keeps it, its position and its delay.
                        if (object.ReferenceEquals(this._image, value) == true)
                        {
                            return;
                        }

                        //释放上一个图片流
                        if (this._image != null)
                        {
                            this._image.Dispose();
                        }
                        playIndex = 0;
                        this._image = value;
                        if (_image == null)
                        {
                            // With no source the loop just polls every 10 ms.
                            thDelay = 10;
                        }
                        //获得线程睡眠时间
                        else
                        {
                            // Integer division, so 24 fps gives 41 ms and 20 fps gives 50 ms; the
                            // real frame period is this sleep plus the read and callback time.
                            thDelay = 1000 / _image.Fps;
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }
            }
        }

        private object _lockObj = new object();

      
        private int thDelay = 10;
        /// <summary>
        /// The starting value of -1 is wrapped to 0 by the loop before the first frame is read.
        /// </summary>
        private int playIndex = -1;//播放图片下标
        public ImagePlayUtil()
        {

            // The thread runs for the life of the player, even while paused; IsBackground lets the
            // process exit while it is still running.
            this._thread = new Thread(threadPlay);
            _thread.IsBackground = true;
            _thread.Start();
        }

        public void Dispose()
        {
            // Holding the lock means the playback thread cannot be in the middle of picking a
            // frame when it is stopped.
            lock (this._lockObj)
            {
                if (this._thread != null)
                {
                    this._thread.Abort();
                    this._thread = null;
                }
            }
        }

        void threadPlay(object obj)

        {
            
             Stream stream = null;
            while (true)
            {
                try
                {
                    lock (_lockObj)
                    {
                        if (IsPlay && this._image != null && _image.Count > 0)
                        {
                            //设置播放位置
                            if (playIndex < 0 || playIndex >= this._image.Count)
                            {
                                playIndex = 0;
                            } 
                            if (this.PlayFrame != null)
                            {
                                    // The stream is built only when a callback is attached, but
                                    // playIndex still advances, so frames pass silently when there
                                    // is no handler.
                                    stream = _image.GetImageStream(playIndex);
                            }
                            
                            playIndex++;
                        }
                    }
                    // The callback runs outside the lock, so a slow handler does not block
                    // assigning a new image.
                    if (stream != null)
                    {
                        PlayFrame.Invoke(stream);//播放获得图片
                    }
                     
                }
                catch (Exception e)
                {

                }
                // Disposing here, after the catch, frees the stream whether or not the handler
                // threw.
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }

                Thread.Sleep(thDelay);
            }
        }
        /// <summary>
        /// Invokes PlayFrame with a stream passed as object, ignores handler exceptions and
        /// disposes the stream afterwards, the same contract as the playback loop.
        /// </summary>
        void PlayFrameCallback(object obj)
        {
            Stream stream = obj as Stream;
            try {
                this.PlayFrame?.Invoke(stream);//播放获得图片
            }
            catch { }

            if (stream != null)
            {
                stream.Dispose();
                
            }
        }

        /// <summary>
        /// 开始播放
        /// </summary>
        public void Play()
        {
           
            // Takes effect on the loop's next pass; playIndex is kept, so Play after Pause resumes
            // where playback stopped.
            this.IsPlay = true;

        }

        /// <summary>
        /// 暂停播放
        /// </summary>
        public void Pause()
        {
            this.IsPlay = false;
        }

      



    }
}
