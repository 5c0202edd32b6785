/*
 * Reports whether a USB device with one fixed vendor and product ID prefix is connected, by
 * querying WMI for matching PnP entities and checking whether any has Status OK, ignoring case.
 */
using System.Management;
using System.Runtime.Versioning;

namespace ZalmeBex.Services;

[SupportedOSPlatform("windows")]
public sealed class WindowsUsbDeviceDetector : IUsbDeviceDetector
{
    public bool IsSteamFramePresent()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(
                "SELECT PNPDeviceID, Status FROM Win32_PnPEntity WHERE PNPDeviceID LIKE 'USB\\\\VID_28DE&PID_2460%'");
            using var collection = searcher.Get();
            return collection.Cast<ManagementObject>().Any(device =>
                string.Equals(device["Status"]?.ToString(), "OK", StringComparison.OrdinalIgnoreCase));
        }
        catch
        {
            // Any WMI failure counts as not present.
            return false;
        }
    }
}
