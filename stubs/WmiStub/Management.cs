// Stand-in for System.Management (WMI), whose queries Mono can't answer: the members that GaldaVik's
// NativeSystem calls, answering Win32_OperatingSystem, Win32_PhysicalMemory, Win32_Processor and
// Win32_LogicalDisk from this machine itself.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class PropertyDataCollection
    {
        internal readonly Dictionary<string, PropertyData> Items = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        public PropertyData this[string propertyName]
        {
            // An unknown name throws KeyNotFoundException in this stub, whereas System.Management
            // throws ManagementException for a property that is not found.
            get { return Items[propertyName]; }
        }
    }

    public class ManagementObject
    {
        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();

        internal ManagementObject(params object[] namesAndValues)
        {
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                Properties.Items[(string)namesAndValues[i]] = new PropertyData { Value = namesAndValues[i + 1] };
            }
        }

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
        }

        public object GetPropertyValue(string propertyName)
        {
            return Properties[propertyName].Value;
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
        /// <summary>
        /// The instances of one WMI class, read from /etc/os-release, /proc/meminfo, /proc/cpuinfo
        /// and the mounted drives.
        /// </summary>
        internal static ManagementObjectCollection Of(string className)
        {
            var instances = new ManagementObjectCollection();
            switch (className.ToLowerInvariant())
            {
                case "win32_operatingsystem":
                    instances.Add(new ManagementObject("Caption", Field("/etc/os-release", "PRETTY_NAME", '=').Trim('"')));
                    break;
                case "win32_physicalmemory":
                    ulong kiloBytes = ulong.Parse(Field("/proc/meminfo", "MemTotal", ':').Split(' ')[0]);
                    // Gives one instance carrying the total usable memory from MemTotal (kB ×
                    // 1024), whereas WMI gives one instance per installed memory module.
                    instances.Add(new ManagementObject("Capacity", kiloBytes * 1024));
                    break;
                case "win32_processor":
                    string name = Field("/proc/cpuinfo", "model name", ':')
                        ?? "CPU implementer " + Field("/proc/cpuinfo", "CPU implementer", ':') + " part " + Field("/proc/cpuinfo", "CPU part", ':');
                    instances.Add(new ManagementObject("Name", name));
                    break;
                case "win32_logicaldisk":
                    foreach (DriveInfo drive in DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed))
                    {
                        instances.Add(drive.IsReady
                            ? new ManagementObject("Name", drive.Name, "Size", (ulong)drive.TotalSize, "FreeSpace", (ulong)drive.TotalFreeSpace)
                            : new ManagementObject("Name", drive.Name, "Size", null, "FreeSpace", null));
                    }
                    break;
                default:
                    // This stub throws ArgumentException for any other class, whereas
                    // System.Management reports an invalid class with ManagementException.
                    throw new ArgumentException("Invalid class " + className);
            }
            return instances;
        }

        /// <summary>
        /// The value of the first line of the file whose key is the given one, or null.
        /// </summary>
        private static string Field(string file, string key, char separator)
        {
            return File.ReadLines(file)
                .Select(line => line.Split(new[] { separator }, 2))
                .Where(parts => parts.Length == 2 && parts[0].Trim() == key)
                .Select(parts => parts[1].Trim())
                .FirstOrDefault();
        }
    }

    public class ManagementClass
    {
        private readonly string ClassName;

        public ManagementClass(string path)
        {
            ClassName = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return ManagementObjectCollection.Of(ClassName);
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string Query;

        public ManagementObjectSearcher(string queryString)
        {
            Query = queryString;
        }

        /// <summary>
        /// Answers "SELECT ... FROM class" with every property of the class's instances.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            // Only the class name after FROM is used; a WHERE clause and the selected property
            // list are ignored, whereas WMI filters the instances and returns only the selected
            // properties.
            return ManagementObjectCollection.Of(Regex.Match(Query, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value);
        }

        public void Dispose()
        {
        }
    }
}
