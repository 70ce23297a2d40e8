/*
 * Turns raw hardware and OS strings into short telemetry labels by lower-casing each input and
 * matching fixed substrings, where each else-if chain keeps its first match. Webcam and microphone
 * lookups instead compare an id or name with the devices that GetDevices reports. They search only
 * the first device class it returns, then fall back to name matching or to the shared marker
 * strings. "None" means no input or no device list, "Other" means a list without a match, and "Not
 * set" means an unclassified CPU or a default.
 */
using Obvoto.BaseClasses;
using static Obvoto.BaseClasses.SystemInfo;
using System.Collections.Generic;

namespace BaseClasses.Analytics.ApplicationInsights
{
    public class Utils
    {
        public static readonly string itemValueNone = "None";
        public static readonly string itemValueNotSet = "Not set";
        public static readonly string itemValueOther = "Other";
        /// <summary>
        /// Device class names passed to GetDevices: GetMicrophoneFromId uses the second, and the
        /// friendly-name lookup uses the first.
        /// </summary>
        private static string uniqueIdServiceName = "MicrophoneIdentification";
        private static string uniqueIdServiceWithName = "MicrophoneNameIdentification";

        /// <summary>
        /// Sorts the caller's list in place and then joins it with "; ": ["b", "a"] becomes ["a",
        /// "b"] and the result is "a; b". An empty list gives "".
        /// </summary>
        public static string CreateSortedItemListString(ref List<string> itemList)
        {
            itemList.Sort();
            string str = "";
            foreach (string item in itemList)
            {
                if (str != "")
                {
                    str += "; ";
                }
                str += item;
            }
            return str;
        }

        /// <summary>
        /// Any exception is swallowed, so the result is "?.?.?.?" whenever the entry assembly or
        /// its version info cannot be read.
        /// </summary>
        public static string GetExecutableVersion()
        {
            string str = "?.?.?.?";
            try
            {
                str = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location).ProductVersion;
            }
            catch { };
            return str;
        }

        /// <summary>
        /// "intel " must be followed by a space in the lower-cased name, while "advanced" may
        /// appear anywhere; anything else yields "Not set".
        /// </summary>
        public static string GetCPUManufacturer(string cpuName)
        {
            cpuName = cpuName.ToLower();
            string manufacturer;
            if (cpuName.Contains("intel "))
            {
                manufacturer = "Intel";
            }
            else if (cpuName.Contains("advanced"))
            {
                manufacturer = "AMD";
            }
            else
            {
                manufacturer = itemValueNotSet;
            }
            return manufacturer;
        }

        public static string GetCPUFamily(string cpuName)
        {
            // Removing "(r)" first turns "Intel(R) Core" into "intel core", which then contains
            // "intel ".
            cpuName = cpuName.ToLower().Replace("(r)", "");
            string family = itemValueNotSet;
            if (cpuName.Contains("intel "))
            {
                family = "Intel";
                // The product-line chain stops at its first match, and an Intel name that matches
                // none of them keeps just "Intel".
                if (cpuName.Contains("i3-"))
                {
                    family += " Core i3";
                }
                else if (cpuName.Contains("i5-"))
                {
                    family += " Core i5";
                }
                else if (cpuName.Contains("i7-"))
                {
                    family += " Core i7";
                }
                else if (cpuName.Contains("i9-"))
                {
                    family += " Core i9";
                }
                else if (cpuName.Contains("pentium"))
                {
                    family += " Pentium";
                }
                else if (cpuName.Contains("celeron"))
                {
                    family += " Celeron";
                }
                else if (cpuName.Contains("xeon"))
                {
                    family += " Xeon";
                }
                else if (cpuName.Contains("atom"))
                {
                    family += " Atom";
                }
                // The generation suffix is added only for i3, i5 and i7 names, and it defaults to
                // " 1st Gen" when no ordinal from "2nd" to "8th" appears. A name with "intel ",
                // "i5-" and "7th" yields "Intel Core i5 7th Gen".
                if (cpuName.Contains("i3-") || cpuName.Contains("i5-") || cpuName.Contains("i7-"))
                {
                    if (cpuName.Contains("8th"))
                    {
                        family += " 8th Gen";
                    }
                    else if (cpuName.Contains("7th"))
                    {
                        family += " 7th Gen";
                    }
                    else if (cpuName.Contains("6th"))
                    {
                        family += " 6th Gen";
                    }
                    else if (cpuName.Contains("5th"))
                    {
                        family += " 5th Gen";
                    }
                    else if (cpuName.Contains("4th"))
                    {
                        family += " 4th Gen";
                    }
                    else if (cpuName.Contains("3rd"))
                    {
                        family += " 3rd Gen";
                    }
                    else if (cpuName.Contains("2nd"))
                    {
                        family += " 2nd Gen";
                    }
                    else
                    {
                        family += " 1st Gen";
                    }
                }
            }
            else if (cpuName.Contains("advanc"))
            {
                family = "AMD";
                if (cpuName.Contains("a4-"))
                {
                    family += " A4";
                }
                else if (cpuName.Contains("a6-"))
                {
                    family += " A6";
                }
                else if (cpuName.Contains("a8-"))
                {
                    family += " A8";
                }
                else if (cpuName.Contains("a10-"))
                {
                    family += " A10";
                }
                else if (cpuName.Contains("a12-"))
                {
                    family += " A12";
                }
                else if (cpuName.Contains("ryzen3"))
                {
                    family += " Ryzen3";
                }
                else if (cpuName.Contains("ryzen5"))
                {
                    family += " Ryzen5";
                }
                else if (cpuName.Contains("ryzen7"))
                {
                    family += " Ryzen7";
                }
                else if (cpuName.Contains("ryzen9"))
                {
                    family += " Ryzen9";
                }
                else if (cpuName.Contains("threadripper"))
                {
                    family += " Threadripper";
                }
                else if (cpuName.Contains("athlon"))
                {
                    family += " Athlon";
                }
                // These three checks are independent, so more than one suffix can be appended: a
                // name containing "ryzen7" and "1000" gives "AMD Ryzen7 1000".
                if (cpuName.Contains("9000"))
                {
                    family += " 9000";
                }
                if (cpuName.Contains("7000"))
                {
                    family += " 7000";
                }
                if (cpuName.Contains("1000"))
                {
                    family += " 1000";
                }
            }
            return family;
        }


        /// <summary>
        /// Ignores its argument and always returns "Windows".
        /// </summary>
        public static string GetOS(string osName)
        {
            return "Windows";
        }
        public static string GetOSFamily(string osName)
        {
            osName = osName.ToLower();
            string family = "Windows";
            // "windows 8.1" has to be tested before "windows 8", because it also contains that
            // text. Any name that matches none of the branches ends as "Windows XP".
            if (osName.Contains("windows 10"))
            {
                family += " 10";
            }
            else if (osName.Contains("windows 8.1"))
            {
                family += " 8.1";
            }
            else if (osName.Contains("windows 8"))
            {
                family += " 8";
            }
            else if (osName.Contains("windows 7"))
            {
                family += " 7";
            }
            else if (osName.Contains("windows vista"))
            {
                family += " Vista";
            }
            else if (osName.Contains("windows server"))
            {
                family += " Server";
            }
            else
            {
                family += " XP";
            }
            return family;
        }

        /// <summary>
        /// Returns "Other" when none of the four substrings appears.
        /// </summary>
        public static string GetGPUBrand(string gpuName)
        {
            gpuName = gpuName.ToLower();
            string brand = itemValueOther;
            if (gpuName.Contains("intel "))
            {
                brand = "Intel";
            }
            else if (gpuName.Contains("amd"))
            {
                brand = "AMD";
            }
            else if (gpuName.Contains("nvidia"))
            {
                brand = "NVIDIA";
            }
            else if (gpuName.Contains("microsoft"))
            {
                brand = "Microsoft";
            }
            return brand;
        }

        /// <summary>
        /// cpuName is compared without lower-casing, so its checks match only lower-case text. Its
        /// default of "" never matches.
        /// </summary>
        public static string GetGPUFamily(string gpuName, string cpuName = "")
        {
            gpuName = gpuName.ToLower().Replace("(r)", "");
            string family = itemValueOther;
            if (gpuName.Contains("intel "))
            {
                family = "Intel";
                // Any Intel name without "uhd" is labelled " HD".
                if (gpuName.Contains("uhd"))
                {
                    family += " UHD";
                }
                else
                {
                    family += " HD";
                }
            }
            else if (gpuName.Contains("amd"))
            {
                family = "AMD";
                // For an AMD GPU, a CPU name with both "i7-" and "8th" takes precedence over the
                // radeon and vega checks and selects one of the " UHD GT" suffixes.
                if (cpuName.Contains("i7-") && cpuName.Contains("8th"))
                {
                    if (cpuName.Contains("i7-8809g"))
                    {
                        family += " UHD GT2";
                    }
                    else if (cpuName.Contains("i7-8706g"))
                    {
                        family += " UHD GT1.5";
                    }
                    else
                    {
                        family += " UHD GT1";
                    }
                }
                else if (gpuName.Contains("radeon"))
                {
                    family += " Radeon";
                }
                else if (gpuName.Contains("vega"))
                {
                    family += " Vega";
                }
                else
                {
                    family += " Other";
                }
            }
            else if (gpuName.Contains("nvidia"))
            {
                family = "NVIDIA";
                if (gpuName.Contains("geforce"))
                {
                    family += " GeForce";
                }
                else
                {
                    family += " Other";
                }
            }
            else if (gpuName.Contains("microsoft"))
            {
                family = "Microsoft";
                if (gpuName.Contains("basic"))
                {
                    family += " Basic";
                }
                else
                {
                    family += " Generic";
                }
            }
            return family;
        }

        /// <summary>
        /// Returns true only when a camera with the same vid_ and pid_ segments is found, and then
        /// takes brand and model from that device. An empty id gives "None"/"None" and false. A
        /// camera list with no match gives "Other"/"Other" and false. No camera class at all leaves
        /// "None" and returns false.
        /// </summary>
        public static bool GetWebcamNameAndManufacturerFromId(string webcamId, out string webcamBrand, out string webcamModel)
        {
            webcamBrand = itemValueNone;
            webcamModel = itemValueNone;

            if (string.IsNullOrEmpty(webcamId))
            {
                return false;
            }

            // Splitting on backslash and ampersand isolates the id segments:
            // "usb\vid_1234&pid_abcd&mi_00" gives "vid_1234" and "pid_abcd". When several segments
            // contain a token, the last one wins.
            var webcamIdSplit = webcamId.ToLower().Split('\\', '&');

            string webcamIdVid = "";
            string webcamIdPid = "";

            foreach (var webcamIdPart in webcamIdSplit)
            {
                if (webcamIdPart.Contains("vid_"))
                {
                    webcamIdVid = webcamIdPart;
                }
                else if (webcamIdPart.Contains("pid_"))
                {
                    webcamIdPid = webcamIdPart;
                }
            }

            // Only the first class in the returned list is searched.
            System.Collections.Generic.List<SystemInfoDeviceClass> devices = GetDevices("Camera");

            if (devices.Count > 0)
            {
                foreach (SystemInfoDevice device in devices[0].devices)
                {
                    var deviceIdSplit = device.deviceId.ToLower().Split('\\', '&');

                    string idVid = "";
                    string idPid = "";

                    foreach (var deviceIdPart in deviceIdSplit)
                    {
                        if (deviceIdPart.Contains("vid_"))
                        {
                            idVid = deviceIdPart;
                        }
                        else if (deviceIdPart.Contains("pid_"))
                        {
                            idPid = deviceIdPart;
                        }
                    }

                    // An id with no vid_ or pid_ segment compares as two empty strings, so it
                    // matches the first device that also lacks both.
                    if (webcamIdVid == idVid && webcamIdPid == idPid)
                    {
                        webcamBrand = device.manufacturer;
                        webcamModel = device.name;
                        return true;
                    }
                }
                webcamBrand = itemValueOther;
                webcamModel = itemValueOther;
            }
            return false;
        }

        /// <summary>
        /// Returns the first device whose id contains microphoneId, compared case-insensitively. An
        /// empty id or no match gives null.
        /// </summary>
        private static SystemInfoDevice GetMicrophoneFromId(string microphoneId)
        {
            if (!string.IsNullOrEmpty(microphoneId))
            {
                System.Collections.Generic.List<SystemInfoDeviceClass> devices =
                    GetDevices(uniqueIdServiceWithName);

                if (devices.Count > 0)
                {
                    foreach (SystemInfoDevice device in devices[0].devices)
                    {
                        if (device.deviceId.ToLower().Contains(microphoneId.ToLower()))
                        {
                            return device;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A device that is not found gives "None" and false. A device found with an empty name
        /// gives "Other" and true. Otherwise the device's manufacturer and name are returned with
        /// true.
        /// </summary>
        public static bool GetMicrophoneNameFromId(string microphoneId, out string microphoneBrand, out string microphoneModel)
        {
            SystemInfoDevice device = GetMicrophoneFromId(microphoneId);

            if (device == null)
            {
                microphoneBrand = itemValueNone;
                microphoneModel = itemValueNone;
                return false;
            }
            if (string.IsNullOrEmpty(device.name))
            {
                microphoneBrand = itemValueOther;
                microphoneModel = itemValueOther;
            }
            else
            {
                microphoneBrand = device.manufacturer;
                microphoneModel = device.name;
            }
            return true;
        }

        /// <summary>
        /// True exactly when GetMicrophoneFromId finds a device, using the same case-insensitive
        /// substring match on the id.
        /// </summary>
        public static bool IsMicrophoneWithIdAvailable(string microphoneId)
        {
            SystemInfoDevice device = GetMicrophoneFromId(microphoneId);
            return (device != null);
        }

        /// <summary>
        /// Tries a case-sensitive two-way substring match against the device names of the first
        /// class, then falls back to the keyword table. It returns false only when that table
        /// yields "Other".
        /// </summary>
        public static bool GetMicrophoneBrandFromFriendlyNamePropertyKey(string microphoneName, out string microphoneBrand)
        {
            microphoneBrand = itemValueNone;

            List<SystemInfoDeviceClass> devices = GetDevices(uniqueIdServiceName);
            if (devices.Count > 0)
            {
                foreach (SystemInfoDevice device in devices[0].devices)
                {
                    // Either name may contain the other, so an empty microphoneName is contained
                    // in every device name and matches the first device.
                    if (device.name.Contains(microphoneName) || microphoneName.Contains(device.name))
                    {
                        microphoneBrand = device.manufacturer;
                        return true;
                    }
                }
            }
            // Reached when no device matched or the list was empty; this overwrites the initial
            // "None".
            microphoneBrand = GetMicrophoneBrandFromName(microphoneName);

            return (microphoneBrand != itemValueOther);
        }

        /// <summary>
        /// Tests lower-cased keywords in a fixed order and returns the brand of the first one
        /// found, so an earlier keyword wins when several appear. Keywords with a trailing space
        /// match only when another word follows. "USB Advanced Audio Device" returns "Generic", and
        /// a name with no keyword returns "Other".
        /// </summary>
        public static string GetMicrophoneBrandFromName(string microphoneName)
        {
            microphoneName = microphoneName.ToLower();
            string brand = itemValueOther;
            if (microphoneName.Contains("wo "))
            {
                brand = "beyerdynamic";
            }
            else if (microphoneName.Contains("parrot "))
            {
                brand = "Parrot";
            }
            else if (microphoneName.Contains("tascam "))
            {
                brand = "TASCAM";
            }
            else if (microphoneName.Contains("plantronics "))
            {
                brand = "Plantronics";
            }
            else if (microphoneName.Contains("yeti"))
            {
                brand = "Blue";
            }
            else if (microphoneName.Contains("rode"))
            {
                brand = "RØDE";
            }
            else if (microphoneName.Contains("corsair "))
            {
                brand = "Corsair";
            }
            else if (microphoneName.Contains("zoom"))
            {
                brand = "Zoom";
            }
            else if (microphoneName.Contains("shure"))
            {
                brand = "Shure";
            }
            else if (microphoneName.Contains("samson "))
            {
                brand = "Samson";
            }
            else if (microphoneName.Contains("lg "))
            {
                brand = "LG";
            }
            else if (microphoneName.Contains("steelseries"))
            {
                brand = "SteelSeries";
            }
            else if (microphoneName.Contains("logitech"))
            {
                brand = "Logitech";
            }
            else if (microphoneName.Contains("schiit"))
            {
                brand = "Schiit Audio";
            }
            else if (microphoneName.Contains("hyperx"))
            {
                brand = "HyperX";
            }
            else if (microphoneName.Contains("usb advanced"))
            {
                brand = "Generic";
            }
            else if (microphoneName.Contains("razer"))
            {
                brand = "Razer";
            }
            else if (microphoneName.Contains("behringer"))
            {
                brand = "Behringer";
            }
            else if (microphoneName.Contains("ter "))
            {
                brand = "SMALLRIG";
            }
            else if (microphoneName.Contains("blackmagic"))
            {
                brand = "BlackMagic";
            }
            else if (microphoneName.Contains("antlion"))
            {
                brand = "AntLion Audio";
            }
            else if (microphoneName.Contains("turtle"))
            {
                brand = "Turtle Beach";
            }
            else if (microphoneName.Contains("creative"))
            {
                brand = "Creative";
            }
            else if (microphoneName.Contains("bose "))
            {
                brand = "BOSE";
            }
            else if (microphoneName.Contains("polycom "))
            {
                brand = "Polycom";
            }
            else if (microphoneName.Contains("jabra "))
            {
                brand = "Jabra";
            }
            else if (microphoneName.Contains("panasonic "))
            {
                brand = "Panasonic";
            }
            else if (microphoneName.Contains("y210"))
            {
                brand = "Mackie";
            }
            else if (microphoneName.Contains("cad audio "))
            {
                brand = "CAD Audio";
            }
            else if (microphoneName.Contains("cougar "))
            {
                brand = "Cougar";
            }
            else if (microphoneName.Contains("kensington "))
            {
                brand = "Kensington";
            }
            else if (microphoneName.Contains("tripcaster"))
            {
                brand = "Telefunken";
            }
            else if (microphoneName.Contains("wiiu"))
            {
                brand = "Nintendo";
            }
            return brand;
        }
    }
}
