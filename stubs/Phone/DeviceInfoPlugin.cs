// Stand-in for Plugin.DeviceInfo (not served on NuGet here): the app id made from the device's id.
using System;

namespace Plugin.DeviceInfo
{
    public class DeviceInfoImplementation
    {
        public string Id => Environment.MachineName;

        public string GenerateAppId(bool usingPhoneId = false, string prefix = null, string suffix = null)
        {
            var id = usingPhoneId ? Id : Guid.NewGuid().ToString();
            return (prefix ?? string.Empty) + id + (suffix ?? string.Empty);
        }
    }

    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }
}
