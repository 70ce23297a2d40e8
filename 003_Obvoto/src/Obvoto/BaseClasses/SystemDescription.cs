/*
 * Plain data holders for a machine's hardware and software inventory, with no behaviour of their
 * own. SystemDescription gathers the detailed fields and nests the graphics, score, network and
 * device classes as lists or a single object. SystemDescriptionJson, with
 * SystemDescriptionHardwareJson inside it, is a separate compact shape whose Newtonsoft
 * JsonProperty attributes fix the JSON key names. SystemInfoDeviceClass groups SystemInfoDevice
 * entries under a name and guid.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obvoto.BaseClasses
{
    public class SystemDesc_GraphicsCard
    {
        /// <summary>
        /// Strings start as empty text, so a card that is never filled in serializes as "" rather
        /// than null.
        /// </summary>
        public string GraphicsName = "";
        public string GraphicsProcessor = "";
        public string GraphicsMemory = "";
        public string GraphicsDriverVersion = "";
    }

    public class SystemDesc_ExperienceId
    {
        /// <summary>
        /// Scores are plain doubles and read as 0 until they are set.
        /// </summary>
        public double scoreSystem;
        public double scoreCpu;
        public double scoreRam;
        public double scoreGraphics;
        public double scoreGamingGraphics;
        public double scorePrimaryHdd;
    }

    public class SystemDesc_BasicNetworkConnection
    {
        public string ControllerName = "";
        public string MACAdress = "";
        public string IP4Adress = "";
        public string DefaulGatway = "";
        public string SubnetMask = "";
    }

    public class InstalledSystemUpdate
    {
        /// <summary>
        /// Defaults to DateTime.MinValue, so an entry whose date was never set sorts before every
        /// real date.
        /// </summary>
        public DateTime InstalledOn = DateTime.MinValue;
        public string HotFixID = "";
        public string Caption = "";
        public string Description = "";
        public string Details = "";
    }

    public class SystemDescription
    {
        public string Name = "";
        public string Domain = "";
        public string SystemType = "";
        public string PrimaryOwnerName = "";
        public string Language = "";
        public string IPAddresses = "";

        /// <summary>
        /// Held as a long because byte counts above 2,147,483,647 would overflow an int.
        /// </summary>
        public long TotalPhysicalMemoryBytes;
        public int MemorySpeed;

        public string PCSystemType = "";

        public string MainboardManufacturer = "";
        public string MainboardModel = "";
        public string MainboardSerial = "";

        public string MainboardBiosManufacturer = "";
        public string MainboardBiosName = "";
        public string MainboardBiosVersionText = "";
        public string MainboardBiosVersion = "";

        public string ProcessorName = "";
        public int ProcessorMaxClockSpeedMHz;
        public int ProcessorCores;
        public int ProcessorLogicalCores;
        public string ProcessorArchitecture = "";

        /// <summary>
        /// Collections are created empty up front, so callers can Add without a null check, and an
        /// unfilled description yields empty lists.
        /// </summary>
        public List<SystemDesc_GraphicsCard> GraphicsDevices = new List<SystemDesc_GraphicsCard>();
        public List<string> SoundDevices = new List<string>();

        public string MonitorCount = "";
        public string MonitorSize = "";
        public string MonitorVirtualSize = "";

        /// <summary>
        /// Created at construction, so Experience is not null unless it is replaced.
        /// </summary>
        public SystemDesc_ExperienceId Experience = new SystemDesc_ExperienceId();

        public string InternetExplorerVersion = "";
        public string BrowserControlVersion = "";

        public List<SystemDescriptionDevice> ObvotoDevices = new List<SystemDescriptionDevice>();

        /// <summary>
        /// Calling Add with a key that is already present throws, while the indexer overwrites the
        /// existing value.
        /// </summary>
        public Dictionary<string, string> ObvotoDrivers = new Dictionary<string, string>();

        public List<SystemDesc_BasicNetworkConnection> ActiveNetwokController = new List<SystemDesc_BasicNetworkConnection>();
    }

    public class SystemDescriptionDevice
    {
        /// <summary>
        /// As ushort, each of these fields holds a value from 0 through 65535.
        /// </summary>
        public ushort vid;
        public ushort pid;
        public string name = "";
    }

    public class SystemDescriptionJson
    {
        /// <summary>
        /// JsonProperty renames the field on serialization, so this value is written and read under
        /// the key "ram" rather than "ramMB".
        /// </summary>
        [JsonProperty("ram")]
        public int ramMB;

        [JsonProperty("cpuspeed")]
        public int cpuSpeedMHz;

        [JsonProperty("cpucores")]
        public int numCpuCores;
     
        [JsonProperty("client")]
        public string client = "";
        [JsonProperty("os_version")]
        public string osVersion = "";
        [JsonProperty("client_version")]
        public string clientVersion = "";

        [JsonProperty("hardwares")]
        public SystemDescriptionHardwareJson hardwares = new SystemDescriptionHardwareJson();

        [JsonProperty("country")]
        public string country = "";
        [JsonProperty("language")]
        public string language = "";
        [JsonProperty("machine")]
        public string machine = "";
        [JsonProperty("screen")]
        public string screenResolution = "";
        [JsonProperty("cpuarchitecture")]
        public string cpuArchitecture = "";

        /// <summary>
        /// Both ids travel under the *_coefficient keys, so anything reading the JSON must look for
        /// those names, not uniqueId or systemUniqueId.
        /// </summary>
        [JsonProperty("client_coefficient")]
        public string uniqueId = "";

        [JsonProperty("system_coefficient")]
        public string systemUniqueId = "";
    }

    public class SystemDescriptionHardwareJson
    {
        [JsonProperty("hardware")]
        public int[] hardware = new int[1];
    }

    public class SystemInfoDevice
    {
        public string name = "";
        public string deviceId = "";
        public string manufacturer = "";
        public string error = "";
        public string driverVersion = "";
        public string driverProvider = "";
        public string location = "";
    }

    public class SystemInfoDeviceClass
    {
        public string name = "";
        public string guid = "";
        /// <summary>
        /// Starts empty, so a class with no devices serializes as an empty list rather than null.
        /// </summary>
        public List<SystemInfoDevice> devices = new List<SystemInfoDevice>();
    }
}
