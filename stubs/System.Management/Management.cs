// Stand-in for WMI (System.Management): Mono has none. Only what DeviceFingerprint calls:
// win32_logicaldisk's VolumeSerialNumber and win32_processor's ProcessorId, both read from this
// machine (/proc/self/mountinfo and /proc/cpuinfo).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.Management
{
    /// <summary>
    /// Only win32_logicaldisk objects, through Get, and the win32_processor class, through
    /// GetInstances, are served here, from /proc on the running machine rather than from WMI; any
    /// other path or class throws ManagementException.
    /// </summary>
    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class ManagementObject : IDisposable
    {
        private readonly string path;

        public ManagementObject(string path)
        {
            this.path = path;
            Properties = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);
        }

        public Dictionary<string, PropertyData> Properties { get; private set; }

        public object this[string name]
        {
            // Asking for a property that is not in Properties throws KeyNotFoundException here,
            // where WMI throws ManagementException.
            get { return Properties[name].Value; }
        }

        /// <summary>
        /// Reads the object a path such as win32_logicaldisk.deviceid="/:" names: the serial of
        /// the volume mounted there is its device number (major:minor) in hex.
        /// </summary>
        public void Get()
        {
            string[] parts = path.Split(new[] { '.' }, 2);
            if (!parts[0].Equals("win32_logicaldisk", StringComparison.OrdinalIgnoreCase) || parts.Length < 2)
            {
                throw new ManagementException("Not found: " + path);
            }
            string mountPoint = parts[1].Substring(parts[1].IndexOf('=') + 1).Trim('"').TrimEnd(':');
            foreach (string line in File.ReadAllLines("/proc/self/mountinfo"))
            {
                string[] fields = line.Split(' ');
                if (fields[4] == mountPoint)
                {
                    string[] device = fields[2].Split(':');
                    uint serial = (uint.Parse(device[0], CultureInfo.InvariantCulture) << 20) | uint.Parse(device[1], CultureInfo.InvariantCulture);
                    Properties["VolumeSerialNumber"] = new PropertyData { Value = serial.ToString("X8") };
                    return;
                }
            }
            throw new ManagementException("Not found: " + path);
        }

        /// <summary>
        /// Does nothing here; no WMI object is held to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementClass : ManagementObject
    {
        private static readonly string[] SignatureFields = { "cpu family", "model", "stepping", "CPU implementer", "CPU variant", "CPU part", "CPU revision" };
        private readonly string className;

        public ManagementClass(string path) : base(path)
        {
            className = path;
        }

        /// <summary>
        /// win32_processor: one instance, the first processor, whose ProcessorId is made of the
        /// identifying numbers /proc/cpuinfo gives for it, in hex.
        /// </summary>
        public List<ManagementObject> GetInstances()
        {
            if (!className.Equals("win32_processor", StringComparison.OrdinalIgnoreCase))
            {
                throw new ManagementException("Invalid class: " + className);
            }
            var fields = File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries)[0]
                .Split('\n').Where(l => l.Contains(':'))
                .ToDictionary(l => l.Substring(0, l.IndexOf(':')).Trim(), l => l.Substring(l.IndexOf(':') + 1).Trim());
            string id = string.Concat(SignatureFields.Where(fields.ContainsKey).Select(f => fields[f].StartsWith("0x")
                ? Convert.ToInt64(fields[f], 16).ToString("X2")
                : long.Parse(fields[f], CultureInfo.InvariantCulture).ToString("X2")));
            var processor = new ManagementObject(className);
            processor.Properties["ProcessorId"] = new PropertyData { Value = id };
            return new List<ManagementObject> { processor };
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
