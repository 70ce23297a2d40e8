/*
 * Holds an accessory's power settings: operation mode plus brightness and lumen maxima, each a
 * nullable integer under its camelCase name.
 */
using System.Runtime.Serialization;

namespace ControlCenter.Models {
    [DataContract]
    public class WiFiAccessoryPowerInfo {
        /// <summary>
        /// Only null is omitted, so 0 is still written.
        /// </summary>
        [DataMember(Name = "operationMode", EmitDefaultValue = false)]
        public int? OperationMode { get; set; }

        [DataMember(Name = "maximumBrightness", EmitDefaultValue = false)]
        public int? MaximumBrightness { get; set; }

        [DataMember(Name = "maximumLumen", EmitDefaultValue = false)]
        public int? MaximumLumen { get; set; }
    }
}
