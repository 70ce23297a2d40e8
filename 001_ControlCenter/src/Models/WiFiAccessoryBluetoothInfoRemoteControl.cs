/*
 * Describes the remote control nested under remoteControl: its id, firmware build number and
 * version, and the id of its accessory.
 */
using System.Runtime.Serialization;

namespace ControlCenter.Models {
    [DataContract]
    public class WiFiAccessoryBluetoothInfoRemoteControl {
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public string Id { get; set; }

        /// <summary>
        /// Only null is omitted here; a build number of 0 is still written.
        /// </summary>
        [DataMember(Name = "firmwareBuildNumber", EmitDefaultValue = false)]
        public int? FirmwareBuildNumber { get; set; }

        [DataMember(Name = "firmwareVersion", EmitDefaultValue = false)]
        public string FirmwareVersion { get; set; }

        [DataMember(Name = "accessoryId", EmitDefaultValue = false)]
        public string AccessoryId { get; set; }
    }
}
