/*
 * Groups one discovered entry's details in public mutable fields: strings start empty, port at 0
 * and deviceType at -1.
 */
namespace ControlCenter.Helper
{
    public class BonjourDiscoveryIdentifier
    {
        public string name = "";

        public string ipAddress = "";

        public ushort port = 0;

        public string deviceID = "";

        public string hostName = "";

        public string manufacturer = "";

        public string model = "";

        public int deviceType = -1;

        public string protocolVersion = "";

        public string serviceType = "";
    }
}
