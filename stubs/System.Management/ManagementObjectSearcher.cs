// Stand-in for WMI (System.Management), which Mono does not implement: it answers only the
// Win32_Processor query that AppLic makes, from this machine's /proc/cpuinfo.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly string[] IdKeys = { "cpu family", "model", "stepping", "CPU implementer", "CPU variant", "CPU part", "CPU revision" };

        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        /// <summary>
        /// One object per processor block of /proc/cpuinfo, whose ProcessorId joins the block's
        /// identification numbers, each written as upper-case hex.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            // Any query that does not name Win32_Processor throws here, unlike WMI, which runs
            // whatever WQL query it is given.
            if (queryString.IndexOf("Win32_Processor", StringComparison.OrdinalIgnoreCase) < 0)
            {
                throw new NotSupportedException("Only the Win32_Processor query is answered: " + queryString);
            }

            List<ManagementObject> processors = new List<ManagementObject>();
            foreach (string block in File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                Dictionary<string, string> fields = new Dictionary<string, string>();
                foreach (string line in block.Split('\n'))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0)
                        fields[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
                if (!fields.ContainsKey("processor"))
                    continue;

                string processorId = "";
                foreach (string key in IdKeys)
                {
                    if (fields.ContainsKey(key))
                    {
                        string value = fields[key];
                        long number = value.StartsWith("0x") ? Convert.ToInt64(value.Substring(2), 16) : long.Parse(value);
                        processorId += number.ToString("X");
                    }
                }
                processors.Add(new ManagementObject(new Dictionary<string, object> { { "ProcessorId", processorId } }));
            }
            return new ManagementObjectCollection(processors);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            // A property the object lacks throws KeyNotFoundException in this stub, where WMI
            // throws ManagementException.
            get { return properties[propertyName]; }
        }
    }
}
