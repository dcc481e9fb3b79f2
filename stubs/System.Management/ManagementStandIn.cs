// Stand-in for the framework's System.Management (WMI), used on machines that lack WMI (Linux under Mono).
// It parses the "Select * from Win32_X [where P = 'v' [and ...]]" queries the code sends and answers the
// classes it serves from this machine's own facts (/proc, /sys, /etc/machine-id, mounted drives). A property
// it cannot know is null; a class it does not serve has no instances. MANAGEMENT_STANDIN_ROOT, when set, is
// put in front of every file path it reads.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// Runs a WQL select query against this machine's facts.
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string scope;
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
            : this(@"root\cimv2", queryString)
        {
        }

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.scope = scope;
            this.queryString = queryString;
        }

        /// <summary>
        /// Returns the instances of the queried class that satisfy the where-clause.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            // Only "select * from Class" is parsed, with an optional where-clause of terms joined
            // by and. Any other WQL throws ArgumentException here, such as a property list, or, or
            // operators other than = and like. The real searcher reports query errors as
            // ManagementException.
            Match query = Regex.Match(queryString, @"^\s*select\s+\*\s+from\s+(\w+)(?:\s+where\s+(.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!query.Success)
                throw new ArgumentException("Invalid query: " + queryString);

            var conditions = new List<Func<ManagementBaseObject, bool>>();
            if (query.Groups[2].Success)
            {
                foreach (string term in Regex.Split(query.Groups[2].Value, @"\s+and\s+", RegexOptions.IgnoreCase))
                    conditions.Add(ParseCondition(term));
            }

            var instances = new List<ManagementObject>();
            // A scope other than root\cimv2 (leading backslashes and dots ignored) gives an empty
            // collection here, where the real searcher queries that namespace.
            if (string.Equals(scope.TrimStart('\\', '.'), @"root\cimv2", StringComparison.OrdinalIgnoreCase))
            {
                foreach (Dictionary<string, object> properties in MachineFacts.Instances(query.Groups[1].Value))
                {
                    var instance = new ManagementObject(properties);
                    if (conditions.All(c => c(instance)))
                        instances.Add(instance);
                }
            }
            return new ManagementObjectCollection(instances);
        }

        /// <summary>
        /// Parses "Property = 'value'" or "Property like 'pattern'" (WQL compares without case).
        /// </summary>
        private Func<ManagementBaseObject, bool> ParseCondition(string term)
        {
            Match m = Regex.Match(term, @"^\s*(\w+)\s*(=|like)\s*'((?:[^'\\]|\\.)*)'\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new ArgumentException("Invalid query: " + queryString);

            string property = m.Groups[1].Value;
            string op = m.Groups[2].Value.ToLowerInvariant();
            string value = Regex.Replace(m.Groups[3].Value, @"\\(.)", "$1");
            if (op == "like")
            {
                // Only % and _ act as wildcards here. WQL's [ ] character sets and ^ are escaped
                // and so match only themselves.
                var pattern = new Regex("^" + Regex.Escape(value).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return o => o[property] != null && pattern.IsMatch(o[property].ToString());
            }
            return o => o[property] != null && string.Equals(o[property].ToString(), value, StringComparison.OrdinalIgnoreCase);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The instances a query returned.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> instances;

        internal ManagementObjectCollection(List<ManagementObject> instances)
        {
            this.instances = instances;
        }

        public IEnumerator GetEnumerator()
        {
            return instances.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One instance of a WMI class: its properties by name (case-insensitive).
    /// </summary>
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(this); }
        }

        public object GetPropertyValue(string propertyName)
        {
            object value;
            // A property name the instance lacks gives null here, unlike the real class, which
            // throws ManagementException.
            return properties.TryGetValue(propertyName, out value) ? value : null;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> properties)
            : base(properties)
        {
        }

        /// <summary>
        /// The classes served here have no methods.
        /// </summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            // This stub throws InvalidOperationException, where the real class throws
            // ManagementException for a method it does not find.
            throw new InvalidOperationException("Method not found: " + methodName);
        }
    }

    public class PropertyDataCollection
    {
        private readonly ManagementBaseObject owner;

        internal PropertyDataCollection(ManagementBaseObject owner)
        {
            this.owner = owner;
        }

        public PropertyData this[string propertyName]
        {
            // An unknown property name gives a PropertyData whose Value is null here, where the
            // real collection throws ManagementException.
            get { return new PropertyData(owner.GetPropertyValue(propertyName)); }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    /// <summary>
    /// Reads the facts behind each served Win32 class from this machine.
    /// </summary>
    internal static class MachineFacts
    {
        private static string Root
        {
            get { return Environment.GetEnvironmentVariable("MANAGEMENT_STANDIN_ROOT") ?? ""; }
        }

        private static string ReadText(string path)
        {
            try
            {
                string text = File.ReadAllText(Root + path).Trim();
                return text.Length == 0 ? null : text;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Dictionary<string, object> NewInstance()
        {
            return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        private static IEnumerable<string> Entries(string directory)
        {
            try
            {
                return Directory.GetFileSystemEntries(Root + directory).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToList();
            }
            catch (Exception)
            {
                return new string[0];
            }
        }

        public static IEnumerable<Dictionary<string, object>> Instances(string className)
        {
            switch (className.ToLowerInvariant())
            {
                case "win32_bios":
                    return One("Version", ReadText("/sys/class/dmi/id/bios_version"), "SerialNumber", ReadText("/sys/class/dmi/id/product_serial"));
                case "win32_baseboard":
                    return One("Product", ReadText("/sys/class/dmi/id/board_name"), "Manufacturer", ReadText("/sys/class/dmi/id/board_vendor"));
                case "win32_computersystemproduct":
                    string uuid = ReadText("/sys/class/dmi/id/product_uuid");
                    return One("UUID", uuid == null ? null : uuid.ToUpperInvariant());
                case "win32_operatingsystem":
                    return One("SerialNumber", ReadText("/etc/machine-id"));
                case "win32_physicalmemory":
                    return PhysicalMemory();
                case "win32_processor":
                    return Processors();
                case "win32_logicaldisk":
                    return LogicalDisks();
                case "win32_diskdrive":
                    return DiskDrives();
                case "win32_videocontroller":
                    return VideoControllers();
                case "win32_networkadapterconfiguration":
                case "win32_networkadapter":
                    return NetworkAdapters();
                default:
                    // A class not served here gives no instances. Real WMI returns the instances
                    // of any class it has and throws ManagementException for a class that does not
                    // exist.
                    return new Dictionary<string, object>[0];
            }
        }

        private static IEnumerable<Dictionary<string, object>> One(params object[] namesAndValues)
        {
            var instance = NewInstance();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                instance[(string)namesAndValues[i]] = namesAndValues[i + 1];
            return new[] { instance };
        }

        /// <summary>
        /// One module holding the memory /proc/meminfo reports; its serial number is not known.
        /// </summary>
        private static IEnumerable<Dictionary<string, object>> PhysicalMemory()
        {
            string meminfo = ReadText("/proc/meminfo");
            Match total = Regex.Match(meminfo ?? "", @"^MemTotal:\s+(\d+)\s*kB", RegexOptions.Multiline);
            if (!total.Success)
                return new Dictionary<string, object>[0];
            return One("Capacity", ulong.Parse(total.Groups[1].Value) * 1024UL, "SerialNumber", null);
        }

        /// <summary>
        /// CPUID leaf 1 EDX bits 0..31 by their /proc/cpuinfo flag names.
        /// </summary>
        private static readonly string[] EdxFlags =
        {
            "fpu", "vme", "de", "pse", "tsc", "msr", "pae", "mce", "cx8", "apic", null, "sep", "mtrr", "pge", "mca", "cmov",
            "pat", "pse36", "pn", "clflush", null, "dts", "acpi", "mmx", "fxsr", "sse", "sse2", "ss", "ht", "tm", "ia64", "pbe"
        };

        /// <summary>
        /// One instance per physical package in /proc/cpuinfo.
        /// </summary>
        private static IEnumerable<Dictionary<string, object>> Processors()
        {
            var result = new List<Dictionary<string, object>>();
            var packages = new HashSet<string>();
            foreach (string block in Regex.Split(ReadText("/proc/cpuinfo") ?? "", @"\n\s*\n"))
            {
                var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match f in Regex.Matches(block, @"^([^:\n]+?)\s*:[ \t]*(.*)$", RegexOptions.Multiline))
                    fields[f.Groups[1].Value.Trim()] = f.Groups[2].Value.Trim();
                if (!fields.ContainsKey("processor") || !packages.Add(Field(fields, "physical id") ?? "0"))
                    continue;

                var instance = NewInstance();
                string vendor = Field(fields, "vendor_id");
                string[] flags = (Field(fields, "flags") ?? "").Split(' ');
                int family, model, stepping;
                bool known = int.TryParse(Field(fields, "cpu family"), out family) & int.TryParse(Field(fields, "model"), out model) & int.TryParse(Field(fields, "stepping"), out stepping);
                double mhz;

                instance["Manufacturer"] = vendor;
                if (double.TryParse(Field(fields, "cpu MHz"), NumberStyles.Float, CultureInfo.InvariantCulture, out mhz))
                    instance["CurrentClockSpeed"] = (uint)Math.Round(mhz);
                if (Field(fields, "flags") != null)
                    instance["DataWidth"] = (ushort)(flags.Contains("lm") ? 64 : 32);
                if (known)
                {
                    string architecture = flags.Contains("lm") ? (vendor == "AuthenticAMD" ? "AMD64" : "Intel64") : "x86";
                    instance["Caption"] = string.Format("{0} Family {1} Model {2} Stepping {3}", architecture, family, model, stepping);

                    uint eax = (uint)(stepping & 0xF) | (uint)(model & 0xF) << 4 | (uint)Math.Min(family, 15) << 8 | (uint)(model >> 4) << 16 | (uint)Math.Max(family - 15, 0) << 20;
                    uint edx = 0;
                    for (int bit = 0; bit < 32; bit++)
                        if (EdxFlags[bit] != null && flags.Contains(EdxFlags[bit]))
                            edx |= 1u << bit;
                    instance["ProcessorId"] = edx.ToString("X8") + eax.ToString("X8");
                }
                result.Add(instance);
            }
            return result;
        }

        private static string Field(Dictionary<string, string> fields, string name)
        {
            string value;
            return fields.TryGetValue(name, out value) && value.Length > 0 ? value : null;
        }

        /// <summary>
        /// One instance per mounted block device; the volume serial is its file-system UUID when
        /// /dev/disk/by-uuid names it.
        /// </summary>
        private static IEnumerable<Dictionary<string, object>> LogicalDisks()
        {
            var uuids = new Dictionary<string, string>();
            foreach (string uuid in Entries("/dev/disk/by-uuid"))
            {
                try
                {
                    string link = ReadLink(Root + "/dev/disk/by-uuid/" + uuid);
                    if (link != null)
                        uuids[Path.GetFileName(link)] = uuid.ToUpperInvariant();
                }
                catch (Exception)
                {
                }
            }

            var result = new List<Dictionary<string, object>>();
            foreach (string line in (ReadText("/proc/mounts") ?? "").Split('\n'))
            {
                string[] parts = line.Split(' ');
                if (parts.Length < 3 || !parts[0].StartsWith("/dev/"))
                    continue;
                var instance = NewInstance();
                string serial;
                instance["VolumeSerialNumber"] = uuids.TryGetValue(Path.GetFileName(parts[0]), out serial) ? serial : null;
                result.Add(instance);
            }
            return result;
        }

        [System.Runtime.InteropServices.DllImport("libc", EntryPoint = "readlink")]
        private static extern int NativeReadLink(string path, byte[] buffer, int size);

        /// <summary>
        /// The target of a symbolic link, or null when the path is no link.
        /// </summary>
        private static string ReadLink(string path)
        {
            try
            {
                var buffer = new byte[4096];
                int length = NativeReadLink(path, buffer, buffer.Length);
                return length <= 0 ? null : System.Text.Encoding.UTF8.GetString(buffer, 0, length);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// One instance per block device backed by hardware (/sys/block/X/device).
        /// </summary>
        private static IEnumerable<Dictionary<string, object>> DiskDrives()
        {
            var result = new List<Dictionary<string, object>>();
            foreach (string disk in Entries("/sys/block"))
            {
                string sys = "/sys/block/" + disk;
                if (!Directory.Exists(Root + sys + "/device"))
                    continue;
                var instance = NewInstance();
                instance["MediaType"] = ReadText(sys + "/removable") == "1" ? "Removable Media" : "Fixed hard disk media";
                instance["SerialNumber"] = ReadText(sys + "/serial") ?? ReadText(sys + "/device/serial");
                instance["Signature"] = MbrSignature("/dev/" + disk);
                result.Add(instance);
            }
            return result;
        }

        /// <summary>
        /// The MBR disk signature (bytes 440-443), or null without a readable MBR.
        /// </summary>
        private static object MbrSignature(string device)
        {
            try
            {
                var sector = new byte[512];
                using (FileStream s = File.OpenRead(Root + device))
                {
                    if (s.Read(sector, 0, 512) != 512 || sector[510] != 0x55 || sector[511] != 0xAA)
                        return null;
                }
                return BitConverter.ToUInt32(sector, 440);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// One instance per DRM card; the caption is the device name pci.ids gives its PCI ids.
        /// </summary>
        private static IEnumerable<Dictionary<string, object>> VideoControllers()
        {
            var result = new List<Dictionary<string, object>>();
            foreach (string card in Entries("/sys/class/drm").Where(n => Regex.IsMatch(n, @"^card\d+$")))
            {
                var instance = NewInstance();
                string vendor = ReadText("/sys/class/drm/" + card + "/device/vendor");
                string device = ReadText("/sys/class/drm/" + card + "/device/device");
                instance["Caption"] = vendor == null || device == null ? null : PciName(vendor.Substring(2), device.Substring(2));
                result.Add(instance);
            }
            return result;
        }

        private static string PciName(string vendor, string device)
        {
            string ids = ReadText("/usr/share/misc/pci.ids") ?? ReadText("/usr/share/hwdata/pci.ids");
            if (ids == null)
                return null;
            Match m = Regex.Match(ids, "^" + vendor + @"\s+.*\n(?:\t.*\n|#.*\n)*?\t" + device + @"\s+(.+)$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value.Trim() : null;
        }

        /// <summary>
        /// One instance per network interface with a hardware address; its service is the driver's
        /// name. Interfaces have no GUID here.
        /// </summary>
        private static IEnumerable<Dictionary<string, object>> NetworkAdapters()
        {
            var result = new List<Dictionary<string, object>>();
            foreach (string name in Entries("/sys/class/net"))
            {
                string address = ReadText("/sys/class/net/" + name + "/address");
                if (address == null || address.Trim('0', ':').Length == 0)
                    continue;
                var instance = NewInstance();
                string driver = ReadLink(Root + "/sys/class/net/" + name + "/device/driver");
                instance["MACAddress"] = address.ToUpperInvariant();
                instance["ServiceName"] = driver == null ? null : Path.GetFileName(driver);
                instance["GUID"] = null;
                result.Add(instance);
            }
            return result;
        }
    }
}
