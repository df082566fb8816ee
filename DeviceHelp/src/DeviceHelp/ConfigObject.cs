/*
 * Maps the public writable properties of a derived settings class to keys of one INI section. The
 * constructor reads each saved key into its property by reflection, Write stores one value as
 * invariant text, and SetValue applies a JSON object's keys the same way. Derived setters call
 * Write only while IsSave is true. Load turns IsSave off while it reads, so loading never writes
 * back what it just read.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace DeviceHelp
{
    /// <summary>
    /// 配置基类：每个属性保存在INI文件 section 下与属性同名的键中
    /// </summary>
    public class ConfigObject
    {
        //配置文件目录（服务端和客户端共用）
        public static string defConfigPath = AppDomain.CurrentDomain.BaseDirectory;
        //主题文件目录
        public static string defThemePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Themes");

        public static bool CreateDirectory()
        {
            return Ralsario.RalsarioHelp.CreateDirectory(new string[] { defConfigPath, defThemePath });
        }

        public string section { get; }
        public string filePath { get; }
        //是否保存修改
        public bool IsSave { get; set; }

        public ConfigObject(string filePath, string section)
        {
            this.filePath = filePath;
            this.section = section;
            IsSave = false;
            // Runs before the derived constructor body but after the derived field initializers,
            // so a derived setter called from here already sees its fields' defaults.
            Load();
        }

        //读取已保存的键到同名属性
        protected void Load()
        {
            bool isSave = IsSave;
            IsSave = false;
            try
            {
                foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    // Skips get-only properties such as section and filePath, and indexers, none
                    // of which can take a single stored value.
                    if (!property.CanWrite || property.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }
                    string value = ReadWriteINI.ReadIniData(section, property.Name, null, filePath);
                    if (value != null)
                    {
                        SetProperty(property, value);
                    }
                }
            }
            finally
            {
                // Restoring the saved flag also overrides any IsSave key the loop may have read
                // from the file.
                IsSave = isSave;
            }
        }

        private void SetProperty(PropertyInfo property, object value)
        {
            // A value that fails to convert is dropped, and the property keeps its current value.
            try
            {
                Type type = property.PropertyType;
                string text = value.ToString();
                if (type == typeof(Color))
                {
                    // Colors are stored as eight hex digits of ToArgb, as Write produces them:
                    // opaque red is "FFFF0000", which parses to -65536, and FromArgb turns that
                    // back into the same color.
                    property.SetValue(this, Color.FromArgb(int.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture)));
                }
                else if (type == typeof(string))
                {
                    property.SetValue(this, text);
                }
                else
                {
                    property.SetValue(this, Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
                }
            }
            catch (Exception)
            {
            }
        }

        public void Write(string key, object value)
        {
            string text;
            if (value is Color color)
            {
                text = color.ToArgb().ToString("X8");
            }
            else if (value is float single)
            {
                // "R" keeps enough digits for the float to read back to the same value.
                text = single.ToString("R", CultureInfo.InvariantCulture);
            }
            else
            {
                text = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            ReadWriteINI.WriteIniData(section, key, text, filePath);
        }

        //按JSON中的键设置同名属性
        public void SetValue(JObject json)
        {
            foreach (var item in json)
            {
                PropertyInfo property = GetType().GetProperty(item.Key);
                // The lookup is by exact property name, so a key without a matching public
                // writable property is ignored, including the "section" key, since section is
                // get-only.
                if (property != null && property.CanWrite && item.Value != null)
                {
                    // Float tokens are formatted with the invariant culture so that
                    // Convert.ChangeType, also invariant, reads them back whatever the machine's
                    // culture.
                    SetProperty(property, item.Value.Type == JTokenType.Float ? item.Value.ToObject<double>().ToString(CultureInfo.InvariantCulture) : item.Value.ToString());
                }
            }
        }
    }
}
