/*
 * Holds one saved or discovered light device and decides how such records relate to each other.
 * DeviceInfo carries the XML-persisted fields plus runtime availability state. The extension class
 * compares two records by connection identity (unique id, device path, IP) or by persistent
 * identity (unique id, serial number, device path, MAC part of the unique id). It ranks several
 * persisted matches with a score so the fullest record wins, decides when a stored unique id
 * should be replaced by a rediscovered one, and filters records through IsSupported. MAC values
 * are parsed from the last parenthesised part of UniqueID, so every MAC-based check depends on
 * that id format.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using ControlCenter.Configuration;
using ControlCenter.Helper.Utils;

namespace ControlCenter.Models
{
    /// <summary>
    /// Persisted device record. Properties without XmlIgnore are written by XmlSerializer, while
    /// IsAvailable, PingTimeoutCounter and LastSeen are runtime state only.
    /// </summary>
    public class DeviceInfo
    {
        public string Name { get; set; }
        public string UserDefinedName { get; set; }
        /// <summary>
        /// MAC-based matching reads the text inside the last pair of parentheses of this id, so
        /// changing its format affects HasSameMacAddress, ShouldMigrateUniqueId and the preference
        /// score.
        /// </summary>
        public string UniqueID { get; set; }
        public bool IsHidden { get; set; }
        public string HostName { get; set; }
        public string DNSSuffix { get; set; }
        public string IpAddress { get; set; }
        public string DevicePath { get; set; }
        public string ServiceType { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        /// <summary>
        /// Read as a WiFiAccessoryType value; HasValidDeviceType rejects zero, negatives and values
        /// the enum does not define.
        /// </summary>
        public int DeviceType { get; set; }

        /// <summary>
        /// XmlSerializer leaves the element out while the value equals the DefaultValue, so false
        /// is never written.
        /// </summary>
        [DefaultValue(false)]
        public bool LightStripIsTemperatureColorSelected { get; set; }

        /// <summary>
        /// The getter returns null and ShouldSerializeLightStripFavoritesGenerated returns false,
        /// so this element is never written; when read XML contains it with true, deserialisation
        /// calls the setter, which seeds GeneratedSceneIds.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool? LightStripFavoritesGenerated
        {
            get => null;
            set
            {
                // historically this was set at once so the others would be all `true` or all `null`
                if(value is not true) return;

                // The branch depends on DeviceType, so it only picks the right list when
                // DeviceType was assigned before this setter runs. The type compared here gets a
                // fixed list of twelve scene ids and every other type gets
                // Globals.LightStripSceneDefaultIds. UnionWith adds only ids not yet present, so a
                // repeated true leaves the set unchanged.
                if((WiFiAccessoryType)DeviceType == WiFiAccessoryType.ObvotoLightStrip)
                {
                    GeneratedSceneIds.UnionWith(
                        [
                            "com.elmetec.cc.sc.comet",
                            "com.elmetec.cc.sc.dynamic",
                            "com.elmetec.cc.sc.flow",
                            "com.elmetec.cc.sc.fusion",
                            "com.elmetec.cc.sc.glitch",
                            "com.elmetec.cc.sc.kaleidoscope",
                            "com.elmetec.cc.sc.pendulum",
                            "com.elmetec.cc.sc.rainbow-pro",
                            "com.elmetec.cc.sc.spectrum",
                            "com.elmetec.cc.sc.stargazer",
                            "com.elmetec.cc.sc.trailblazer",
                            "com.elmetec.cc.sc.trickle",
                        ]);
                }
                else
                    GeneratedSceneIds.UnionWith(Globals.LightStripSceneDefaultIds);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeLightStripFavoritesGenerated() => false;

        [DefaultValue(false)]
        public bool DeviceSettingsLightStripIsTemperatureColorDefault { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// Starts as an empty list, so code that reads it after construction does not need a null
        /// check.
        /// </summary>
        public List<FavoriteColor> FavoriteColors { get; set; } = [];

        /// <summary>
        /// Each entry is written as a SceneId element, and ShouldSerializeSceneIds leaves the whole
        /// list out when it is empty.
        /// </summary>
        [XmlArrayItem("SceneId")]
        public List<string> SceneIds { get; set; } = [];

        /// <summary>
        /// A HashSet, so each scene id is held at most once however often it is added.
        /// </summary>
        [XmlArrayItem("SceneId")]
        public HashSet<string> GeneratedSceneIds { get; set; } = [];

        /// <summary>
        /// XmlSerializer calls a ShouldSerialize method to decide whether to write the matching
        /// property; returning false for an empty list keeps empty elements out of the file.
        /// </summary>
        public bool ShouldSerializeFavoriteColors()
        {
            return FavoriteColors.Count > 0;
        }

        public bool ShouldSerializeSceneIds()
        {
            return SceneIds.Count > 0;
        }

        public bool ShouldSerializeGeneratedSceneIds()
        {
            return GeneratedSceneIds.Count > 0;
        }

        [XmlIgnore]
        public bool IsAvailable { get; set; }

        [XmlIgnore]
        public int PingTimeoutCounter { get; set; }

        [XmlIgnore]
        public DateTime LastSeen { get; set; }
    }

    public static class DeviceInfoExtensions
    {
        /// <summary>
        /// A record counts as reachable when it has an IP address or a device path; both null or
        /// empty fails.
        /// </summary>
        public static bool HasValidConnection(this DeviceInfo deviceInfo)
        {
            if (deviceInfo is null)
                return false;

            if (String.IsNullOrEmpty(deviceInfo.IpAddress) && String.IsNullOrEmpty(deviceInfo.DevicePath))
                return false;

            return true;
        }

        public static bool HasValidServiceType(this DeviceInfo deviceInfo)
        {
            if (deviceInfo is null)
                return false;

            // Exact, case-sensitive comparison against two service type strings; a null
            // ServiceType fails.
            if (deviceInfo.ServiceType != "_elg._tcp" && deviceInfo.ServiceType != "_elg._usb")
                return false;

            return true;
        }

        public static bool HasValidManufacturer(this DeviceInfo deviceInfo)
        {
            if (deviceInfo is null)
                return false;

            // Exact, case-sensitive match against the two accepted manufacturer strings.
            if (deviceInfo.Manufacturer != "Obvoto" && deviceInfo.Manufacturer != "Eve Systems")
                return false;

            return true;
        }

        public static bool HasValidDeviceType(this DeviceInfo deviceInfo)
        {
            if (deviceInfo is null)
                return false;

            // The explicit test rejects zero even if the enum defines a member with that value.
            if (deviceInfo.DeviceType <= 0)
                return false;

            if (!Enum.IsDefined(typeof(WiFiAccessoryType), deviceInfo.DeviceType))
                return false;

            return true;
        }

        public static bool HasSameDevicePath(this DeviceInfo deviceInfo, string devicePath)
        {
            if (deviceInfo is null)
                return false;

            // Two null paths compare equal here, so the callers in this class test the incoming
            // path for blank before treating a match as meaningful.
            return StringComparer.OrdinalIgnoreCase.Equals(deviceInfo.DevicePath, devicePath);
        }

        public static bool HasSameConnectionIdentity(this DeviceInfo existingDevice, DeviceInfo discoveredDevice, bool requireExistingAvailabilityForIp = false)
        {
            if (existingDevice is null || discoveredDevice is null)
                return false;

            if (!string.IsNullOrWhiteSpace(discoveredDevice.UniqueID) && existingDevice.UniqueID == discoveredDevice.UniqueID)
                return true;

            if (!string.IsNullOrWhiteSpace(discoveredDevice.DevicePath) && existingDevice.HasSameDevicePath(discoveredDevice.DevicePath))
                return true;

            return (!requireExistingAvailabilityForIp || existingDevice.IsAvailable)
                && HasSameIpAddress(existingDevice.IpAddress, discoveredDevice.IpAddress);
        }

        /// <summary>
        /// Like the connection check but without IP: unique id, serial number ignoring case, device
        /// path, then the validated MAC part of both unique ids.
        /// </summary>
        public static bool HasSamePersistentIdentity(this DeviceInfo existingDevice, DeviceInfo otherDevice)
        {
            if (existingDevice is null || otherDevice is null)
                return false;

            if (!string.IsNullOrWhiteSpace(otherDevice.UniqueID) && existingDevice.UniqueID == otherDevice.UniqueID)
                return true;

            if (!string.IsNullOrWhiteSpace(otherDevice.SerialNumber) && string.Equals(existingDevice.SerialNumber, otherDevice.SerialNumber, StringComparison.OrdinalIgnoreCase))
                return true;

            if (!string.IsNullOrWhiteSpace(otherDevice.DevicePath) && existingDevice.HasSameDevicePath(otherDevice.DevicePath))
                return true;

            return HasSameMacAddress(existingDevice, otherDevice);
        }

        /// <summary>
        /// The given address must pass IsValidMacAddress before it is compared, ignoring case, with
        /// the MAC part of this record's unique id.
        /// </summary>
        public static bool HasSameMacAddress(this DeviceInfo deviceInfo, string macAddress)
        {
            if (deviceInfo is null || !macAddress.IsValidMacAddress())
                return false;

            return string.Equals(GetMacAddress(deviceInfo.UniqueID), macAddress, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Keeps records sharing persistent identity with the reference, orders them by
        /// GetPersistencePreferenceScore highest first, breaks ties by the shorter UniqueID with a
        /// null id sorting last, and returns the first, or null when none match.
        /// </summary>
        public static DeviceInfo FindPreferredPersistedMatch(this IEnumerable<DeviceInfo> devices, DeviceInfo referenceDevice)
        {
            if (devices is null)
                return null;

            return devices
                .Where(d => d is not null && d.HasSamePersistentIdentity(referenceDevice))
                .OrderByDescending(d => GetPersistencePreferenceScore(d, referenceDevice))
                .ThenBy(d => d.UniqueID?.Length ?? int.MaxValue)
                .FirstOrDefault();
        }

        /// <summary>
        /// Same ranking as FindPreferredPersistedMatch but with no reference, so only the
        /// completeness points of the score (serial, model, renamed) decide between matches.
        /// </summary>
        public static DeviceInfo FindPreferredMacAddressMatch(this IEnumerable<DeviceInfo> devices, string macAddress)
        {
            if (devices is null || !macAddress.IsValidMacAddress())
                return null;

            return devices
                .Where(d => d.HasSameMacAddress(macAddress))
                .OrderByDescending(d => GetPersistencePreferenceScore(d, null))
                .ThenBy(d => d.UniqueID?.Length ?? int.MaxValue)
                .FirstOrDefault();
        }

        /// <summary>
        /// Also matches when the accessory's communication IP equals the record's IP, which covers
        /// an accessory whose stored DeviceInfo IP differs from the address it is communicating on.
        /// </summary>
        public static bool HasSameConnectionIdentity(this WiFiAccessoryModel accessory, DeviceInfo deviceInfo)
        {
            if (accessory?.DeviceInfo is null || deviceInfo is null)
                return false;

            return accessory.DeviceInfo.HasSameConnectionIdentity(deviceInfo)
                || HasSameIpAddress(accessory.CommunicationInfo?.IpAddress, deviceInfo.IpAddress);
        }

        /// <summary>
        /// Both sides must be non-blank, so two missing addresses never match; the comparison
        /// ignores case.
        /// </summary>
        private static bool HasSameIpAddress(string left, string right)
        {
            return !string.IsNullOrWhiteSpace(left)
                && !string.IsNullOrWhiteSpace(right)
                && string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only MACs that pass IsValidMacAddress take part; if either side has none, the records do
        /// not match by MAC.
        /// </summary>
        private static bool HasSameMacAddress(DeviceInfo left, DeviceInfo right)
        {
            var leftMac = GetMacAddress(left?.UniqueID);
            if (string.IsNullOrWhiteSpace(leftMac))
                return false;

            var rightMac = GetMacAddress(right?.UniqueID);
            if (string.IsNullOrWhiteSpace(rightMac))
                return false;

            return string.Equals(leftMac, rightMac, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetMacAddress(string uniqueId)
        {
            var macAddress = GetMacAddressPart(uniqueId);
            return macAddress.IsValidMacAddress() ? macAddress : null;
        }

        /// <summary>
        /// True when a parenthesised part exists but IsValidMacAddress rejects it; an id with no
        /// parenthesised part returns false.
        /// </summary>
        private static bool HasZeroMacAddress(string uniqueId)
        {
            var macAddress = GetMacAddressPart(uniqueId);
            return !string.IsNullOrEmpty(macAddress) && !macAddress.IsValidMacAddress();
        }

        /// <summary>
        /// Takes the text between the last '(' and the last ')' and trims it; for "Lamp (x)" the
        /// indices are 5 and 7 and the result is "x". A missing bracket or a ')' before the '('
        /// gives null.
        /// </summary>
        private static string GetMacAddressPart(string uniqueId)
        {
            if (string.IsNullOrWhiteSpace(uniqueId))
                return null;

            var startIndex = uniqueId.LastIndexOf('(');
            var endIndex = uniqueId.LastIndexOf(')');
            if (startIndex < 0 || endIndex <= startIndex)
                return null;

            return uniqueId.Substring(startIndex + 1, endIndex - startIndex - 1).Trim();
        }

        public static bool ShouldMigrateUniqueId(this DeviceInfo existingDevice, DeviceInfo discoveredDevice)
        {
            // Migration requires both devices to have valid IDs and the discovered one must not be a placeholder.
            // Migration also requires matching serial numbers, so the same physical device is being rediscovered and not a different device with the same IP address.
            if (existingDevice is null || discoveredDevice is null)
                return false;

            if (string.IsNullOrWhiteSpace(existingDevice.UniqueID) ||
                string.IsNullOrWhiteSpace(discoveredDevice.UniqueID) ||
                existingDevice.UniqueID == discoveredDevice.UniqueID ||
                discoveredDevice.UniqueID == Globals.AddIpPlaceholderDeviceID)
                return false;

            if (string.IsNullOrWhiteSpace(existingDevice.SerialNumber) ||
                !string.Equals(existingDevice.SerialNumber, discoveredDevice.SerialNumber, StringComparison.OrdinalIgnoreCase))
                return false;

            // A discovered id whose parenthesised part fails MAC validation is never migrated to,
            // even when the serial numbers match.
            if (HasZeroMacAddress(discoveredDevice.UniqueID))
                return false;

            // If the existing MAC is empty/invalid and the serial number is present, that means the device was saved before the MAC address was validated.
            if (HasZeroMacAddress(existingDevice.UniqueID))
                return true;

            // An ID that is only the serial number is an old placeholder and gets replaced by one holding a valid MAC address.
            return existingDevice.UniqueID == existingDevice.SerialNumber &&
                GetMacAddress(discoveredDevice.UniqueID) is not null;
        }

        /// <summary>
        /// Reference points are same unique id 100, same serial 80, same device path 60, same MAC
        /// 40 and same IP 20; completeness points are own serial 10, own model 5, and 3 for a user
        /// name that differs from the normalised device name. A record matching the reference's id
        /// and serial that also has a serial and model scores 100 + 80 + 10 + 5 = 195. A null
        /// record gets int.MinValue so it sorts last.
        /// </summary>
        private static int GetPersistencePreferenceScore(DeviceInfo deviceInfo, DeviceInfo referenceDevice)
        {
            if (deviceInfo is null)
                return int.MinValue;

            var score = 0;

            if (referenceDevice is not null)
            {
                if (deviceInfo.UniqueID == referenceDevice.UniqueID)
                    score += 100;

                if (!string.IsNullOrWhiteSpace(referenceDevice.SerialNumber) &&
                    string.Equals(deviceInfo.SerialNumber, referenceDevice.SerialNumber, StringComparison.OrdinalIgnoreCase))
                    score += 80;

                if (!string.IsNullOrWhiteSpace(referenceDevice.DevicePath) &&
                    deviceInfo.HasSameDevicePath(referenceDevice.DevicePath))
                    score += 60;

                if (HasSameMacAddress(deviceInfo, referenceDevice))
                    score += 40;

                if (HasSameIpAddress(deviceInfo.IpAddress, referenceDevice.IpAddress))
                    score += 20;
            }

            if (!string.IsNullOrWhiteSpace(deviceInfo.SerialNumber))
                score += 10;

            if (!string.IsNullOrWhiteSpace(deviceInfo.Model))
                score += 5;

            if (!string.IsNullOrWhiteSpace(deviceInfo.Name) &&
                !string.IsNullOrWhiteSpace(deviceInfo.UserDefinedName) &&
                !string.Equals(deviceInfo.Name.NormalizeKeyLightMk2Name(), deviceInfo.UserDefinedName, StringComparison.OrdinalIgnoreCase))
                score += 3;

            return score;
        }

        /// <summary>
        /// Records with a recognised service type must also pass the manufacturer and device type
        /// checks. Records without one pass only when their Model contains one of supportedModels
        /// as a case-sensitive substring. A record with no connection, or with neither a valid
        /// service type nor a model, is rejected.
        /// </summary>
        public static bool IsSupported(this DeviceInfo deviceInfo, ICollection<String> supportedModels)
        {
            if (deviceInfo is null)
                return false;

            if (!deviceInfo.HasValidConnection())
                return false;

            if (deviceInfo.HasValidServiceType())
            {
                if (!deviceInfo.HasValidManufacturer())
                    return false;

                if (!deviceInfo.HasValidDeviceType())
                    return false;
            }
            else if (!String.IsNullOrEmpty(deviceInfo.Model))
            {
                if (supportedModels.Any(s => deviceInfo.Model.Contains(s)) == false)
                    return false;

            }
            else
                return false;

            return true;
        }
    }
}
