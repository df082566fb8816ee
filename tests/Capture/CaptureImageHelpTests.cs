/*
 * Tests CaptureImageHelp, whose queue, canvas geometry and per-rectangle writers are static, so
 * the constructor clears them before each test. Queued frames are drained with GetNext, and each
 * Start crops every capture rectangle out of the frame into its own ImageFileWrite. A writer that
 * refuses a frame turns IsAdd false, and Clear empties the queue and releases the writers.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using DeviceHelp.Image;
using ValvoLio.MyClass;
using Xunit;

namespace ValvoLio.Tests.Capture
{
    public class CaptureImageHelpTests
    {
        public CaptureImageHelpTests()
        {
            // The writers created in Init need this folder to exist.
            Directory.CreateDirectory(ImageFile.ImageFileWrite.path);
            CaptureImageHelp.Clear();
        }

        /// <summary>
        /// A 40×20 frame, red on the left half and blue on the right, drawn at twice its size.
        /// </summary>
        static Bitmap Frame()
        {
            var bmp = new Bitmap(40, 20);
            using (var g = Graphics.FromImage(bmp))
            {
                g.FillRectangle(Brushes.Red, 0, 0, 20, 20);
                g.FillRectangle(Brushes.Blue, 20, 0, 20, 20);
            }
            return bmp;
        }

        /// <summary>
        /// The 40×20 frame fills the 80×40 image rectangle at (10,10), so it is scaled by 2.
        /// Capture x 20–50 maps to frame x 5–20, which is red; x 60–84 maps to frame x 25–37, which
        /// is blue. Each writer is sized to its rectangle's width and height.
        /// </summary>
        static void Init(params RectangleF[] rects)
        {
            CaptureImageHelp.CanvasSize = new SizeF(100, 60);
            CaptureImageHelp.imageRect = new RectangleF(10, 10, 80, 40);
            CaptureImageHelp.captureRects = rects;
            CaptureImageHelp.imageFileWrites = System.Array.ConvertAll(rects, r => new ImageFile.ImageFileWrite((int)r.Width, (int)r.Height, 24));
        }

        [Fact]
        public void Queued_frames_are_cropped_into_each_writer_and_saved_as_themes()
        {
            Init(new RectangleF(20, 20, 30, 20), new RectangleF(60, 20, 24, 16));
            using (var bmp = Frame())
            {
                for (int i = 0; i < 3; i++) CaptureImageHelp.Add(new CaptureImageHelp(bmp));
            }
            CaptureImageHelp capture;
            while ((capture = CaptureImageHelp.GetNext()) != null)
            {
                using (capture) capture.Start();
            }
            Assert.True(CaptureImageHelp.IsAdd);
            var colors = new[] { Color.Red, Color.Blue };
            for (int k = 0; k < 2; k++)
            {
                // Each writer gets its own temp file, which is deleted after its checks.
                string path = Path.Combine(Path.GetTempPath(), "capture" + k + ".th");
                Assert.True(CaptureImageHelp.imageFileWrites[k].Save(path));
                using (ImageFile file = ImageFile.LoadFile(path))
                using (Bitmap first = file.GetBitmap(0))
                {
                    // All three queued frames must land in each writer.
                    Assert.Equal(3, file.Count);
                    Assert.Equal(CaptureImageHelp.captureRects[k].Size, new SizeF(file.Width, file.Height));
                    Color c = first.GetPixel(first.Width / 2, first.Height / 2);
                    // The tolerance of 40 per channel allows for scaling and storage changing the
                    // colour a little.
                    Assert.True(System.Math.Abs(c.R - colors[k].R) < 40 && System.Math.Abs(c.B - colors[k].B) < 40, c.ToString());
                }
                File.Delete(path);
            }
            CaptureImageHelp.Clear();
        }

        [Fact]
        public void A_full_writer_turns_IsAdd_false_and_Clear_releases_queue_and_writers()
        {
            Init(new RectangleF(20, 20, 30, 20));
            var write = CaptureImageHelp.imageFileWrites[0];
            // The writer's temporary file already holds MaxSize bytes, so it refuses the next frame.
            var fs = (FileStream)typeof(ImageFile.ImageFileWrite).GetField("fs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(write);
            fs.SetLength(ImageFile.MaxSize);
            using (var bmp = Frame())
            {
                using (var capture = new CaptureImageHelp(bmp)) capture.Start();
                Assert.False(CaptureImageHelp.IsAdd);
                // Queued after the refusal, this capture must still be dropped by Clear: GetNext
                // below gives null.
                CaptureImageHelp.Add(new CaptureImageHelp(bmp));
            }

            CaptureImageHelp.Clear();
            Assert.Null(CaptureImageHelp.GetNext());
            Assert.Null(CaptureImageHelp.imageFileWrites);
            // Clear closed the writer's file stream, so it can no longer be written.
            Assert.False(fs.CanWrite);
            Assert.True(CaptureImageHelp.IsAdd);
        }
    }
}
