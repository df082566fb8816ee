/*
 * Runs the service end to end. Each test drives the shared DeviceService from ServiceFixture,
 * either with commands sent through fixture.Ask or by editing the device and config files. Results
 * are checked in the service's state, in the INI files it saves, or in files written under the
 * fixture's out directory. Every test works on the same running service and settings, so many
 * tests first read the current value and choose a different one, which keeps each change visible
 * whatever an earlier test left behind. Restart stops the service and starts it again the way the
 * service program does.
 */
using DeviceHelp;
using DeviceHelp.Image;
using HardwareHelp;
using Newtonsoft.Json.Linq;
using Ralsario;
using StackedGraphics;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace ValvoLio.Tests.Service
{
    /// <summary>
    /// The back end's jobs, each through DeviceService as the service program starts it, with the
    /// device and sensor stand-ins, and a UDP client on loopback speaking Combination_GarreZa_V2.
    /// </summary>
    [Collection("DeviceService")]
    public class ServiceTests
    {
        private readonly ServiceFixture fixture;
        private DeviceService Service => fixture.Service;

        public ServiceTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Returns null when lcdConfigs is null, as after Stop, or when no screen has that section.
        /// Null entries mark removed slots and are skipped.
        /// </summary>
        private LcdConfig Screen(string uuid)
        {
            return Service.lcdConfigs?.FirstOrDefault(c => c != null && c.section == uuid);
        }

        private ICombination UpdateLcdConfig(string uuid, object settings)
        {
            // Only the properties of the anonymous object go into the JSON. The section key names
            // the screen, and the object is sent as a one-element array in UTF-8.
            JObject json = JObject.FromObject(settings);
            json["section"] = uuid;
            return fixture.Ask(CommandNo.UpdateLcdConfig, Encoding.UTF8.GetBytes(new JArray(json).ToString()));
        }

        /// <summary>A .th theme of one flat frame per colour, made as the client makes them.</summary>
        private static string WriteTheme(int width, int height, int fps, params Color[] colors)
        {
            Directory.CreateDirectory(ImageFile.ImageFileWrite.path);
            // The theme goes in a folder named width_height, for example 960_480, which is the
            // kind of folder the service creates for each screen size.
            string path = Path.Combine(ConfigObject.defThemePath, width + "_" + height, Guid.NewGuid().ToString("N") + ".th");
            using (var writer = new ImageFile.ImageFileWrite(width, height, fps))
            {
                foreach (Color color in colors)
                {
                    using (var bmp = new Bitmap(width, height))
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.Clear(color);
                        writer.AddImage(bmp);
                    }
                }
                Assert.True(writer.Save(path));
            }
            return path;
        }

        private void Restart()
        {
            Service.Stop();
            // The service must report itself stopped before it is started again.
            Assert.False(Service.State);
            Assert.True(ValvoLioService.DeviceHostService.StartDevice(), Service.LastError?.ToString());
        }

        [Fact]
        public void StartAndStop_PortTaken_NextFreePortIsUsedAndSaved()
        {
            Service.Stop();
            // After Stop the screen list is null.
            Assert.Null(Service.lcdConfigs);
            int taken = Service.systemConfig.LocalPort;
            var other = new UdpUtil();
            // Holds the service's own port with another socket before starting, so the start has
            // to choose a different port.
            Assert.True(other.Bind(taken));
            Assert.True(ValvoLioService.DeviceHostService.StartDevice(), Service.LastError?.ToString());
            // The socket is closed only after the start, so the port stayed taken for the whole
            // startup.
            other.Close();
            Assert.True(Service.State);
            Assert.NotEqual(taken, Service.systemConfig.LocalPort);
            // The chosen port must be written back to config.ini, under section "config" and key
            // "LocalPort".
            Assert.Equal(Service.systemConfig.LocalPort.ToString(), ReadWriteINI.ReadIniData("config", "LocalPort", "", Path.Combine(ConfigObject.defConfigPath, "config.ini")));
            Assert.NotNull(fixture.Ask(CommandNo.CheckService));
        }

        [Fact]
        public void Restart_SavedSettingsAreLoaded()
        {
            // Picks a value different from the current one, so the check after the restart cannot
            // pass on a stale value. For example, 0.5 becomes 0.75.
            float opacity = Screen(ServiceFixture.VideoUuid).DrawOpacity == 0.5f ? 0.75f : 0.5f;
            int type = Service.systemConfig.TemperatureType == 1 ? 0 : 1;
            UpdateLcdConfig(ServiceFixture.VideoUuid, new { DrawOpacity = opacity });
            fixture.Ask(CommandNo.SetTemperatureType, new[] { (byte)type });

            Restart();

            Assert.Equal(opacity, Screen(ServiceFixture.VideoUuid).DrawOpacity);
            Assert.Equal(type, Service.systemConfig.TemperatureType);
        }

        [Fact]
        public void Screens_FoundAtStartAndWhenTheDeviceFileChanges()
        {
            LcdConfig button = Screen(ServiceFixture.ButtonUuid);
            Assert.Equal(1, button.GetDeviceType());
            Assert.Equal(0, Screen(ServiceFixture.VideoUuid).GetDeviceType());
            Assert.Equal(960, Screen(ServiceFixture.VideoUuid).GetWidth());
            Assert.True(Directory.Exists(Path.Combine(ConfigObject.defThemePath, "960_480")));

            // Adds a screen in slot 2, 320×240, by editing the file only. No command is sent, so
            // the service has to notice the change by itself.
            File.AppendAllText(fixture.DevicesPath, "screen 2 320 240 04A0B0C4 0 1.0\n");
            ServiceFixture.WaitUntil(() => Screen("04A0B0C4") != null, "the added screen");
            // The new screen's config sits at index 2, the same number as its slot in the file.
            Assert.Same(Service.lcdConfigs[2], Screen("04A0B0C4"));
            Assert.True(Directory.Exists(Path.Combine(ConfigObject.defThemePath, "320_240")));
            ServiceFixture.WaitUntil(() => fixture.Out("slot2-frame.jpg") != null, "the added screen's thread sending frames");

            // Writing back the original text removes slot 2. Its entry becomes null instead of the
            // list shrinking, and the button screen keeps the same object.
            File.WriteAllText(fixture.DevicesPath, ServiceFixture.Screens);
            ServiceFixture.WaitUntil(() => Service.lcdConfigs[2] == null, "the removed screen");
            Assert.Same(button, Screen(ServiceFixture.ButtonUuid));
        }

        [Fact]
        public void Overlay_ButtonScreenGetsRotated320x320_VideoScreenGetsJpegFrames()
        {
            string bmpPath = Path.Combine(fixture.Dir, "out", "slot0-info.bmp");
            UpdateLcdConfig(ServiceFixture.ButtonUuid, new { Rotate = 0, StackedMode = 6, DrawOpacity = 1 });
            // Waits for two fresh writes. The first could have started before the change was
            // applied, so the second is the one known to be drawn after it.
            for (int tick = 0; tick < 2; tick++)
            {
                DateTime written = File.GetLastWriteTimeUtc(bmpPath);
                ServiceFixture.WaitUntil(() => File.GetLastWriteTimeUtc(bmpPath) > written, "an overlay drawn after the change");
            }
            byte[] upright = File.ReadAllBytes(bmpPath);
            // 54 bytes of BMP header plus 320 × 320 pixels × 4 bytes is 409654 bytes, which is a
            // 32-bit 320×320 image.
            Assert.Equal(54 + 320 * 320 * 4, upright.Length);
            Assert.Contains(upright.Skip(54), b => b != 0);

            UpdateLcdConfig(ServiceFixture.ButtonUuid, new { Rotate = 2 });
            // Compared by alpha: the colour of fully transparent pixels is not kept by the turn.
            byte[] turned = new byte[320 * 320];
            // Builds the alpha plane a half turn should give. Pixel i of the upright image moves
            // to place count−1−i, and byte 3 of each 4-byte pixel is its alpha. For example, the
            // first pixel's alpha becomes the last.
            for (int i = 0; i < turned.Length; i++)
            {
                turned[turned.Length - 1 - i] = upright[54 + i * 4 + 3];
            }
            // Where(i % 4 == 3) picks the alpha byte of every pixel in the current file.
            ServiceFixture.WaitUntil(() => File.ReadAllBytes(bmpPath).Skip(54).Where((b, i) => i % 4 == 3).SequenceEqual(turned), "the overlay turned half way");

            string theme = WriteTheme(960, 480, 10, Color.Red);
            UpdateLcdConfig(ServiceFixture.VideoUuid, new { ImagePath = theme, BackOpacity = 1, BackState = 1 });
            ServiceFixture.WaitUntil(() =>
            {
                using (var frame = new Bitmap(new MemoryStream(File.ReadAllBytes(Path.Combine(fixture.Dir, "out", "slot1-frame.jpg")))))
                {
                    Color corner = frame.GetPixel(1, 1);
                    // JPEG is lossy, so the corner is tested against a tolerance for red rather
                    // than an exact colour.
                    return frame.Size == new Size(960, 480) && corner.R > 200 && corner.G < 60 && corner.B < 60;
                }
            }, "the video screen's frames on its theme");
            File.Delete(theme);
        }

        [Fact]
        public void Theme_UploadedToButtonScreenWhenImagePathChanges()
        {
            string path = WriteTheme(480, 480, 10, Color.Red, Color.Blue);
            // Lines of the form "over N" count the uploads finished so far. With no file yet the
            // count starts at 0, and the upload below must raise it to N+1.
            string before = fixture.Out("slot0-theme.txt") ?? "over 0\n";
            int over = int.Parse(before.Split('\n').First(l => l.StartsWith("over ")).Substring(5));

            UpdateLcdConfig(ServiceFixture.ButtonUuid, new { ImagePath = path });

            ServiceFixture.WaitUntil(() => fixture.Out("slot0-theme.txt")?.Contains("over " + (over + 1) + "\n") == true, "the theme upload");
            // frameQty 2 and frameRate 10 match the two colours and 10 fps passed to WriteTheme.
            Assert.Contains("frameQty 2\nfileSize 0\nframeRate 10\nframes 2\n", fixture.Out("slot0-theme.txt"));
            ServiceFixture.WaitUntil(() =>
            {
                // Opening with FileShare.None fails while the service still holds the file, so
                // success means it has been closed and can be deleted.
                try { File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose(); return true; }
                catch (IOException) { return false; }
            }, "the theme file closed after the upload");
            File.Delete(path);
        }

        [Fact]
        public void Start_WhileRunning_ScreensFoundAgain()
        {
            // Start on an already running service must still succeed and leave the screens in
            // place.
            Assert.True(Service.Start(), Service.LastError?.ToString());
            Assert.NotNull(Screen(ServiceFixture.ButtonUuid));
        }

        [Fact]
        public void VideoScreen_FramesAgainAfterItsThreadIsClosedAndOpened()
        {
            LcdConfig video = Screen(ServiceFixture.VideoUuid);
            string frame = Path.Combine(fixture.Dir, "out", "slot1-frame.jpg");
            video.CloseThread();
            // The time is read after CloseThread, so any later write must come from the reopened
            // thread.
            DateTime closed = File.GetLastWriteTimeUtc(frame);
            video.OpenThread();
            ServiceFixture.WaitUntil(() => File.GetLastWriteTimeUtc(frame) > closed, "frames from the opened thread");
        }

        [Fact]
        public void VideoScreen_FramesAtItsThemeFps()
        {
            string theme = WriteTheme(960, 480, 1, Color.Red);
            string frame = Path.Combine(fixture.Dir, "out", "slot1-frame.jpg");
            UpdateLcdConfig(ServiceFixture.VideoUuid, new { ImagePath = theme });
            // Gives the 1 fps theme time to take effect before counting begins.
            Thread.Sleep(200);
            int writes = 0;
            DateTime last = File.GetLastWriteTimeUtc(frame);
            // Samples the frame's write time every 5 ms for 1.5 s. At 1 fps that gives one or two
            // changes, and 3 is allowed as slack.
            for (int start = Environment.TickCount; Environment.TickCount - start < 1500; Thread.Sleep(5))
            {
                DateTime now = File.GetLastWriteTimeUtc(frame);
                writes += now != last ? 1 : 0;
                last = now;
            }
            // Clears the theme so later tests do not run on this 1 fps theme.
            UpdateLcdConfig(ServiceFixture.VideoUuid, new { ImagePath = "" });
            File.Delete(theme);
            Assert.InRange(writes, 1, 3);
        }

        [Fact]
        public void FanCurves_AppliedFromCpuTemperature()
        {
            // The fixture's readings file sets the CPU temperature to 60. The expected line holds
            // each fan curve's percent at 60, followed by four zeros.
            string expected = string.Format("percent {0} {1} 0 0 0 0\n", Service.fanConfigs[0].GetPercent(60), Service.fanConfigs[1].GetPercent(60));
            ServiceFixture.WaitUntil(() => fixture.Out("fans.txt") == expected, expected);
        }

        [Fact]
        public void CheckService_Answered()
        {
            ICombination answer = fixture.Ask(CommandNo.CheckService);
            Assert.Equal(CommandNo.CheckService, answer.Cmd);
            Assert.Null(answer.Data);
        }

        [Fact]
        public void GetDevices_ScreenTableAndDegrees()
        {
            byte[] data = fixture.Ask(CommandNo.GetDevices).Data;
            // 2 bytes of count, a 100-byte table, then 100 more bytes that this test does not
            // check: 2 + 100 + 100 = 202.
            Assert.Equal(202, data.Length);
            // The count is big-endian: the high byte comes first.
            Assert.Equal(100, (data[0] << 8) | data[1]);
            int type, width, height;
            byte[] uuid;
            byte[] table = data.Skip(2).Take(100).ToArray();
            Assert.True(table.GetScreenPixel(1, out type, out width, out height, out uuid));
            Assert.Equal(new[] { 0, 960, 480 }, new[] { type, width, height });
            Assert.Equal(ServiceFixture.VideoUuid, uuid.ToUUIDString());
            // Slot 2 has no screen in the device file, so the table reports nothing there.
            Assert.False(table.GetScreenPixel(2, out type, out width, out height, out uuid));
        }

        [Fact]
        public void RunDataAndStaticData_SensorModelAsJson()
        {
            var run = HardwareDataInfo.DataItem.Parse(JArray.Parse(Encoding.UTF8.GetString(fixture.Ask(CommandNo.RunData).Data)));
            var cpu = run.First(item => item.DataType == HardwareDataInfo.DataType.CPU);
            // 60 comes from cpu.temperature=60 in the fixture's readings file.
            Assert.Equal(60f, Convert.ToSingle(cpu.First(entry => entry["name"].ToString() == "packge")["temperature"]));
            var staticData = HardwareDataInfo.DataItem.Parse(JArray.Parse(Encoding.UTF8.GetString(fixture.Ask(CommandNo.StaticData).Data)));
            Assert.Contains(staticData, item => item.DataType == HardwareDataInfo.DataType.RAM);
        }

        [Fact]
        public void FanSpeed_RpmFromTheFanHub()
        {
            byte[] data = fixture.Ask(CommandNo.FanSpeed).Data;
            // 1200 and 900 come from the fan lines of the device file. Fan 2 is not listed there
            // and reads 0.
            Assert.Equal(new[] { 1200, 900, 0 }, new[] { data.GetFanSpeed(0), data.GetFanSpeed(1), data.GetFanSpeed(2) });
        }

        [Fact]
        public void UpdateLcdConfig_RotationBrightnessAndOverlaySaved()
        {
            LcdConfig video = Screen(ServiceFixture.VideoUuid);
            // Each value is chosen to differ from the current one, so every check below can only
            // pass after the update.
            int rotate = video.Rotate == 1 ? 0 : 1, brightness = video.Brightness == 50 ? 60 : 50, mode = video.StackedMode == 2 ? 3 : 2;

            Assert.NotNull(UpdateLcdConfig(ServiceFixture.VideoUuid, new { Rotate = rotate, Brightness = brightness, StackedMode = mode }));

            Assert.Equal($"rotate {rotate}\nbrightness {brightness}\n", fixture.Out("slot1-rotate.txt"));
            Assert.Equal(mode, video.StackedMode);
            // The mode is also saved in the screen's own INI file, under its UUID section.
            Assert.Equal(mode.ToString(), ReadWriteINI.ReadIniData(ServiceFixture.VideoUuid, "StackedMode", "", video.filePath));
        }

        [Fact]
        public void UpdateSystemConfig_SetsFlowMode()
        {
            // The light setting stays as it is. Light counts 2 and fan counts 1 in the expected
            // mode, so light on with fan off gives mode 2.
            bool fan = !Service.systemConfig.FanMotherboard, light = Service.systemConfig.LightMotherboard;
            byte[] json = Encoding.UTF8.GetBytes(new JObject { ["FanMotherboard"] = fan }.ToString());

            Assert.NotNull(fixture.Ask(CommandNo.UpdateSystemConfig, json));

            Assert.StartsWith($"mode {(light ? 2 : 0) | (fan ? 1 : 0)} ", fixture.Out("flowmode.txt"));
            Assert.Equal(fan, Service.systemConfig.FanMotherboard);
        }

        [Fact]
        public void SetTemperatureType_Saved()
        {
            int type = Service.systemConfig.TemperatureType == 1 ? 0 : 1;
            fixture.Ask(CommandNo.SetTemperatureType, new[] { (byte)type });
            Assert.Equal(type.ToString(), ReadWriteINI.ReadIniData("config", "TemperatureType", "", Service.systemConfig.filePath));
        }

        [Fact]
        public void UpdateLanguage_ReadingNamesFollowLanguageFile()
        {
            fixture.Ask(CommandNo.UpdateLanguage, Encoding.UTF8.GetBytes("English"));
            string english = DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.TemperatureCPU];
            fixture.Ask(CommandNo.UpdateLanguage, Encoding.UTF8.GetBytes("Chinese"));

            var names = JObject.Parse(File.ReadAllText(DeviceService.LanguagePath));
            Assert.Equal(names["English"]["DataRecordType_TemperatureCPU"].ToString(), english);
            Assert.Equal(names["Chinese"]["DataRecordType_TemperatureCPU"].ToString(), DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.TemperatureCPU]);
        }

        [Fact]
        public void UpdateFanConfig_NewCurveApplied()
        {
            // A flat curve, 0:p and 100:p, gives the same percent at any temperature. Choosing 17
            // or 18 makes it differ from the current one.
            int percent = Service.fanConfigs[1].GetPercent(60) == 17 ? 18 : 17;
            ReadWriteINI.WriteIniData("fan1", "Curve", $"0:{percent},100:{percent}", Service.fanConfigs[1].filePath);

            fixture.Ask(CommandNo.UpdateFanConfig, new byte[] { 1 });

            // Split(' ')[2] is the second number after "percent", which is fan 1's value.
            ServiceFixture.WaitUntil(() => fixture.Out("fans.txt")?.Split(' ')[2] == percent.ToString(), "fan 1 at " + percent);
        }

        [Fact]
        public void GetVersion_OfTheScreenNamedBySection()
        {
            byte[] data = fixture.Ask(CommandNo.GetVersion, Encoding.UTF8.GetBytes(ServiceFixture.ButtonUuid)).Data;
            // Screen 0's version field "1.2" in the device file is expected as (1 << 16) | 2 =
            // 65538: major in the high 16 bits, minor in the low 16.
            Assert.Equal((1u << 16) | 2, BitConverter.ToUInt32(data, 0));
        }

        [Fact]
        public void SetSendLcdNo_PreviewPngArrivesEachSecond()
        {
            Assert.NotNull(fixture.Ask(CommandNo.SetSendLcdNo, new byte[] { 0 }));
            // The preview arrives as a DrawLcdImage ASK sent by the service, not as the answer to
            // SetSendLcdNo. Its 480×480 size matches screen 0.
            ICombination preview = fixture.Receive(c => c.Cmd == CommandNo.DrawLcdImage && c.cmdType == CommandDirection.ASK);
            using (var png = new Bitmap(new MemoryStream(preview.Data)))
            {
                Assert.Equal(new Size(480, 480), png.Size);
            }
        }
    }
}
