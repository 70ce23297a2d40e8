/*
 * Holds an accessory's Bluetooth pairing state and optional remote-control details as a data
 * contract.
 */
using System.Runtime.Serialization;

namespace ControlCenter.Models {
    [DataContract]
    public class WiFiAccessoryBluetoothInfo {
        /// <summary>
        /// Null leaves the member out of the output, so "unknown" stays distinct from false.
        /// </summary>
        [DataMember(Name = "pairing", EmitDefaultValue = false)]
        public bool? IsPairing { get; set; }

        [DataMember(Name = "paired", EmitDefaultValue = false)]
        public bool? IsPaired { get; set; }

        [DataMember(Name = "remoteControl", EmitDefaultValue = false)]
        public WiFiAccessoryBluetoothInfoRemoteControl RemoteControlInfo { get; set; }
    }
}
