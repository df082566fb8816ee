/*
 * ConfigFolderTest points the static ConfigObject paths at a fresh temp folder before each test,
 * then restores them and deletes the folder afterwards. The shared collection keeps these tests
 * from overlapping on those static paths. ConfigTests write settings through one object and read
 * them back through a new one. They cover LcdConfig, SystemConfig, JSON input via SetValue, the
 * matching rules of ReadWriteINI, and FanConfig's curve.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using global::DeviceHelp;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ValvoLio.Tests.DeviceHelp
{
    /// <summary>
    /// The settings classes put their files under ConfigObject.defConfigPath: every test of this
    /// collection points it at one temp folder of its own and they run one after another.
    /// </summary>
    [Collection("ConfigObject paths")]
    public abstract class ConfigFolderTest : IDisposable
    {
        /// <summary>
        /// xunit builds a new instance for each test, so each test gets its own folder name, 32 hex
        /// digits with no dashes.
        /// </summary>
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "devicehelp-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so the old paths are saved before
        /// being overwritten.
        /// </summary>
        readonly string oldConfigPath = ConfigObject.defConfigPath, oldThemePath = ConfigObject.defThemePath;

        protected ConfigFolderTest()
        {
            ConfigObject.defConfigPath = dir;
            ConfigObject.defThemePath = Path.Combine(dir, "Themes");
            Assert.True(ConfigObject.CreateDirectory());
        }

        public void Dispose()
        {
            ConfigObject.defConfigPath = oldConfigPath;
            ConfigObject.defThemePath = oldThemePath;
            Directory.Delete(dir, true);
        }
    }

    public class ConfigTests : ConfigFolderTest
    {
        [Fact]
        public void SettingsWrittenAreReadBackByNewObjects()
        {
            byte[] uuid = { 0x01, 0xAB, 0xCD, 0xEF };
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the decimal separator is a comma. Values written then must still read
            // back as 0.35 after the culture is restored.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // With IsSave true the setters write to the file; a new object reads it back, and
                // its own IsSave is false.
                var lcd = new LcdConfig(uuid, 480, 480) { IsSave = true };
                lcd.Rotate = 2;
                lcd.CpuLoad = true;
                lcd.BackOpacity = 0.35f;
                lcd.ForeColor = Color.FromArgb(128, 10, 20, 30);
                lcd.ImagePath = Path.Combine(ConfigObject.defThemePath, "480_480", "a.th");
                lcd.SetLcdName("Desk");
                var system = new SystemConfig(Path.Combine(dir, "config.ini"), "config") { IsSave = true };
                system.LocalPort = 61700;
                system.FanMotherboard = true;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            var again = new LcdConfig(uuid, 480, 480);
            Assert.Equal(2, again.Rotate);
            Assert.True(again.CpuLoad);
            Assert.Equal(0.35f, again.BackOpacity);
            Assert.Equal(Color.FromArgb(128, 10, 20, 30).ToArgb(), again.ForeColor.ToArgb());
            Assert.Equal(Path.Combine(ConfigObject.defThemePath, "480_480", "a.th"), again.ImagePath);
            Assert.Equal("Desk", again.LcdName);
            Assert.False(again.IsSave);
            // Uuid 02000000 was never written, so its BackState is the default.
            Assert.Equal(1, new LcdConfig(new byte[] { 0x02, 0, 0, 0 }, 480, 480).BackState);
            var systemAgain = new SystemConfig(Path.Combine(dir, "config.ini"), "config");
            Assert.Equal(61700, systemAgain.LocalPort);
            Assert.True(systemAgain.FanMotherboard);
            Assert.False(systemAgain.LightMotherboard);
        }

        [Fact]
        public void SetValueFromJsonSetsAndSavesTheNamedProperties()
        {
            byte[] uuid = { 0x00, 0x11, 0x22, 0x33 };
            var lcd = new LcdConfig(uuid, 960, 480) { IsSave = true };
            // The "section" key and the unknown key sit beside real properties; the call must not
            // throw, and the named values must be saved.
            lcd.SetValue(JObject.Parse("{\"section\":\"00112233\",\"Rotate\":3,\"DrawOpacity\":0.5,\"DrawState\":0,\"TimeDigital\":true,\"Unknown\":1}"));

            Assert.Equal(3, lcd.Rotate);
            Assert.Equal(0.5f, lcd.DrawOpacity);
            var again = new LcdConfig(uuid, 960, 480);
            Assert.Equal(3, again.Rotate);
            Assert.Equal(0, again.DrawState);
            Assert.True(again.TimeDigital);
        }

        [Fact]
        public void IniKeysMatchWholeNamesWithinTheirOwnSection()
        {
            string file = Path.Combine(dir, "rules.ini");
            ReadWriteINI.WriteIniData("a", "Rotate", "1", file);
            ReadWriteINI.WriteIniData("b", "Rotate", "2", file);
            ReadWriteINI.WriteIniData("a", "RotateMore", "3", file);
            // Rewriting a key replaces its value in place, so the file still holds one Rotate line
            // in section a.
            ReadWriteINI.WriteIniData("a", "Rotate", "4", file);

            Assert.Equal("4", ReadWriteINI.ReadIniData("a", "Rotate", "x", file));
            Assert.Equal("2", ReadWriteINI.ReadIniData("b", "Rotate", "x", file));
            Assert.Equal("3", ReadWriteINI.ReadIniData("a", "RotateMore", "x", file));
            // "Rot" is only a prefix of a key, so it does not match and the default comes back.
            Assert.Equal("x", ReadWriteINI.ReadIniData("a", "Rot", "x", file));
            Assert.Equal("x", ReadWriteINI.ReadIniData("c", "Rotate", "x", file));
            Assert.Equal("x", ReadWriteINI.ReadIniData("b", "RotateMore", "x", file));
            // An empty key is refused and leaves the file unchanged, as the final check of its
            // lines shows.
            Assert.False(ReadWriteINI.WriteIniData("a", "", "5", file));
            Assert.Equal(new[] { "[a]", "Rotate=4", "RotateMore=3", "[b]", "Rotate=2" }, File.ReadAllLines(file));
        }

        [Fact]
        public void FanCurveGivesPercentBelowBetweenAndAboveItsPointsAndRereadsItsFile()
        {
            var fan = new FanConfig(2) { IsSave = true };
            // Pairs of input:percent. Below 40 the first percent holds; between points it
            // interpolates linearly, for example 50 gives 20 + (10/20)·40 = 40; above 80 it stays
            // at 100.
            fan.Curve = "40:20,60:60,80:100";
            Assert.Equal(20, fan.GetPercent(10));
            Assert.Equal(40, fan.GetPercent(50));
            Assert.Equal(80, fan.GetPercent(70));
            Assert.Equal(100, fan.GetPercent(95));

            // The file is changed behind the object's back; ReadConfig rereads it, so 40 gives 10
            // + (10/20)·80 = 50.
            ReadWriteINI.WriteIniData("fan2", "Curve", "30:10,50:90", Path.Combine(dir, "FanConfig.ini"));
            fan.ReadConfig();
            Assert.Equal(50, fan.GetPercent(40));
            // A fan whose curve was never written gives 30 at 0.
            Assert.Equal(30, new FanConfig(1).GetPercent(0));
        }
    }
}
