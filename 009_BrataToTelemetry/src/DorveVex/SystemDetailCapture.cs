/*
 * Gathers a machine identifier and a snapshot of OS, hardware and display facts for the host
 * system record. GetHostSystem pairs the identifier from GetGuid with the nested dictionary from
 * CaptureSystemDetails, whose three groups come from separate capture methods. Each capture step
 * catches its own exceptions, so a failure yields partial data or a random identifier instead of
 * an exception reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using log4net;

namespace DorveVex
{
    using BrataTo.Telemetry;

    internal class SystemDetailCapture
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SystemDetailCapture));
        public static HostSystem GetHostSystem()
        {
            return new HostSystem(
                GetGuid(),
                CaptureSystemDetails());
        }

        /// <summary>
        /// Returns the first disk serial number in sorted order from WMI, or a new random GUID
        /// string when no drive reports one or the query throws.
        /// </summary>
        public static string GetGuid()
        {
            try
            {
                // Query WMI for physical disk drives
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
                {
                    var serialNumbers = new List<string>();

                    foreach (ManagementObject drive in searcher.Get())
                    {
                        // Retrieve the serial number of each drive
                        var serialNumber = drive["SerialNumber"]?.ToString();
                        if (!string.IsNullOrEmpty(serialNumber))
                        {
                            serialNumbers.Add(serialNumber);
                        }
                    }

                    // If multiple disk drives, get the serial number of the first one
                    if (serialNumbers.Count > 0)
                    {
                        // Sorting makes the choice independent of WMI's enumeration order: serials
                        // B7 and A3 give A3 on every run.
                        serialNumbers.Sort(); // Ensure a consistent order if needed
                        return serialNumbers.First();
                    }
                }
            }
            catch
            {
                // Handle any errors (e.g., WMI issues, permission problems)
            }

            // Reached after an exception or when no drive gave a serial; the fallback is random,
            // so it differs on every call.
            _logger.Warn("Generated system guid");
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Each helper catches its own exceptions, so the outer fallback to an empty dictionary is
        /// reached only by failures outside them.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> CaptureSystemDetails()
        {
            try
            {
                return new Dictionary<string, Dictionary<string, string>>
                {
                    { "Os", CaptureOsDetails() },
                    { "Hardware", CaptureHardwareDetails() },
                    { "Display", CaptureDisplayDetails() }
                };
            }
            catch (Exception e)
            {
                _logger.Warn("Failed to capture system details", e);
                return new Dictionary<string, Dictionary<string, string>>();
            }
        }

        private static Dictionary<string, string> CaptureDisplayDetails()
        {
            var displayDetailsDict = new Dictionary<string, string>();

            try
            {
                // The size and working area use the Size and Rectangle ToString formats from
                // System.Drawing, and the monitor count is stored as a plain number.
                displayDetailsDict.Add("PrimaryMonitorSize", SystemInformation.PrimaryMonitorSize.ToString());
                displayDetailsDict.Add("WorkingArea", SystemInformation.WorkingArea.ToString());
                displayDetailsDict.Add("MonitorCount", SystemInformation.MonitorCount.ToString());
                displayDetailsDict.Add("DefaultFont", SystemFonts.DefaultFont.ToString());
            }
            catch (Exception e)
            {
                _logger.Warn("Failed to capture display details", e);
                // On failure the entries added so far are kept and the exception's type name is
                // stored under an empty-string key; the OS and hardware methods do the same.
                displayDetailsDict.Add("", e.GetType().ToString());
            }
            return displayDetailsDict;
        }

        private static Dictionary<string, string> CaptureOsDetails()
        {
            var osDetailsDict = new Dictionary<string, string>();

            try
            {
                // Platform and version come from Environment.OSVersion, while the culture is the
                // current UI culture's English name.
                osDetailsDict.Add("Platform", Environment.OSVersion.Platform.ToString());
                osDetailsDict.Add("Version", Environment.OSVersion.VersionString);
                osDetailsDict.Add("Culture", CultureInfo.CurrentUICulture.EnglishName);
                osDetailsDict.Add("Is64bit", Environment.Is64BitOperatingSystem.ToString());
            }
            catch (Exception e)
            {
                _logger.Warn("Failed to capture os details", e);
                osDetailsDict.Add("", e.GetType().ToString());
            }
            return osDetailsDict;
        }

        private static Dictionary<string, string> CaptureHardwareDetails()
        {
            var hardwareDetailsDict = new Dictionary<string, string>();

            try
            {
                hardwareDetailsDict.Add("ProcessorCount", Environment.ProcessorCount.ToString());

                using (var totalMemoryQuery = new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem"))
                {
                    var totalMemoryResult = totalMemoryQuery.Get().Cast<ManagementObject>().FirstOrDefault();
                    // Win32_ComputerSystem reports TotalPhysicalMemory in bytes.
                    hardwareDetailsDict.Add("TotalPhysicalMemory", totalMemoryResult["TotalPhysicalMemory"].ToString());
                }

                using (var availableMemoryQuery = new ManagementObjectSearcher("SELECT FreePhysicalMemory, TotalVirtualMemorySize FROM Win32_OperatingSystem"))
                {
                    var availableMemoryResult = availableMemoryQuery.Get().Cast<ManagementObject>().FirstOrDefault();
                    // Win32_OperatingSystem reports FreePhysicalMemory and TotalVirtualMemorySize
                    // in kilobytes, unlike the byte count above, and both are stored unconverted.
                    hardwareDetailsDict.Add("AvailablePhysicalMemory", availableMemoryResult["FreePhysicalMemory"].ToString());
                    hardwareDetailsDict.Add("TotalVirtualMemory", availableMemoryResult["TotalVirtualMemorySize"].ToString());
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Failed to capture hardware details", e);
                hardwareDetailsDict.Add("", e.GetType().ToString());
            }

            return hardwareDetailsDict;
        }
    }
}
