// Stand-in for WMI (System.Management), compiled where the system is not Windows. It answers a
// Win32_PnPEntity query by its PNPDeviceID LIKE pattern from the USB devices that Linux lists in
// sysfs (or in the folder of that layout that ZALMEBEX_USB_DEVICES names), each with Status OK.
using System.Collections;
using System.Text.RegularExpressions;

namespace System.Management;

public sealed class ManagementObjectSearcher : IDisposable
{
    private readonly string _queryString;

    public ManagementObjectSearcher(string queryString)
    {
        _queryString = queryString;
    }

    public ManagementObjectCollection Get()
    {
        // Only the LIKE pattern is read; other conditions in the query are ignored, whereas WMI
        // applies the whole WQL query.
        var like = Regex.Match(_queryString, "PNPDeviceID LIKE '([^']*)'", RegexOptions.IgnoreCase).Groups[1].Value;
        var pattern = "^" + Regex.Escape(like.Replace(@"\\", @"\")).Replace("%", ".*").Replace("_", ".") + "$";
        var root = Environment.GetEnvironmentVariable("ZALMEBEX_USB_DEVICES") ?? "/sys/bus/usb/devices";
        return new ManagementObjectCollection(Directory.EnumerateDirectories(root)
            .Where(folder => File.Exists(Path.Combine(folder, "idVendor")) && File.Exists(Path.Combine(folder, "idProduct")))
            .Select(folder => $@"USB\VID_{Read(folder, "idVendor")}&PID_{Read(folder, "idProduct")}\{Path.GetFileName(folder)}")
            .Where(deviceId => Regex.IsMatch(deviceId, pattern, RegexOptions.IgnoreCase))
            .Select(deviceId => new ManagementObject(new() { ["PNPDeviceID"] = deviceId, ["Status"] = "OK" }))
            .ToList());
    }

    public void Dispose()
    {
    }

    private static string Read(string folder, string name) =>
        File.ReadAllText(Path.Combine(folder, name)).Trim().ToUpperInvariant();
}

public sealed class ManagementObjectCollection : IEnumerable, IDisposable
{
    private readonly List<ManagementObject> _objects;

    internal ManagementObjectCollection(List<ManagementObject> objects)
    {
        _objects = objects;
    }

    public IEnumerator GetEnumerator() => _objects.GetEnumerator();

    public void Dispose()
    {
    }
}

public sealed class ManagementObject
{
    private readonly Dictionary<string, object?> _properties;

    internal ManagementObject(Dictionary<string, object?> properties)
    {
        _properties = properties;
    }

    public object? this[string propertyName] => _properties[propertyName];
}
