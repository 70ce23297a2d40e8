/*
 * Collects a snapshot of the host machine when constructed and exposes it as data-contract members
 * with snake_case names. The constructor first queries WMI's Win32_ComputerSystem for model, SKU
 * number and manufacturer. It then reads the OS version through SystemInfo, the primary screen
 * size, UI culture, current region, UTC offset and OS architecture. Members that are still null
 * are left out of serialized output because every data member sets EmitDefaultValue to false. The
 * platform is kept as an enum but serialized only as its name, through a private string property.
 */
using System;
using System.Management;


namespace Obvoto.BaseClasses
{
    [System.Runtime.Serialization.DataContract()]
    public class MParticleDeviceInfo
    {
        /// <summary>
        /// Product
        /// </summary>

        private string product;
        /// <summary>
        /// Device
        /// </summary>
        private string device;
        /// <summary>
        /// DeviceManufacturer
        /// </summary>
        private string deviceManufacturer;
        private MParticlePlatform platform;
        private string osVersion;

        private int? screenWidth;
        private int? screenHeight;
        private string localeLanguage;
        private string localeCountry;
        private int? timeZoneOffset;
        private string cpuArchitecture;

        public MParticleDeviceInfo()
        {

            // Any WMI failure is swallowed, including a null property value making ToString throw.
            // Fields not yet assigned then stay null and drop out of the serialized output.
            try
            {
                using (ManagementClass myComputerObject = new ManagementClass("Win32_ComputerSystem"))
                {
                    using (ManagementObjectCollection moc = myComputerObject.GetInstances())
                    {

                        // Only the first instance is read: break exits after its three properties
                        // are copied. The using blocks then dispose the collection and the class.
                        foreach (ManagementObject mo in moc)
                        {
                            product = mo["Model"].ToString();
                            device = mo["SystemSKUNumber"].ToString();
                            deviceManufacturer = mo["Manufacturer"].ToString();
                            break;
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            platform = MParticlePlatform.out_of_band;
            osVersion = SystemInfo.GetOSVersionForAnalytics();
            screenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            screenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            localeLanguage = System.Globalization.CultureInfo.CurrentUICulture.Name;
            // The region code is upper-cased, so "US" is emitted whatever casing the region
            // reports.
            localeCountry = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName.ToUpper();
            // Casting TotalHours to int truncates toward zero, so +5:30 becomes 5 and -3:30
            // becomes -3. Because the offset is taken for DateTime.Now, it includes any daylight
            // saving in effect.
            timeZoneOffset = (int)TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalHours;
            // The enum name is lower-cased, so X64 becomes "x64" and Arm64 becomes "arm64".
            cpuArchitecture = System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString().ToLower();
        }

        /// <summary>
        /// Product
        /// </summary>

        [System.Runtime.Serialization.DataMember(Name = "product", EmitDefaultValue = false)]
        public string Product
        {
            get { return product; }
            set { product = value; }
        }

        /// <summary>
        /// Device
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "device", EmitDefaultValue = false)]
        public string Device
        {
            get { return device; }
            set { device = value; }
        }

        /// <summary>
        /// DeviceManufacturer
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "device_manufacturer", EmitDefaultValue = false)]
        public string DeviceManufacturer
        {
            get { return deviceManufacturer; }
            set { deviceManufacturer = value; }
        }

        /// <summary>
        /// Private and not a data member, so serializers reach it only through PlatformString.
        /// </summary>
        private MParticlePlatform Platform
        {
            get { return platform; }
            set { platform = value; }
        }

        /// <summary>
        /// The getter turns the enum into its name, so out_of_band is written as "out_of_band". The
        /// setter discards what it is given, so a deserialized "platform" string never reaches the
        /// platform field.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "platform", EmitDefaultValue = false)]
        private string PlatformString
        {
            get { return System.Enum.GetName(typeof(MParticlePlatform), Platform); }

            // ReSharper disable once ValueParameterNotUsed
            // ReSharper disable once UnusedParameter.Local
            set
            {
                // Do not assign this value - this is a private property for serialization
            }
        }

        [System.Runtime.Serialization.DataMember(Name = "os_version", EmitDefaultValue = false)]
        public string OSVersion
        {
            get { return osVersion; }
            set { osVersion = value; }
        }

        [System.Runtime.Serialization.DataMember(Name = "screen_width", EmitDefaultValue = false)]
        public int? ScreenWidth
        {
            get { return screenWidth; }
            set { screenWidth = value; }
        }

        [System.Runtime.Serialization.DataMember(Name = "screen_height", EmitDefaultValue = false)]
        public int? ScreenHeight
        {
            get { return screenHeight; }
            set { screenHeight = value; }
        }

        [System.Runtime.Serialization.DataMember(Name = "locale_language", EmitDefaultValue = false)]
        public string LocaleLanguage
        {
            get { return localeLanguage; }
            set { localeLanguage = value; }
        }

        [System.Runtime.Serialization.DataMember(Name = "locale_country", EmitDefaultValue = false)]
        public string LocaleCountry
        {
            get { return localeCountry; }
            set { localeCountry = value; }
        }

        /// <summary>
        /// The default value of int? is null, not 0, so a UTC offset of 0 is still emitted; only an
        /// unset offset is omitted.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "timezone_offset", EmitDefaultValue = false)]
        public int? TimezoneOffset
        {
            get { return timeZoneOffset; }
            set { timeZoneOffset = value; }
        }

        [System.Runtime.Serialization.DataMember(Name = "cpu_architecture", EmitDefaultValue = false)]
        public string CPUArchitecture
        {
            get { return cpuArchitecture; }
            set { cpuArchitecture = value; }
        }
    }
}
