// Stand-in for Windows' WMI (System.Management), with only the members that 002_AlraRia calls.
// It answers "select * from Win32_NetworkAdapter" with one row for each network interface of this
// machine. Disable and Enable change only this stand-in's own state, never a real interface.
namespace System.Management
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;
    using System.Text;

    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string scope, string query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            var rows = new List<ManagementObject>();
            if (query.Trim().EndsWith("from Win32_NetworkAdapter", StringComparison.OrdinalIgnoreCase))
            {
                foreach (NetworkInterface net in NetworkInterface.GetAllNetworkInterfaces())
                {
                    rows.Add(new ManagementObject(AdapterGuid(net.Id), net.Name));
                }
            }
            return new ManagementObjectCollection(rows);
        }

        /// <summary>The interface id where it is a GUID (Windows), else a GUID made from the MD5 of the name, the same on every run.</summary>
        public static Guid AdapterGuid(string interfaceId)
        {
            Guid id;
            if (Guid.TryParse(interfaceId, out id))
            {
                return id;
            }
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(interfaceId)));
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> rows;

        internal ManagementObjectCollection(List<ManagementObject> rows)
        {
            this.rows = rows;
        }

        public IEnumerator GetEnumerator()
        {
            return rows.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        // Enabled state of the stand-in's adapters by GUID; an adapter not in it is enabled.
        private static readonly Dictionary<Guid, bool> enabled = new Dictionary<Guid, bool>();
        private readonly Guid guid;

        internal ManagementObject(Guid guid, string name)
        {
            this.guid = guid;
            Properties = new PropertyDataCollection(new Dictionary<string, object> { { "GUID", guid.ToString("B").ToUpperInvariant() }, { "Name", name } });
        }

        public PropertyDataCollection Properties { get; }

        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName != "Disable" && methodName != "Enable")
            {
                throw new ManagementException("Method not found: " + methodName);
            }
            lock (enabled)
            {
                enabled[guid] = methodName == "Enable";
            }
            return 0u;
        }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, object> values;

        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                if (!values.ContainsKey(propertyName))
                {
                    throw new ManagementException("Not found: " + propertyName);
                }
                return new PropertyData(values[propertyName]);
            }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
