/*
 * Defines Wi-Fi pairing band choices whose XML names differ from the member names, such as Auto
 * for both bands.
 */
namespace ControlCenter.Models
{
	/// <summary>
	/// IAS Wi-Fi pairing mode
	/// </summary>
    
    public enum WifiPairingMode
    {
		[System.Xml.Serialization.XmlEnum(Name = "Auto")]
		Mode_2_4_and_5_GHz,

		[System.Xml.Serialization.XmlEnum("2_4GHzOnly")]
		Mode_2_4_GHz_Only,

		[System.Xml.Serialization.XmlEnum("5GHzOnly")]
		Mode_5_GHz_Only,
    }
}
