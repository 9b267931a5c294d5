// Stand-in for the device half of the Xamarin.Essentials 1.8.1 package: the implementation assembly for the stand-in device, with only the members TALVITIA calls.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        /// <summary>The stand-in device takes the Android head's place.</summary>
        public static DevicePlatform Platform
        {
            get { return DevicePlatform.Android; }
        }

        public static string Manufacturer
        {
            get { return "TALVITIA stand-in device"; }
        }
    }

    /// <summary>A platform, compared by name; ToString gives the name.</summary>
    public struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public bool Equals(DevicePlatform other)
        {
            return string.Equals(name, other.name, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is DevicePlatform other && Equals(other);
        }

        public override int GetHashCode()
        {
            return name == null ? 0 : name.GetHashCode();
        }

        public override string ToString()
        {
            return name ?? string.Empty;
        }

        public static bool operator ==(DevicePlatform left, DevicePlatform right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DevicePlatform left, DevicePlatform right)
        {
            return !left.Equals(right);
        }
    }

    /// <summary>
    /// Named by `using static Xamarin.Essentials.Permissions` in TALVITIA; no member is used.
    /// </summary>
    public static class Permissions
    {
    }
}
