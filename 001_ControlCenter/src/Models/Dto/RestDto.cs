/*
 * DataContract request shapes for a Bluetooth pairing call, plus a memberless EmptyResponse type.
 */
using System.Runtime.Serialization;


namespace ControlCenter.Models.Dto
{ 
    public class EmptyResponse
    {
      
        public EmptyResponse() { }
    }

    [DataContract]
    public class WiFiAccessoryBluetoothPairingRequest
    {

        [DataMember(Name = "bt-info", EmitDefaultValue = false)]
        public WiFiAccessoryBluetoothPairingRequestInfo Info { get; set; }

        
    }

	[DataContract]
	public class WiFiAccessoryBluetoothPairingRequestInfo
	{

		/// <summary>
		/// EmitDefaultValue=false drops only null, the default of bool?, so false is still written.
		/// </summary>
		[DataMember(Name = "pairing", EmitDefaultValue = false)]
		public bool? Pairing { get; set; }


	}

}
