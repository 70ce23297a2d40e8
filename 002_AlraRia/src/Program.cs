/*
 * Briefly turns Wi-Fi adapters off and back on through WMI. It queries Win32_NetworkAdapter once
 * and walks the same collection twice. The first pass disables every wireless adapter, or only the
 * one named by "-i <guid>", and records each GUID in disabledAdapters. After a 100 ms pause, the
 * second pass enables the recorded adapters plus the named one. The exit code reports whether any
 * enable succeeded.
 */
namespace AlraRia
{
    using System;
    using System.Management;
    using System.Collections.Generic;
    using System.Threading;

    class Program
    {
        /// <summary>
        /// Any arguments other than exactly "-i &lt;guid&gt;" leave interfaceId empty, so all
        /// adapters are considered; a malformed GUID after "-i" throws out of Main.
        /// </summary>
        static int Main(string[] args)
        {
			// Set only when an Enable call returns 0, and it alone chooses the exit code.
			bool didEnablePass = false;
            Guid interfaceId = Guid.Empty;

            if (args.Length == 2)
            {
                if (args[0] == "-i")
                {
                    interfaceId = new Guid(args[1]);
                }
            }

            // get the network interface adapters
            // https://stackoverflow.com/questions/7577286/wql-execute-controlled-wql-like-queries.
            // https://docs.microsoft.com/en-us/windows/win32/cimwin32prov/win32-networkadapter?redirectedfrom=MSDN      
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "select * from Win32_NetworkAdapter");
            ManagementObjectCollection collection = searcher.Get();

            // Holds the adapters the second pass must re-enable, including those whose Disable
            // call threw.
            List<Guid> disabledAdapters = new List<Guid>();

            // disable any Wi-Fi adapters
            foreach (ManagementObject adapter in collection)
            {
                var guidData = adapter.Properties["GUID"];
                if (guidData != null && guidData.Value != null)
                {
                    Guid adapterId = new Guid(guidData.Value.ToString());
                    // An empty interfaceId matches every adapter; otherwise only the requested one
                    // goes on to the Wi-Fi check.
                    if ((interfaceId == Guid.Empty) || (adapterId == interfaceId))
                    {
                        // This could be inefficen to discovery for each interface
                        if (NetworkDiscovery.IsWiFiNetwork(adapterId))
                        {
                            string nameAdapter = "unknown";
                            bool didDisablePass = false;
                            
                            try
                            {
                                // Disable 
                                uint ret = (uint)adapter.InvokeMethod("Disable", null);
                                if (ret == 0)
                                {
                                    didDisablePass = true;

                                    // Save off adapters to be reenabled later
                                    disabledAdapters.Add(adapterId);
								}

                                // Get name of interface (if avaliable)
                                var nameData = adapter.Properties["Name"];
                                if (nameData != null && nameData.Value != null)
                                {
                                    nameAdapter = adapter.Properties["Name"].Value.ToString();
                                }
                            }
                            catch(Exception)
                            {
                                // Some Wi-Fi Adapters will fail to disable (due to our device no longer be presents); so reenable it later
                                disabledAdapters.Add(adapterId);
                            }
			
							if (didDisablePass)
							{
								Console.WriteLine(string.Format("Disable {0}", nameAdapter));
							}
							else
							{
								Console.WriteLine(string.Format("Failed to Disable {0}", nameAdapter));
							}
                        }
                    }
                }
            }

            // A short pause between the disable pass and the enable pass.
            Thread.Sleep(100);

            // Enable any adaptors that were disabled
            foreach (ManagementObject adapter in collection)
            {
                var guidData = adapter.Properties["GUID"];
                if (guidData != null && guidData.Value != null)
                {
                    Guid adapterId = new Guid(guidData.Value.ToString());
                    // The requested adapter is enabled whether or not it was disabled or is
                    // wireless.
                    if ((adapterId == interfaceId) || disabledAdapters.Contains(adapterId))
                    {
                        string nameAdapter = "unknown Adapter";
                        bool didEnablePassLocal = false;
						
                        try
                        {
                            // enable
                            uint ret = (uint)adapter.InvokeMethod("Enable", null);
                            if (ret == 0)
                            {
                                didEnablePassLocal = true;
						    }

                            // Get name of interface (if available)
                            var nameData = adapter.Properties["Name"];
                            if (nameData != null && nameData.Value != null)
                            {
                                nameAdapter = adapter.Properties["Name"].Value.ToString();
                            }
                        }
                        catch (Exception)
					    {
					    }
						if (didEnablePassLocal)
						{
							didEnablePass = true;
							Console.WriteLine(string.Format("Enable {0}", nameAdapter));
						}
						else
						{
							Console.WriteLine(string.Format("Failed to Enable {0}", nameAdapter));
						}
                    }
                }
            }
				// Returns 0 if at least one adapter was re-enabled and 1 otherwise, which includes
				// the case where no matching Wi-Fi adapter was found.
				if (didEnablePass)
				{
					return 0;
				}
				return 1;
        }
    }
}
