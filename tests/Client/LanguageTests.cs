/*
 * Checks that loading each section of the shipped language.txt through LanguageNotify.Singleton
 * sets every writable property to that section's string of the same name, and also updates the
 * reading names in DrawStackedHelp.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using StackedGraphics;
using Xunit;

namespace ValvoLio.Tests.Client
{
    public class LanguageTests
    {
        [Fact]
        public void TheShippedFileSwitchesEveryStringAndTheReadingNames()
        {
            // LanguageNotify reads BaseDirectory + "language.txt"; under xunit on Mono BaseDirectory has no
            // trailing separator, so the shipped file is put where that path points.
            string shipped = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "language.txt");
            string read = System.AppDomain.CurrentDomain.BaseDirectory + "language.txt";
            if (read != shipped)
            {
                File.Copy(shipped, read, true);
            }
            var file = JObject.Parse(File.ReadAllText(shipped));
            var language = LanguageNotify.Singleton;
            foreach (var name in new[] { "English", "Chinese" })
            {
                var section = (JObject)file[name];
                language.LoadConfig(name);
                // Every public property with a setter must carry the section's string under its
                // own name; a missing key yields null and fails the test.
                foreach (var property in typeof(LanguageNotify).GetProperties())
                {
                    if (property.CanWrite)
                    {
                        Assert.Equal((string)section[property.Name], (string)property.GetValue(language));
                    }
                }
                Assert.Equal((string)section["DataRecordType_TemperatureCPU"], DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.TemperatureCPU]);
                Assert.Equal((string)section["DataRecordType_ClockTime"], DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.ClockTime]);
            }
            Assert.Equal("System", (string)file["English"]["Title_BtnSystemInfo"]);
            // Chinese was loaded last, so the singleton still holds its strings.
            Assert.Equal("系统", language.Title_BtnSystemInfo);
        }
    }
}
