/*
 * Carries a size for preparing an accessory firmware update; a null size is left out.
 */
using System.Runtime.Serialization;

namespace ControlCenter.Models {
    [DataContract]
    public class WiFiAccessoryFirmwareUpdatePrepare {
        [DataMember(Name = "size", EmitDefaultValue = false)]
        public int? Size { get; set; }
    }
}
