// Stand-in for System.Management (WMI): only the ManagementClass/ManagementObject calls that the
// activation wizard makes for "Win32_NetworkAdapterConfiguration". Under Mono the framework's
// System.Management throws NotImplementedException, so this reads the machine's real network
// adapters through System.Net.NetworkInformation instead.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            List<ManagementObject> list = new List<ManagementObject>();
            // Any other class path gives an empty collection in this stub, where WMI returns that
            // class's instances.
            if (path == "Win32_NetworkAdapterConfiguration")
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        continue;
                    // WMI writes the adapter address as six colon-separated hex pairs.
                    byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
                    bool ipEnabled = nic.OperationalStatus == OperationalStatus.Up
                        && nic.GetIPProperties().UnicastAddresses.Count > 0;
                    ManagementObject mo = new ManagementObject();
                    mo.properties["IPEnabled"] = ipEnabled;
                    mo.properties["MacAddress"] = mac.Length == 0 ? null : string.Join(":", mac.Select(b => b.ToString("X2")));
                    list.Add(mo);
                }
            }
            return new ManagementObjectCollection(list);
        }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get
            {
                object value;
                // A property that was never set gives null in this stub, unlike System.Management,
                // which throws a ManagementException for an unknown property name.
                properties.TryGetValue(propertyName, out value);
                return value;
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
