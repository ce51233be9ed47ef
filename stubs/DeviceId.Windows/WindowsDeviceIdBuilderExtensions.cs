// Stand-in for DeviceId.Windows: adds the processor id and the motherboard serial number,
// read through WMI, to DeviceId's own DeviceIdBuilder. Where WMI is not there the value is empty.
using System;
using System.Management;
using DeviceId.Components;

namespace DeviceId
{
    public static class WindowsDeviceIdBuilderExtensions
    {
        public static DeviceIdBuilder AddProcessorId(this DeviceIdBuilder builder)
        {
            return builder.AddComponent("ProcessorId", new DeviceIdComponent(() => ReadWmi("Win32_Processor", "ProcessorId")));
        }

        public static DeviceIdBuilder AddMotherboardSerialNumber(this DeviceIdBuilder builder)
        {
            return builder.AddComponent("MotherboardSerialNumber", new DeviceIdComponent(() => ReadWmi("Win32_BaseBoard", "SerialNumber")));
        }

        // First non-empty value of the property over the instances of the WMI class; empty when WMI can't be read.
        private static string ReadWmi(string wmiClass, string property)
        {
            if (!OperatingSystem.IsWindows()) return "";
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
                using (var results = searcher.Get())
                {
                    foreach (ManagementBaseObject item in results)
                    {
                        var value = item[property]?.ToString()?.Trim();
                        if (!string.IsNullOrEmpty(value)) return value;
                    }
                }
            }
            catch (Exception) { }
            return "";
        }
    }
}
