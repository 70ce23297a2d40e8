using System;
using Obvoto.BaseClasses.HttpServer;
using System.Drawing.Imaging;

namespace Obvoto.BaseClasses.HttpServer
{
    /*
     * UPnPDevice
     * */
    public class UPnPDeviceDescription
    {
        /// <summary>
        /// The path sent in presentationURL; it is only sent when HasPresentation is true.
        /// </summary>
        public string PresentationURL = "/";
        //IF this is 'false' don't send:
        //  <presentationURL>...</presentationURL>
        //IF true, send it as above...
        public bool HasPresentation = true;

        /*
         * Device expiration in seconds (CACHE-CONTROL:max-age).
         * */
        public int deviceExpiration = 900;
        /// <summary>
        /// Kept as a double, so any major.minor split happens wherever it gets written out.
        /// </summary>
        public double version = 1.0;

        public string StandardDeviceType = "";
        public string UniqueDeviceName = "";
        public string Manufacturer = "";
        public string ManufacturerURL = "";
        public string ModelName = "";
        public string ModelURL = "";
        /// <summary>
        /// Unlike the other text fields, this one does not start empty.
        /// </summary>
        public string ModelNumber = "reference";
        public string SerialNumber = "";
        public string ProductCode = "";
        public string FriendlyName = "";
        public string path = "";
        //<deviceList>... is based off of url
        public string DeviceURN = "";
        //StandardDeviceType is the same as URN

        public UPnPDeviceDescription()
        {
            // Each new description gets a fresh random GUID, so two instances never share a
            // UniqueDeviceName unless it is set afterwards.
            UniqueDeviceName = System.Guid.NewGuid().ToString();
        }
    }
}
