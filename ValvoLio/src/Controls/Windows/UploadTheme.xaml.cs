/*
 * Hosts the window that turns a loaded picture, GIF or video into a theme file sized for the
 * selected LCD. OpenFile sets the preview scale through LoadLcdConfig and loads the file into
 * captureFrame. InitCaptureInfo then fills CaptureImageHelp's static canvas size, capture
 * rectangle and image writer. A picture is captured once, and each GIF frame is repeated according
 * to its delay. A video is sampled 24 times a second by recordingDispatcher while it plays, and
 * threadCapture writes the queued frames in the background. btnSave_Click saves the writer's
 * output, disposes it and raises SaveFileClick with true.
 */
using DeviceHelp;
using DeviceHelp.Image;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ValvoLio.MyClass;

namespace ValvoLio.Controls.Windows
{
    /// <summary>
    /// 自定义皮肤 
    /// </summary> 
    public partial class UploadTheme : Window
    {
        /// <summary>
        /// Handler type for SaveFileClick; this class raises it only after a successful save, and
        /// always with true.
        /// </summary>
        public delegate void EventSaveFile(bool ret); 
        public event EventSaveFile SaveFileClick; 
        /// <summary>
        /// Fires every 1/24 s (about 41.7 ms) while recording; each tick queues one snapshot of the
        /// playing video for threadCapture.
        /// </summary>
        DispatcherTimer recordingDispatcher;
        /// <summary>
        /// Refreshes the video slider and time text twice a second; it starts in the constructor,
        /// whatever type of file is loaded.
        /// </summary>
        DispatcherTimer playDispatcher;
        /// <summary>
        /// True while the mouse is held on the slider, so playDispatcher does not move the thumb
        /// under the user and ValueChanged seeks only for user drags.
        /// </summary>
        bool videoProgressDown;
        /// <summary>
        /// Preview pixels per LCD pixel: 1 when the LCD fits in gridCapture, otherwise the fraction
        /// LoadLcdConfig computes, such as 0.5.
        /// </summary>
        float screenScale = 1f;
        int recordingStartTime = Environment.TickCount;
        DispatcherTimer pauseTimer;
        /// <summary>
        /// The background writer thread; null when none is running, and reset to null by
        /// threadCapture itself as its last step.
        /// </summary>
        Thread thCapture;
        public UploadTheme()
        {

            InitializeComponent();
            this.ShowInTaskbar = false;
            this.DataContext = LanguageNotify.Singleton;
            recordingDispatcher = new DispatcherTimer();
            // 1/24 s sets the recording frame rate, so a 10 s recording queues about 240 frames.
            recordingDispatcher.Interval = TimeSpan.FromSeconds(1f / 24f);
            recordingDispatcher.Tick += recordingDispatcher_Tick;

            playDispatcher = new DispatcherTimer();
            playDispatcher.Interval = TimeSpan.FromSeconds(0.5);
            playDispatcher.Tick += (s, e) =>
            {
                try
                {
                    // Any exception from the frame control is swallowed, so a failed position
                    // query doesn't escape the timer tick.
                    if (captureFrame.fileType == Controls.MyControls.CaptureFrameControl.FileType.video)
                    {
                        if (!videoProgressDown)
                        {
                            videoProgress.Value = captureFrame.GetVideoPosition();
                        }
                        // Shows position and duration joined by a slash, in the strings
                        // captureFrame formats.
                        videoProgressTime.Text = captureFrame.GetVideoPositionString() + "/" + captureFrame.GetVideoDurationString();
                    }
                }
                catch (Exception)
                {

                }
            };

            playDispatcher.Start();

        }

        private void videoProgress_MouseDown(object sender, MouseButtonEventArgs e)
        {
            videoProgressDown = true;
        }

        private void videoProgress_MouseUp(object sender, MouseButtonEventArgs e)
        {
            videoProgressDown = false;
        }
        /// <summary>
        /// One-shot handler: pauses playback, then stops its own timer so it does not fire again.
        /// </summary>
        private void Pause_Tick(object sender, EventArgs e)
        {
            captureFrame.Pause();
            pauseTimer.Stop();
        }
        private void videoProgress_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Seeks only during a user drag on a paused video; while playing, the timer's own
                // updates to Value also raise this event, but videoProgressDown is false then.
                if (videoProgressDown&&captureFrame.IsPaused)
                {
                    captureFrame.SetVideoPosition(videoProgress.Value);
                }
            }
            catch (Exception ex)
            {

            }
        }

        bool isRecording;
        public bool IsRecording
        {
            get
            {
                return isRecording;
            }
            set
            {
                try
                {
                    // Setting true does nothing until InitCaptureInfo has created writers.
                    // isRecording mirrors the timer state, so it stays false when the timer did
                    // not start.
                    if (IsRecording == value) return;
                    if (value)
                    {
                        if (CaptureImageHelp.imageFileWrites == null)
                        {
                            return;
                        }
                        recordingStartTime = Environment.TickCount;
                        recordingDispatcher.Start();

                    }
                    else
                    {
                        //停止录制
                        recordingDispatcher.Stop();
                    }
                    // The slider is disabled exactly while the recording timer runs, so seeking
                    // can't happen mid-capture.
                    videoProgress.IsEnabled = recordingDispatcher.IsEnabled;
                    isRecording = recordingDispatcher.IsEnabled;
                }
                catch (Exception e)
                {

                }
            }
        }
        /// <summary>
        /// InitCaptureInfo must succeed first: it releases any earlier capture, waits for the old
        /// writer thread and creates fresh writers; only then can the IsRecording setter start the
        /// timer.
        /// </summary>
        public void StartRecording()
        {
            try
            {
                if (IsRecording) return;
                if (!InitCaptureInfo())
                {
                    return;
                }
                IsRecording = true;

                videoProgress.IsEnabled = false;
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Clearing IsRecording stops the timer and makes threadCapture drain the queue and exit;
        /// the slider is re-enabled even when nothing was recording.
        /// </summary>
        public void StopRecording()
        {
            try
            {
                if (IsRecording)
                {
                    IsRecording = false;
                }

                videoProgress.IsEnabled = true;
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// LCD size in landscape order (width not smaller than height); set by LoadLcdConfig and
        /// used for the writer size and the save path.
        /// </summary>
        public int lcdWidth { get; private set; }
        public int lcdHeight { get; private set; }
        /// <summary>
        /// Rebuilds all of CaptureImageHelp's shared state for one capture and returns false, with
        /// that state released again, if any step throws.
        /// </summary>
        private bool InitCaptureInfo()
        {
            try
            {
                ReleaseCaptureInfo();
                // Preview coordinates are divided by screenScale to get LCD pixels. With screenScale
                // 0.5, the red frame at preview (100,40) becomes (200,80) on the canvas, and the
                // captured rectangle is the full LCD size.
                CaptureImageHelp.CanvasSize = new SizeF((float)(gridCapture.ActualWidth / screenScale), (float)(gridCapture.ActualHeight / screenScale));
                CaptureImageHelp.imageRect = captureFrame.GetCaptureRect(screenScale);
                // The top-left of screenFrame inside gridCapture, in preview pixels; it becomes
                // the origin of the captured LCD area.
                var point = screenFrame.TransformToAncestor(gridCapture).Transform(new System.Windows.Point(0, 0));


                // Converts back to LCD pixels: with screenScale 0.8, a point at (40,24) becomes
                // (50,30).
                float x = (float)(point.X / screenScale);
                float y = (float)(point.Y / screenScale);
                float width = lcdWidth;
                float height = lcdHeight;

                CaptureImageHelp.captureRects = new RectangleF[]
                {
                    new RectangleF(x,y,width,height)
                };
                // One writer sized to the LCD; the save paths all call Save on element 0 of this
                // array.
                CaptureImageHelp.imageFileWrites = new ImageFile.ImageFileWrite[]
                {
                    new ImageFile.ImageFileWrite((int)width,(int)height,24),
                };

                // Only one capture thread runs at a time. The thread clears thCapture itself when
                // it exits.
                if (thCapture == null)
                {
                    thCapture = new Thread(threadCapture);
                    thCapture.Start();
                }

                return true;
            }
            catch (Exception ex)
            {
                // Failure leaves nothing half-built: recording is stopped and the shared capture
                // state is cleared.
                ReleaseCaptureInfo();
                return false;
            }
        }
        /// <summary>
        /// Swaps the configured size so width is the longer side, then shrinks screenFrame
        /// uniformly when it exceeds gridCapture. Example: a 320x480 LCD becomes 480x320; in a
        /// 400x300 grid, scale = min(400/480, 300/320) = 0.833, so the frame is 400x266.7 and
        /// screenScale is 0.833.
        /// </summary>
        void LoadLcdConfig(LcdConfig lcd)
        {
            // Limits come from the grid's set Width and Height, while InitCaptureInfo uses its
            // ActualWidth and ActualHeight.
            double maxWidth = gridCapture.Width;
            double maxHeight = gridCapture.Height;

            if (lcd.GetWidth() < lcd.GetHeight())
            {
                lcdWidth = GlobalObject.NowSelectLcdconfig.GetHeight();
                lcdHeight = GlobalObject.NowSelectLcdconfig.GetWidth();
            }
            else
            {
                lcdWidth = GlobalObject.NowSelectLcdconfig.GetWidth();
                lcdHeight = GlobalObject.NowSelectLcdconfig.GetHeight();
            }
            if (lcdWidth > maxWidth || lcdHeight > maxHeight)
            {
                double scale = Math.Min(maxWidth / lcdWidth, maxHeight / lcdHeight);
                screenScale = (float)scale;
                maxWidth = lcdWidth * scale;
                maxHeight = lcdHeight * scale;
                screenFrame.Width = maxWidth;
                screenFrame.Height = maxHeight;
            }
            else
            {
                screenScale = 1;
                screenFrame.Width = lcdWidth;
                screenFrame.Height = lcdHeight;
            }

        }
        /// <summary>
        /// Stops recording, clears the capture queue and writers, and only returns once the writer
        /// thread has exited.
        /// </summary>
        private void ReleaseCaptureInfo()
        {
            try
            {
                StopRecording();
                CaptureImageHelp.Clear();
                // Blocks the UI thread until threadCapture has exited, which happens once
                // isRecording is false.
                while (thCapture != null)
                {
                    // Polls every 10 ms on the calling thread, which is the UI thread when called
                    // from InitCaptureInfo.
                    Thread.Sleep(10);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Background loop: while recording, takes queued frames from CaptureImageHelp and runs
        /// each one through Start, sleeping 10 ms when the queue is empty.
        /// </summary>
        private void threadCapture(object obj)
        {
            CaptureImageHelp capture = null;
            // InitCaptureInfo starts this thread before StartRecording sets isRecording. The pause
            // lets that happen first; otherwise the loop would see false and exit at once. When
            // saving a picture or GIF, recording is never set, so the thread exits after this
            // pause.
            Thread.Sleep(100);
            while (isRecording)
            {
                if (isRecording)
                {
                    // GetNext returns null when no frame is waiting; each taken frame is disposed
                    // after it is written.
                    using (capture = CaptureImageHelp.GetNext())
                    {
                        if (capture != null)
                        {
                            capture.Start();
                        }
                        else
                        {
                            Thread.Sleep(10);
                        }
                    }
                }
                else
                {
                    Thread.Sleep(10);
                }
            }
            // Frames queued before recording stopped are still written.
            while ((capture = CaptureImageHelp.GetNext()) != null)
            {
                using (capture)
                {
                    capture.Start();
                }
            }
            // Cleared only after the drain, so code waiting on thCapture == null knows every
            // queued frame has been written.
            thCapture = null;
        }
        /// <summary>
        /// Queues one frame per tick, only for video and only while not paused, so a pause leaves a
        /// gap instead of repeated frames.
        /// </summary>
        void recordingDispatcher_Tick(object sender, EventArgs e)
        {
            try
            {
                
                if (captureFrame.fileType != Controls.MyControls.CaptureFrameControl.FileType.video)
                {
                    return;
                }
                if (captureFrame.IsPaused)
                {
                    return;
                }
                // When CaptureImageHelp reports it accepts no more frames, recording is stopped.
                if (!CaptureImageHelp.IsAdd)
                {
                    StopRecording();
                }

                int tick = Environment.TickCount;
                CaptureImageHelp.Add(new CaptureImageHelp(captureFrame.CaptureFrameBitmap()));
                // Prints to the console how many milliseconds the snapshot and queueing took.
                Console.WriteLine(Environment.TickCount - tick);


            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Hiding the window also triggers Window_IsVisibleChanged, which stops video playback
        /// again.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            captureFrame.Stop();
            StopRecording();
            Visibility = Visibility.Hidden;
        }
        private void btnScale_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A Tag of "0" calls SetScale(1) and any other Tag calls SetScale(-1); a null Tag
                // throws and is swallowed.
                if ((sender as System.Windows.Controls.Button).Tag.ToString() == "0")
                {
                    captureFrame.SetScale(1);
                }
                else
                {
                    captureFrame.SetScale(-1);
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Saves by file type: a picture is captured once, a GIF is expanded frame by frame, and a
        /// video uses the recorded frames or a WindowUpload dialog. On success the writers are
        /// disposed, SaveFileClick is raised and the window hides; any failure is shown in a
        /// message box instead.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            bool isSave = false;
            try
            {
                //保存皮肤到文件
                string filePath = GlobalObject.GetSaveThemePath(lcdWidth, lcdHeight);

                if (captureFrame.fileType == Controls.MyControls.CaptureFrameControl.FileType.picture)
                {
                    // Fresh writers for a single synchronous capture; the thread started here sees
                    // isRecording false after its pause and exits.
                    InitCaptureInfo();
                    using (CaptureImageHelp capture = new CaptureImageHelp(captureFrame.CaptureFrameBitmap()))
                    {
                        capture.Start();
                    }


                    // A failed save becomes an exception with the localized error text, which the
                    // outer catch shows.
                    if (!CaptureImageHelp.imageFileWrites[0].Save(filePath))
                    {
                        throw new Exception(LanguageNotify.Singleton.Topic_Error2);
                    }
                    isSave = true;
                }
                else if (captureFrame.fileType == Controls.MyControls.CaptureFrameControl.FileType.gif)
                {
                    InitCaptureInfo();
                    int delay;
                    CaptureImageHelp capture = null;
                    Bitmap bitmapGif = captureFrame.CaptureFrameBitmap();
                    for (int i = 0; i < bitmapGif.GetFrameCount(FrameDimension.Time); i++)
                    {
                        bitmapGif.SelectActiveFrame(FrameDimension.Time, i);
                        // Reads frame i's delay as the i-th 32-bit integer of the image property's
                        // value, multiplied by 10.
                        delay = BitConverter.ToInt32(bitmapGif.GetPropertyItem(0X5100).Value,i* 4) * 10;
                   
                        // Flattens the active frame onto a new bitmap of the same size cleared to
                        // opaque black, so every copy written has the same size.
                        using (Bitmap bitmap = new Bitmap(bitmapGif.Width, bitmapGif.Height))
                        {
                            using (Graphics graphics = Graphics.FromImage(bitmap))
                            {
                                graphics.Clear(Color.FromArgb(0x00, 0x00, 0x00));
                                graphics.DrawImageUnscaled(bitmapGif, System.Drawing.Point.Empty);
                            }
                            // Writes one copy per 40 units of delay, rounding up: delay 100 gives
                            // j = 0, 40, 80, so 3 copies; delay 30 gives 1; delay 0 gives none.
                            for (int j = 0; j < delay; j += 40)
                            {
                                using (capture = new CaptureImageHelp(bitmap))
                                {
                                    capture.Start();
                                }
                            } 
                        }
                    }
                    bitmapGif.Dispose();


                    if (!CaptureImageHelp.imageFileWrites[0].Save(filePath))
                    {
                        throw new Exception(LanguageNotify.Singleton.Topic_Error2);
                    }
                    isSave = true;
                }else if (captureFrame.fileType == Controls.MyControls.CaptureFrameControl.FileType.video)
                {
                    // Stopping first makes threadCapture drain the queue and exit.
                    if (IsRecording)
                    {
                        StopRecording();
                    }
                    // No writers means nothing was recorded: the file is opened in a WindowUpload
                    // dialog, with writers created before it is shown. Cancelling the dialog
                    // clears the capture state and returns without saving.
                    if (CaptureImageHelp.imageFileWrites == null)
                    {


                        try
                        {
                            WindowUpload windowUpload = new WindowUpload();

                            if (windowUpload.OpenFile(captureFrame.filePath))
                            {
                                InitCaptureInfo();
                                windowUpload.Owner = GetWindow(this);
                                windowUpload.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                                if (windowUpload.ShowDialog() != true)
                                {
                                    CaptureImageHelp.Clear();
                                    return;
                                }
                            }
                            else throw new Exception(LanguageNotify.Singleton.Topic_Error1);
                        }
                        catch (Exception ex)
                        {
                            CaptureImageHelp.Clear();
                            // Re-thrown so the outer catch shows the message box.
                            throw ex;
                        }
                    }
                    else
                    {
                        // Frames were recorded: waits asynchronously for the writer thread to
                        // finish so the UI stays responsive.
                        while (thCapture != null)
                        {
                            await Task.Delay(10);
                        }
                    }
                    if (!CaptureImageHelp.imageFileWrites[0].Save(filePath))
                    {
                        throw new Exception(LanguageNotify.Singleton.Topic_Error2);
                    }
                    isSave = true;
                }
                if (isSave)
                {
                    // Writers are disposed and cleared, so the IsRecording setter refuses to start
                    // until InitCaptureInfo runs again.
                    if (CaptureImageHelp.imageFileWrites != null)
                    {
                        foreach (var item in CaptureImageHelp.imageFileWrites)
                        {
                            item.Dispose();
                        }
                        CaptureImageHelp.imageFileWrites = null;
                    }
                    // Listeners are told only after the file is written; playback then stops and
                    // the window hides.
                    SaveFileClick?.Invoke(true);
                    captureFrame.Stop();
                    Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                // All save failures end here; SaveFileClick is not raised.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Needs at least one LCD config and a selected one; LoadLcdConfig must run before the file
        /// loads so screenScale and the frame size are in place. Returns false after showing a
        /// message on any failure.
        /// </summary>
        public async Task<bool> OpenFile( string filePath)
        {
            try
            {
                 
                if (GlobalObject.lcdConfigs.Length == 0 || GlobalObject.NowSelectLcdconfig == null)
                {
                    MessageBox.Show(LanguageNotify.Singleton.Topic_Error0);
                    return false;
                }

                // Sets screenScale and the frame size before the file is loaded and positioned.
                LoadLcdConfig(GlobalObject.NowSelectLcdconfig);


                // A load failure throws the control's error, but the catch below always shows the
                // generic Topic_Error1 text.
                if (!await captureFrame.LoadFile(filePath))
                {
                    throw captureFrame.LastError;
                }
                // Only a video gets a seekable range; other types set the maximum to 0, so the
                // slider has no range.
                if (captureFrame.fileType == Controls.MyControls.CaptureFrameControl.FileType.video)
                {
                    videoProgress.Value = 0;
                    videoProgress.Maximum = captureFrame.GetVideoDuration();
                }
                else
                {
                    videoProgress.Value = 0;
                    videoProgress.Maximum = 0;
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(LanguageNotify.Singleton.Topic_Error1);
                return false;
            }

        }

        /// <summary>
        /// On hide, only video playback is stopped; pictures and GIFs are left as they are.
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (Visibility != Visibility.Visible)
                {
                    if (captureFrame.fileType == Controls.MyControls.CaptureFrameControl.FileType.video)
                    {
                        captureFrame.Stop();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Playback and recording start together; btnPause_Click pauses both together, and the next
        /// Play re-initializes the capture.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            captureFrame.Play();
            StartRecording();
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            captureFrame.Pause();
            StopRecording();
        }
    }
}
