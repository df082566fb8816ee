/*
 * Gives the layout classes a common JSON save and load, plus shared helpers. ToIDrawStacked reads
 * the stored stackedType number to pick which of the seven classes to create, then fills that
 * object from the same JSON. The two protected helpers forward to DrawStackedHelp.
 */
using System;
using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace StackedGraphics
{
    /// <summary>
    /// Base of DrawStacked0..6. A layout is saved as one line of JSON holding its public
    /// properties, stackedType included, and read back as the concrete layout of that type.
    /// </summary>
    public abstract class DrawStackedObject : IDrawStacked
    {
        public DrawStackedType stackedType { get; protected set; }

        public abstract SKBitmap GetBitmap(DataRecord[] datas, Color backColor, int temperatureType, int lcdWidth, int lcdHeight);

        public static float CelsiusToFahrenheit(float celsius)
        {
            // For example, 100 °C gives 100 * 9 / 5 + 32 = 212 °F, all in float arithmetic.
            return celsius * 9 / 5 + 32;
        }

        public string SaveString()
        {
            return JsonConvert.SerializeObject(this, Formatting.None);
        }

        public static IDrawStacked ToIDrawStacked(string value)
        {
            var json = JObject.Parse(value);
            DrawStackedObject stacked;
            // stackedType is stored as its number, so it is read back as an int; a number outside
            // Mode0..Mode6 throws ArgumentException.
            switch ((DrawStackedType)json.Value<int>("stackedType"))
            {
                case DrawStackedType.Mode0: stacked = new DrawStacked0(); break;
                case DrawStackedType.Mode1: stacked = new DrawStacked1(); break;
                case DrawStackedType.Mode2: stacked = new DrawStacked2(); break;
                case DrawStackedType.Mode3: stacked = new DrawStacked3(); break;
                case DrawStackedType.Mode4: stacked = new DrawStacked4(); break;
                case DrawStackedType.Mode5: stacked = new DrawStacked5(); break;
                case DrawStackedType.Mode6: stacked = new DrawStacked6(); break;
                default: throw new ArgumentException("stackedType");
            }
            using (var reader = json.CreateReader())
            {
                // Replace makes saved lists and objects take the place of those the constructor
                // created, rather than being merged into them. With Json.NET's default setting, a
                // list filled by the constructor would get the saved items appended.
                JsonSerializer.Create(new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace })
                    .Populate(reader, stacked);
            }
            return stacked;
        }

        /// <summary>
        /// DrawStacked4 calls these helpers unqualified; they forward to the extension methods.
        /// </summary>
        protected static float FormatRate(float value, DataRecordType dataType)
        {
            return DrawStackedHelp.FormatRate(value, dataType);
        }

        protected static DataRecord DrawStackedItemSearch(DataRecord[] datas, int dataType)
        {
            return DrawStackedHelp.DrawStackedItemSearch(datas, dataType);
        }
    }
}
