using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EPNetUtils.Helper
{
    /// <summary>
    /// Machine identity from WMI on Windows and from /sys/class/dmi/id elsewhere.
    /// </summary>
    public static class ComputerInfoHelper
    {
        public static string GetFirstLogicalSerialNumber() { return First(Query("Win32_LogicalDisk", "VolumeSerialNumber", null)); }
        public static string GetFirstCpuSerial() { return First(Query("Win32_Processor", "ProcessorId", null)); }
        public static string GetFirstUniversalUniqueIdentifier() { return First(Query("Win32_ComputerSystemProduct", "UUID", "product_uuid")); }
        public static IEnumerable<string> GetOSVersion() { return Query("Win32_OperatingSystem", "Caption", null, Environment.OSVersion.VersionString); }
        public static IEnumerable<string> GetOSArchitecture() { return Query("Win32_OperatingSystem", "OSArchitecture", null, Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"); }
        public static IEnumerable<string> GetModel() { return Query("Win32_ComputerSystem", "Model", "product_name"); }
        public static IEnumerable<string> GetSystemType() { return Query("Win32_ComputerSystem", "SystemType", null, Environment.Is64BitOperatingSystem ? "x64-based PC" : "x86-based PC"); }
        public static IEnumerable<string> GetChassisType() { return Query("Win32_SystemEnclosure", "ChassisTypes", "chassis_type"); }

        public static string ToString(IEnumerable<string> values)
        {
            return string.Join(", ", values ?? Enumerable.Empty<string>());
        }

        private static string First(IEnumerable<string> values)
        {
            return values.FirstOrDefault() ?? string.Empty;
        }

        private static IEnumerable<string> Query(string wmiClass, string property, string dmiFile, string fallback = null)
        {
            var result = new List<string>();
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    using (var searcher = new System.Management.ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
                    {
                        foreach (System.Management.ManagementObject o in searcher.Get())
                        {
                            var value = o[property];
                            var many = value as Array;
                            if (many != null)
                                result.AddRange(many.Cast<object>().Select(Convert.ToString));
                            else if (value != null)
                                result.Add(Convert.ToString(value).Trim());
                        }
                    }
                }
                else if (dmiFile != null && File.Exists("/sys/class/dmi/id/" + dmiFile))
                {
                    result.Add(File.ReadAllText("/sys/class/dmi/id/" + dmiFile).Trim());
                }
            }
            catch
            {
            }
            if (result.Count == 0 && fallback != null)
                result.Add(fallback);
            return result;
        }
    }
}
