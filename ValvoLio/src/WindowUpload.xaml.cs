/*
 * Dialog that resamples a video at 24 frames per second and passes each sampled frame to
 * MyClass.CaptureImageHelp on a worker thread. OpenFile(path) must run before the window loads,
 * since it sets frameCount, the progress maximum and the thread flag; Window_Loaded then starts
 * the thread and a half-second DispatcherTimer. The thread writes fileIndex, isoverlength,
 * threadError and threadRun, and the timer reads them on the UI thread to show progress, then sets
 * DialogResult and closes once the thread stops. A static OpenFile overload instead writes every
 * source frame into an image file.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using Accord.Video.FFMPEG;
using System.Drawing;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace ValvoLio
{
    /// <summary>
    /// WindowUpload.xaml 的交互逻辑
    /// </summary>
    public partial class WindowUpload : Window
    {
        // 视频帧间隔(1000/24.0)
        static readonly float VideoInterval = 41.6666666666667f;

        /// <summary>
        /// Doubles as the worker's loop counter and the progress value, so the timer shows how many
        /// output frames have been reached.
        /// </summary>
        int fileIndex = 0;
        int frameCount = 0;
        Thread th;
        /// <summary>
        /// Cleared by OnClosed to ask the worker to stop before its next frame; only OpenFile sets
        /// it, so without OpenFile the thread returns at once.
        /// </summary>
        bool thFlag;
        bool isoverlength = false;
        bool threadRun = false;
        Exception threadError;
        DispatcherTimer timer = new DispatcherTimer();
        VideoFileReader fileReader = new VideoFileReader();
        System.Drawing.Bitmap videoBmp;//视频快速截取
        int lastIndex = -1;
        public WindowUpload()
        {
            InitializeComponent();
            ShowInTaskbar = false;//不显示在任务栏
            DataContext = LanguageNotify.Singleton;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(0.5); // 设置0.5秒的间隔
            timer.Tick += (sender, e) =>
            {
                progressBar.Value = fileIndex;
                txtProgress.Text = fileIndex.ToString() + "/" + frameCount.ToString("0");

                // The timer stops once the worker finishes or reports overflow. On overflow the
                // user's Yes or No becomes DialogResult; otherwise the result is true only when
                // the worker ended without an exception, whose message is shown first.
                if (isoverlength || !threadRun)
                {
                    timer.Stop();
                    if (isoverlength)
                    {
                        if (System.Windows.MessageBox.Show(LanguageNotify.Singleton.Topic_Error4,
                            LanguageNotify.Singleton.Topic_Error5, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            DialogResult = true;
                        }
                        else DialogResult = false;
                    }
                    else
                    {
                        if (threadError != null) System.Windows.MessageBox.Show(threadError.Message);
                        DialogResult = threadError == null;
                    }
                    Close();
                }
            };
        }
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            try
            {
                // Clearing the flag and joining before disposing the reader matters: the worker
                // may still be decoding from fileReader, and Join waits for its current frame to
                // finish.
                if (thFlag) thFlag = false;
                if (th != null)
                { th.Join(); th = null; }
                if (fileReader != null)
                {
                    fileReader.Dispose();
                    fileReader = null;
                }
                if (timer != null)
                {
                    timer.Stop();
                    timer = null;
                }
            }
            catch (Exception)
            {
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        /// <summary>
        /// 快速随机读取视频第index帧
        /// </summary>
        /// <param name="index">视频序列帧号</param>
        /// <returns></returns>
        private Bitmap ReadVideoFrame(int index)
        {
            Bitmap bmp = null;
            if (index < 0 || index >= fileReader.FrameCount)
            {
                return null;
            }
            // Every return hands out a clone, so the caller may dispose its bitmap while videoBmp
            // stays cached for the next call with the same index.
            if (lastIndex == index)
            {
                if (videoBmp == null) return null;
                return (Bitmap)videoBmp.Clone();//复制当前图片
            }
            // Moving backward uses the indexed read; moving forward reads frames in sequence and
            // discards the ones in between, e.g. from lastIndex 2 to index 5 it decodes frames 3,
            // 4 and 5 and keeps only 5. A null sequential read keeps the previous bitmap.
            if (lastIndex > index)
            {
                lastIndex = index;
                bmp = fileReader.ReadVideoFrame(index);
                if (videoBmp != null) videoBmp.Dispose();
                videoBmp = bmp;
                return (Bitmap)videoBmp.Clone();
            }
            else
            {    
                do
                {
                    lastIndex++;
                    bmp = fileReader.ReadVideoFrame();
                    if (bmp != null)
                    {
                        if (videoBmp != null) videoBmp.Dispose();
                        videoBmp = bmp;
                    }
                }
                while (lastIndex != index);
            }
            if (videoBmp == null) return null;
            return (Bitmap)videoBmp.Clone();
        }
        /// <summary>
        /// 获取所有视频帧
        /// </summary>
        /// <param name="obj"></param>
        private void threadWriteImage(object obj)
        {
            try
            {           
                float videoSeq = 0;
                int index;
                float frameInterval = 1000.0f / fileReader.FrameRate;

                for (fileIndex = 1; fileIndex <= frameCount; fileIndex++)
                {
                    //关闭线程
                    if (!thFlag) return;
                    // Maps output time to source frame: at a 50 fps source frameInterval is 20 ms,
                    // so times 0, 41.67, 83.33 and 125 ms select frames 0, 2, 4 and 6.
                    index = (int)(videoSeq / frameInterval);

                    using (Bitmap bmp = ReadVideoFrame(index))
                    {
                        if (bmp != null)
                        {
                            using (MyClass.CaptureImageHelp capture = new MyClass.CaptureImageHelp(bmp))
                            {
                                capture.Start();         // 传输数据解析与生成图像  
                            }
                            // IsAdd is read from the class after the capture object is disposed;
                            // false ends the loop and makes the timer show the overflow question.
                            isoverlength = !MyClass.CaptureImageHelp.IsAdd;
                            if (isoverlength) break;
                        }
                    }                  
                    videoSeq += VideoInterval;//计算下一帧
                }
            }
            catch (Exception ex) { threadError = ex; }
            finally
            {
                // Runs on every exit path, including stop requests and exceptions, so the timer
                // sees the thread end and closes the dialog.
                threadRun = false;
            }
        }

        public bool OpenFile(string filePath)
        {
            try
            {
                var ext = Path.GetExtension(filePath).ToLower().TrimStart('.');
                fileName.Text = Path.GetFileName(filePath);
                //异常，文件错误
                fileReader.Open(filePath);
                if (fileReader.FrameCount <= 0)
                {
                    throw new Exception("无效文件");
                }
                //计算图片帧数
                frameCount = (int)(1000.0f / fileReader.FrameRate * (fileReader.FrameCount)/ VideoInterval);
                // frameCount is the source duration in ms divided by the 24 fps interval,
                // truncated: 105 frames at 25 fps last 4200 ms, and 4200 / 41.67 gives 100 output
                // frames.
                progressBar.Maximum = frameCount;
                lastIndex = -1;//初始值
                fileIndex = 0;
                thFlag = true;//线程开启
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 根据视频生成动画GIF图片文件
        /// </summary>
        /// <param name="filePath">导入视频路径</param>
        /// <param name="savePath">导入gif保存路径</param>
        /// <param name="width">gif宽度</param>
        /// <param name="height">gif高度</param>
        public static void OpenFile(string filePath, string savePath,int width, int height)
        {
            try
            {
                // Unlike the instance OpenFile, this reads every source frame at its own rate with
                // no 24 fps resampling, and reports errors in a message box instead of returning
                // false.
                using (VideoFileReader fileReader = new VideoFileReader())
                {
                    fileReader.Open(filePath);
                    if (fileReader.FrameCount <= 0)
                    {
                        throw new Exception("无效文件");
                    }

                    using var imageFileWrite = new DeviceHelp.Image.ImageFile.ImageFileWrite(width, height, 24);
                    for (int i = 0; i < fileReader.FrameCount; i++)
                    {
                        using (Bitmap bmp = fileReader.ReadVideoFrame(i))
                        {
                            imageFileWrite.AddImage(bmp);
                        }          
                    }
                    imageFileWrite.Save(savePath);
                }
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Set before the timer starts so the first tick cannot mistake a not-yet-started
            // worker for a finished one.
            threadRun = true;
            th = new Thread(threadWriteImage);
            th.Start();
            timer.Start();
        }
    }
}
