/*
 * Holds service-wide settings (fan and light flow flags, temperature unit, local port) on top of
 * ConfigObject, using its IsSave flag and Write method. Each setter ignores a value equal to the
 * current one. When IsSave is set, it calls Write with the property name as key, so only real
 * changes are passed on to storage.
 */
namespace DeviceHelp
{
    public class SystemConfig : ConfigObject
    {
        private bool fanMotherboard = false;
        public bool FanMotherboard
        {
            get
            {
                return fanMotherboard;
            }
            set
            {
                if (fanMotherboard == value)
                {
                    return;
                }
                fanMotherboard = value;
                if (IsSave)
                {
                    Write("FanMotherboard", value);
                }
            }
        }
        private bool lightMotherboard = false;
        public bool LightMotherboard
        {
            get
            {
                return lightMotherboard;
            }
            set
            {
                if (lightMotherboard == value)
                {
                    return;
                }
                lightMotherboard = value;
                if (IsSave)
                {
                    Write("LightMotherboard", value);
                }
            }
        }
        private int temperatureType = 0;
        public int TemperatureType
        {
            get
            {
                return temperatureType;
            }
            set
            {
                if (temperatureType ==value)
                {
                    return;
                }
                temperatureType = value;
                if (IsSave)
                {
                    Write("TemperatureType", value);
                }
            }
        }
        /// <summary>
        /// Default port, used until LocalPort is set to another value.
        /// </summary>
        public static readonly int defLocalPort = 61602;
        private int localPort = SystemConfig.defLocalPort;
        public int LocalPort
		{
            get
            {
                return localPort;
            }
            set
            {
                if (localPort == value)
                {
                    return;
                }
                localPort = value;
                if (IsSave)
                {
                    Write("LocalPort", value);
                }
            }
		}
        public SystemConfig(string filePath, string section) : base(filePath, section)
        {
        }
        /// <summary>
        /// Uses config.ini under ConfigObject.defConfigPath, with "config" as the section.
        /// </summary>
        public SystemConfig() : base(System.IO.Path.Combine(ConfigObject.defConfigPath, "config.ini"), "config")
        {
        }
    }
}
