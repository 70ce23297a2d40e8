using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using OpenSource.UPnP;

namespace Obvoto.BaseClasses.HttpServer
{
    public class SSDPAdvertiser
    {
        /// <summary>
        /// Only stores the arguments; nothing is created until Start, and a null deviceDescription
        /// makes Start return false.
        /// </summary>
        public SSDPAdvertiser(int port, string subDirectory, string redirectPresentationUrl, UPnPDeviceDescription deviceDescription)
        {
            m_Port = port;
            m_SubDirectory = subDirectory;
            m_DeviceDescription = deviceDescription;
            m_RedirectPresentationUrl = redirectPresentationUrl;
        }

        /// <summary>
        /// Returns the first IPv4 address of the first matching interface, in the order
        /// GetAllNetworkInterfaces gives them; null when no interface matches, which makes Start
        /// fail.
        /// </summary>
        private IPAddress GetLocalIpAddress()
        {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface network in networkInterfaces)
            {
                IPInterfaceProperties properties = network.GetIPProperties();

                if (properties == null || OperationalStatus.Up != network.OperationalStatus)
                    continue;

                bool bHasActiveGateway = false;
                if (properties.GatewayAddresses.Count > 0)
                {
                    foreach (GatewayIPAddressInformation address in properties.GatewayAddresses)
                    {
                        if (!address.Address.Equals(IPAddress.Any))
                        {
                            bHasActiveGateway = true;
                            break;
                        }
                    }
                }

                if (!bHasActiveGateway)
                    continue;

                foreach (UnicastIPAddressInformation address in properties.UnicastAddresses)
                {
                    // An interface with only IPv6 addresses yields nothing here, and the search
                    // moves on to the next interface.
                    if (System.Net.Sockets.AddressFamily.InterNetwork == address.Address.AddressFamily)
                    {
                        return address.Address;
                    }
                }
            }

            return null;
        }

        public bool Start()
        {
            if (m_DeviceDescription == null)
            {
                return false;
            }

            // Clears any device and folder left by an earlier Start before new ones are built.
            Stop();

            bool bSuccess = false;

            IPAddress serverAddress = GetLocalIpAddress();
            if (serverAddress != null)
            {
                m_TempFolder = CreateHTMLRedirector(serverAddress);
                // CreateHTMLRedirector returns "" on failure, and Directory.Exists("") is false,
                // so that case stops the chain here.
                bSuccess = Directory.Exists(m_TempFolder);
            }

            if (bSuccess)
            {
                m_UPnPDevice = UPnPDevice.CreateRootDevice(m_DeviceDescription.deviceExpiration, m_DeviceDescription.version, m_TempFolder);
                bSuccess = m_UPnPDevice != null;
            }

            if (bSuccess)
            {
                m_UPnPDevice.PresentationURL = "index.html";
                m_UPnPDevice.HasPresentation = m_DeviceDescription.HasPresentation;
                m_UPnPDevice.StandardDeviceType = m_DeviceDescription.StandardDeviceType;
                m_UPnPDevice.UniqueDeviceName = m_DeviceDescription.UniqueDeviceName;
                m_UPnPDevice.Manufacturer = m_DeviceDescription.Manufacturer;
                m_UPnPDevice.ManufacturerURL = m_DeviceDescription.ManufacturerURL;
                m_UPnPDevice.ModelName = m_DeviceDescription.ModelName;
                // A malformed ModelURL makes the Uri constructor throw; only StartDevice below is
                // wrapped in try, so that exception leaves Start directly.
                m_UPnPDevice.ModelURL = new Uri(m_DeviceDescription.ModelURL);
                m_UPnPDevice.ModelNumber = m_DeviceDescription.ModelNumber.ToString();
                m_UPnPDevice.SerialNumber = m_DeviceDescription.SerialNumber;
                m_UPnPDevice.ProductCode = m_DeviceDescription.ProductCode;
                m_UPnPDevice.FriendlyName = m_DeviceDescription.FriendlyName;
                m_UPnPDevice.DeviceURN = m_DeviceDescription.DeviceURN;
            }

            if (bSuccess)
            {
                try
                {
                    m_UPnPDevice.StartDevice();
                }
                catch (Exception)
                {
                    bSuccess = false;
                }
            }

            // A failed step removes the partly built device and folder, leaving the instance as it
            // is after Stop.
            if (!bSuccess)
            {
                Stop();
            }

            return bSuccess;
        }

        public void Stop()
        {
            if (m_UPnPDevice != null)
            {
                m_UPnPDevice.StopDevice();
                m_UPnPDevice.Dispose();
                m_UPnPDevice = null;
            }

            //delete temporary folders
            if (Directory.Exists(m_TempFolder))
            {
                try
                {
                    // The recursive delete removes index.html and info.js along with the folder;
                    // any error is ignored and the path is cleared anyway.
                    Directory.Delete(m_TempFolder, true);
                }
                catch
                {
                }
            }

            // Once the path is cleared, a second Stop skips the delete, because
            // Directory.Exists("") is false.
            m_TempFolder = "";
        }

        private string CreateHTMLRedirector(IPAddress ipAddress)
        {
            string dir = Path.GetTempPath();
            dir = Path.Combine(dir, Guid.NewGuid().ToString());
            dir = Path.Combine(dir, "redirector");

            dir += "\\upnp";
            if (!Common.SafeCreateDirectory(dir))
            {
                return "";
            }

            string indexHTMLPath = Path.Combine(dir, "index.html");

            //create redirect html file
            try
            {
                string xmlData = string.Empty;
                // With a redirect URL the page redirects on load; the URL is placed unquoted
                // inside the replace call, so the stored value must already be a valid JavaScript
                // expression, such as a quoted string.
                if (!string.IsNullOrEmpty(m_RedirectPresentationUrl))
                {
                    xmlData += "<html>";
                    xmlData += "<head>";
                    xmlData += "</head>";
                    xmlData += "<body onload=\"window.location.replace(" + m_RedirectPresentationUrl + ")\">";
                    xmlData += "</body>";
                    xmlData += "</html>";
                }
                else //commmon: "Controller Redirect"
                {
                    var uriBuilder = new UriBuilder("http", ipAddress.ToString(), m_Port);
                    xmlData = uriBuilder.ToString();
                }
                if (!string.IsNullOrEmpty(xmlData))
                {
                    File.WriteAllText(indexHTMLPath, xmlData);
                }
            }
            catch (Exception)
            {
                // A failed write returns "", so Start fails even though the directory was created.
                return "";
            }

            // create info file for remote control page 
            string remoteControlInfoPath = Path.Combine(dir, "info.js");
            try
            {
                // info.js is optional: a failure here is swallowed and dir is still returned, so
                // Start goes on without the file.
                var info = new RemoteControlHttpServerInfo(ipAddress, m_Port, m_SubDirectory);

                // Writes a JSON object with the single key remoteControlUrl, despite the .js file
                // name.
                string json = JsonConvert.SerializeObject(info);

                File.WriteAllText(remoteControlInfoPath, json);
            }
            catch (Exception)
            {
            }

            return dir;
        }

        private UPnPDevice m_UPnPDevice;
        private UPnPDeviceDescription m_DeviceDescription;
        private string m_RedirectPresentationUrl;

        private int m_Port = -1;
        private string m_SubDirectory = "";
        private string m_TempFolder = "";

        private class RemoteControlHttpServerInfo
        {
            public RemoteControlHttpServerInfo(){}
            public RemoteControlHttpServerInfo(IPAddress ipAddress, int port, string subDirectory)
            {
                var uriBuilder = new UriBuilder(Uri.UriSchemeHttp, ipAddress.ToString(), port, subDirectory);
                this.remoteControlUrl = uriBuilder.ToString();
            }

            [JsonProperty(PropertyName = "remoteControlUrl")]
            public string remoteControlUrl = "";
  
        }

    }
}
