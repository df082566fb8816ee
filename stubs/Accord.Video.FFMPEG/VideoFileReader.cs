// Stand-in for Accord.Video.FFMPEG.VideoFileReader (the Accord.Video.FFMPEG package is not served here).
// Only the members the client calls (WindowUpload). The decoding is handed on to FFMpegCore, which runs
// the ffmpeg and ffprobe programs found on the PATH (Debian's ffmpeg package; ffmpeg.exe on Windows).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FFMpegCore;
using FFMpegCore.Pipes;

namespace Accord.Video.FFMPEG
{
    public class VideoFileReader : IDisposable
    {
        string filePath;
        int width;
        int height;
        FrameSink sink;
        Task process;
        CancellationTokenSource cancel;

        public long FrameCount { get; private set; }
        public float FrameRate { get; private set; }

        public void Open(string fileName)
        {
            Close();
            var video = FFProbe.Analyse(fileName).PrimaryVideoStream;
            if (video == null)
            {
                throw new IOException("No video stream in " + fileName);
            }
            filePath = fileName;
            width = video.Width.GetValueOrDefault();
            height = video.Height.GetValueOrDefault();
            // ffmpeg turns the frames of a rotated video upright.
            if (Math.Abs(video.Rotation) % 180 == 90)
            {
                width = video.Height.GetValueOrDefault();
                height = video.Width.GetValueOrDefault();
            }
            FrameRate = (float)(video.AverageFrameRate > 0 ? video.AverageFrameRate : video.RealFrameRate);
            FrameCount = (long)Math.Round(video.Duration.TotalSeconds * FrameRate);
            StartAt(0);
        }

        /// <summary>The next frame in order, or null after the last one.</summary>
        public Bitmap ReadVideoFrame()
        {
            if (sink == null)
            {
                return null;
            }
            // ffmpeg ends without opening the pipe when it cannot decode the file.
            if (Task.WaitAny(sink.Opened.Task, process) != 0 && !sink.Opened.Task.IsCompleted)
            {
                return null;
            }
            var stream = sink.Opened.Task.Result;
            int stride = width * 3;
            var buffer = new byte[stride * height];
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            var bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            var data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            for (int y = 0; y < height; y++)
            {
                System.Runtime.InteropServices.Marshal.Copy(buffer, y * stride, data.Scan0 + y * data.Stride, stride);
            }
            bmp.UnlockBits(data);
            return bmp;
        }

        /// <summary>Frame number frameIndex; the frames after it are read in order from there.</summary>
        public Bitmap ReadVideoFrame(int frameIndex)
        {
            StartAt(frameIndex);
            return ReadVideoFrame();
        }

        /// <summary>Starts ffmpeg decoding from frameIndex on into raw BGR frames on a pipe.</summary>
        void StartAt(int frameIndex)
        {
            Stop();
            sink = new FrameSink();
            cancel = new CancellationTokenSource();
            string seek = frameIndex > 0 ? "-ss " + (frameIndex / (double)FrameRate).ToString("0.###", CultureInfo.InvariantCulture) : "";
            process = FFMpegArguments
                .FromFileInput(filePath, true, options => options.WithCustomArgument(seek))
                .OutputToPipe(sink, options => options.WithCustomArgument("-f rawvideo -pix_fmt bgr24"))
                .CancellableThrough(cancel.Token)
                .ProcessAsynchronously(false);
        }

        void Stop()
        {
            if (sink == null)
            {
                return;
            }
            sink.Done.TrySetResult(true);
            cancel.Cancel();
            try
            {
                process.Wait(2000);
            }
            catch (Exception)
            {
            }
            cancel.Dispose();
            sink = null;
            process = null;
        }

        public void Close()
        {
            Stop();
            filePath = null;
            FrameCount = 0;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>Hands ffmpeg's output stream to the reader and keeps it open until the reader stops.</summary>
        class FrameSink : IPipeSink
        {
            public readonly TaskCompletionSource<Stream> Opened = new TaskCompletionSource<Stream>();
            public readonly TaskCompletionSource<bool> Done = new TaskCompletionSource<bool>();

            public string GetStreamArguments()
            {
                return "";
            }

            public async Task ReadAsync(Stream inputStream, CancellationToken cancellationToken)
            {
                Opened.TrySetResult(inputStream);
                using (cancellationToken.Register(() => Done.TrySetResult(true)))
                {
                    await Done.Task;
                }
            }
        }
    }
}
