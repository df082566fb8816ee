/*
 * Checks two parts of the image code. One test saves a file of frames, loads it back and reads its
 * duration as frame count over frame rate. The other checks that the player's worker thread is a
 * background thread. WriteFile builds the temporary file that the duration test loads and then
 * deletes.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using DeviceHelp.Image;
using Xunit;

namespace ValvoLio.Tests.DeviceHelp
{
    public class ImageFileTests
    {
        /// <summary>A saved file of 20 flat 8×8 frames at 10 fps, as the client writes themes.</summary>
        static string WriteFile()
        {
            Directory.CreateDirectory(ImageFile.ImageFileWrite.path);
            // The GUID gives each call its own file name in the temp folder, so a file left behind
            // by an earlier run is never reused.
            string path = Path.Combine(Path.GetTempPath(), "imagefile-" + System.Guid.NewGuid().ToString("N") + ".th");
            using (var writer = new ImageFile.ImageFileWrite(8, 8, 10))
            using (var bmp = new Bitmap(8, 8))
            {
                for (int i = 0; i < 20; i++) Assert.True(writer.AddImage(bmp));
                Assert.True(writer.Save(path));
            }
            return path;
        }

        [Fact]
        public void GetDuration_is_the_frame_count_over_the_fps()
        {
            string path = WriteFile();
            using (ImageFile file = ImageFile.LoadFile(path))
            {
                // 20 frames at 10 fps gives 20 / 10 = 2 seconds.
                Assert.Equal(2f, file.GetDuration());
            }
            File.Delete(path);
        }

        [Fact]
        public void The_play_thread_does_not_keep_the_process_alive()
        {
            using (var player = new ImagePlayUtil())
            {
                // Reads the private _thread field by reflection. If that field is renamed,
                // GetField returns null and this line throws.
                var thread = (Thread)typeof(ImagePlayUtil).GetField("_thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(player);
                // A background thread does not keep the process running once all foreground
                // threads have ended.
                Assert.True(thread.IsBackground);
            }
        }
    }
}
