// Stands in for System.Management's WMI query (Mono's throws NotImplementedException), built into
// part 003 only where the build is not on Windows. "SELECT * FROM Win32_PnPEntity" answers one
// device for each entry of the setting WMI_PNP_ENTITIES (environment variable, entries separated by
// ';'), each the device's Name as Windows shows it, e.g. "CP210x USB to UART Bridge (/tmp/yw/COM1)":
// the receivers of this machine with their port in brackets. Manufacturer is not known here: null,
// as WMI gives it for a device that names none.
using System;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string m_Query;

        public ManagementObjectSearcher(string queryString)
        {
            m_Query = queryString;
        }

        public ManagementObject[] Get()
        {
            List<ManagementObject> found = new List<ManagementObject>();
            string setting = Environment.GetEnvironmentVariable("WMI_PNP_ENTITIES");
            if (m_Query.IndexOf("Win32_PnPEntity", StringComparison.OrdinalIgnoreCase) >= 0 && setting != null)
            {
                foreach (string name in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    ManagementObject entity = new ManagementObject();
                    entity.Properties["Name"] = new PropertyData(name.Trim());
                    entity.Properties["Manufacturer"] = new PropertyData(null);
                    found.Add(entity);
                }
            }
            return found.ToArray();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        public readonly Dictionary<string, PropertyData> Properties = new Dictionary<string, PropertyData>();
    }

    public class PropertyData
    {
        public PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}

namespace System.Management.Instrumentation
{
}
