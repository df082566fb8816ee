using DeviceHelp;
using Newtonsoft.Json.Linq;
using Ralsario;
using StackedGraphics;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using ValvoLio.Tests.Service;
using Xunit;

namespace ValvoLio.Tests.COMMHelpTests
{
    /// <summary>
    /// The client's side of the protocol, COMMHelp.Singleton, against DeviceService started as the
    /// service program starts it, over the device and sensor stand-ins.
    /// </summary>
    [Collection("DeviceService")]
    public class COMMHelpTests
    {
        private readonly ServiceFixture fixture;
        private DeviceService Service => fixture.Service;
        private static COMMHelp Client => COMMHelp.Singleton;

        public COMMHelpTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// First throws if no screen config has this section; the null check skips empty slots in
        /// lcdConfigs.
        /// </summary>
        private LcdConfig Screen(string uuid)
        {
            return Service.lcdConfigs.First(c => c != null && c.section == uuid);
        }

        /// <summary>
        /// Parses the first eight hex characters into four bytes, for example "03000000" gives
        /// {0x03, 0, 0, 0}; a shorter string throws.
        /// </summary>
        private static byte[] Uuid(string uuid)
        {
            return Enumerable.Range(0, 4).Select(i => Convert.ToByte(uuid.Substring(2 * i, 2), 16)).ToArray();
        }

        /// <summary>Collects what arrives through callBack until the first command that matches.</summary>
        private static ICombination Receive(Action send, Func<ICombination, bool> match, int timeoutMs = 5000)
        {
            var received = new BlockingCollection<ICombination>();
            // callBack may fire on another thread, so commands go into a BlockingCollection that
            // Take can wait on.
            UdpUtil.ActiveEvent handler = received.Add;
            Client.callBack += handler;
            try
            {
                send();
                return ServiceFixture.Take(received, match, timeoutMs);
            }
            finally
            {
                // Unhooked in finally, even on timeout or a failed send, so later tests don't keep
                // feeding this collection.
                Client.callBack -= handler;
            }
        }

        [Fact]
        public void UpdateLcdConfig_ChangesTheServiceScreenAndTheDevice()
        {
            // The client's own copy of the video screen in slot 1, as WindowLeft builds it.
            var lcd = new LcdConfig(Uuid(ServiceFixture.VideoUuid), 960, 480);
            var service = Screen(ServiceFixture.VideoUuid);
            // Each value is picked to differ from the service's current one, so the asserts below
            // prove a change. For example, StackedMode 2 gives 3 and anything else gives 2, and
            // Rotate 3 wraps to (3 + 1) % 4 = 0.
            int mode = service.StackedMode == 2 ? 3 : 2;
            float opacity = service.DrawOpacity == 0.5f ? 0.25f : 0.5f;
            int rotate = (service.Rotate + 1) % 4;
            int brightness = service.Brightness == 40 ? 60 : 40;
            lcd.StackedMode = mode;
            lcd.DrawOpacity = opacity;
            lcd.Rotate = rotate;
            lcd.Brightness = brightness;

            Assert.True(Client.UpdateLcdConfig(new[] { lcd }, 5000));

            Assert.Equal(mode, service.StackedMode);
            Assert.Equal(opacity, service.DrawOpacity);
            Assert.Equal($"rotate {rotate}\nbrightness {brightness}\n", fixture.Out("slot1-rotate.txt"));
        }

        [Fact]
        public void GetVersion_GivesTheDeviceVersion_NullForAScreenNotThere()
        {
            byte[] version = Client.GetVersion(new LcdConfig(Uuid(ServiceFixture.VideoUuid), 960, 480));

            // The four answer bytes are read as a host-order uint32 and must equal 65536 | 3 =
            // 65539.
            Assert.Equal((1u << 16) | 3, BitConverter.ToUInt32(version, 0));
            // No screen with uuid 03000000 is configured, so the client gives null instead of a
            // version.
            Assert.Null(Client.GetVersion(new LcdConfig(Uuid("03000000"), 320, 320)));
        }

        [Fact]
        public void SetTemperatureType_ChangesTheServiceSetting()
        {
            // Flips 0 to 1 and 1 to 0; the setting is put back on the last line.
            int type = 1 - Service.systemConfig.TemperatureType;

            Assert.True(Client.SetTemperatureType(type));

            Assert.Equal(type, Service.systemConfig.TemperatureType);
            Client.SetTemperatureType(1 - type);
        }

        [Fact]
        public void GetHardwareData_BringsStaticDataThenRunData()
        {
            bool staticFirst = false;
            ICombination run = Receive(Client.GetHardwareData, c =>
            {
                // staticFirst latches once a StaticData answer holding a non-empty JSON array
                // arrives. RunData seen before that is skipped, so the match proves the order.
                staticFirst |= c.cmdType == CommandDirection.ANS && c.Cmd == CommandNo.StaticData && JArray.Parse(Encoding.UTF8.GetString(c.Data)).Count > 0;
                return staticFirst && c.cmdType == CommandDirection.ANS && c.Cmd == CommandNo.RunData;
            });

            Assert.NotNull(run);
            // "packge" is searched for exactly as spelled.
            Assert.Contains(JArray.Parse(Encoding.UTF8.GetString(run.Data)), item => item.ToString().Contains("packge"));
        }

        [Fact]
        public void SetSendLcdNo_BringsPngPreviewsOfThatScreen()
        {
            try
            {
                // The assert runs inside Receive, after the handler is attached, so a preview
                // arriving at once is not missed.
                ICombination preview = Receive(() => Assert.True(Client.SetSendLcdNo(1)), c => c.cmdType == CommandDirection.ASK && c.Cmd == CommandNo.DrawLcdImage);

                Assert.NotNull(preview);
                // These are the first four bytes of the PNG signature.
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, preview.Data.Take(4));
                using (var png = new System.Drawing.Bitmap(new System.IO.MemoryStream(preview.Data)))
                {
                    // The preview of the 960x480 screen: its height by its width when no theme plays.
                    Assert.Equal(960 * 480, png.Width * png.Height);
                }
            }
            finally
            {
                // Put back to 0xff whatever happens, so the shared service's setting does not
                // carry into later tests.
                Client.SetSendLcdNo(0xff);
            }
        }

        [Fact]
        public void GetDevices_GivesTheScreenTable_CheckServiceAnswers()
        {
            Assert.True(Client.CheckService());
            byte[] data = Client.GetDevices();

            // Parsed as WindowLeft.LcdConnect_Changed does: a length, the screen table, the degrees.
            int length = (data[0] << 8) | data[1];
            // The length is big-endian in the first two bytes: 0x00 0x20 gives 32 table bytes, and
            // the degrees follow them.
            byte[] table = data.Skip(2).Take(length).ToArray();
            Assert.True(DllWrapper.GetScreenPixel(table, 1, out int type, out int width, out int height, out byte[] uuid));
            Assert.Equal((0, 960, 480, ServiceFixture.VideoUuid), (type, width, height, uuid.ToUUIDString()));
            // Only slot 1 is configured, so slot 2 must not be found.
            Assert.False(DllWrapper.GetScreenPixel(table, 2, out type, out width, out height, out uuid));
        }

        [Fact]
        public void UpdateLanguage_SwitchesTheReadingNames()
        {
            try
            {
                Assert.True(Client.UpdateLanguage("English"));
                string english = JObject.Parse(System.IO.File.ReadAllText(DeviceService.LanguagePath))["English"]["DataRecordType_TemperatureCPU"].ToString();
                Assert.Equal(english, DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.TemperatureCPU]);
            }
            finally
            {
                // The service's default language is restored even if an assert failed.
                Client.UpdateLanguage(DeviceService.defLanguage);
            }
        }
    }
}
