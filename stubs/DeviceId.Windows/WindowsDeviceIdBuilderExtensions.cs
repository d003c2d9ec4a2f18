// Stand-in for DeviceId.Windows (the served DeviceId 6.11.0 lacks these members): only the members this program calls.
using System;
using System.Linq;
using System.Management;

namespace DeviceId
{
    public static class WindowsDeviceIdBuilderExtensions
    {
        public static DeviceIdBuilder AddProcessorId(this DeviceIdBuilder builder)
        {
            return builder.AddComponent("ProcessorId", new WmiDeviceIdComponent("Win32_Processor", "ProcessorId"));
        }

        public static DeviceIdBuilder AddMotherboardSerialNumber(this DeviceIdBuilder builder)
        {
            return builder.AddComponent("MotherboardSerialNumber", new WmiDeviceIdComponent("Win32_BaseBoard", "SerialNumber"));
        }
    }

    /// <summary>
    /// One WMI property of every instance of a class, sorted and comma-joined; empty where WMI
    /// cannot be queried (not Windows, service stopped, access denied).
    /// </summary>
    public class WmiDeviceIdComponent : IDeviceIdComponent
    {
        private readonly string _className;
        private readonly string _propertyName;

        public WmiDeviceIdComponent(string className, string propertyName)
        {
            _className = className;
            _propertyName = propertyName;
        }

        public string GetValue()
        {
            if (!OperatingSystem.IsWindows())
            {
                return string.Empty;
            }

            try
            {
                using var searcher = new ManagementObjectSearcher($"SELECT {_propertyName} FROM {_className}");
                using var results = searcher.Get();
                var values = results.Cast<ManagementBaseObject>()
                    .Select(o => { using (o) { return o[_propertyName]?.ToString()?.Trim(); } })
                    .Where(v => !string.IsNullOrEmpty(v))
                    .OrderBy(v => v, StringComparer.Ordinal);
                return string.Join(",", values);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
