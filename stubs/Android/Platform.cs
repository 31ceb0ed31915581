// Stand-in for the smaller parts of Mono.Android the app uses: Android.Graphics(+.Drawables),
// Android.Locations, Android.Net, Android.Provider, Android.Manifest, Android.Resource and Android.Runtime.
using System;
using System.Globalization;
using System.Linq;
using Android.OS;
using Android.StandIn;

namespace Android.Graphics
{
    public struct Color
    {
        public byte A, R, G, B;
        public Color(int r, int g, int b, int a = 255) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public static Color Blue => new Color(0, 0, 255);

        /// <summary>Parses "#RRGGBB" or "#AARRGGBB", as android.graphics.Color.parseColor does.</summary>
        public static Color ParseColor(string colorString)
        {
            // Only the hex forms are read here. Android's parseColor also accepts colour names
            // such as red or blue, which this stub rejects with an ArgumentException.
            if (colorString == null || colorString[0] != '#' || (colorString.Length != 7 && colorString.Length != 9))
                throw new ArgumentException("Unknown color " + colorString);
            var v = uint.Parse(colorString.Substring(1), NumberStyles.HexNumber);
            return new Color((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, colorString.Length == 7 ? 255 : (int)(v >> 24));
        }

        public override string ToString() => $"#{A:x2}{R:x2}{G:x2}{B:x2}";
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        /// <summary>The resource name of the drawable, or its colour.</summary>
        public string Name { get; }
        public Drawable(string name) { Name = name; }
        /// <summary>
        /// The callback is dropped here, whereas Android's Drawable keeps it so it can ask its
        /// owner to redraw.
        /// </summary>
        public void SetCallback(ICallback callback) { }
        public override string ToString() => Name;

        public interface ICallback { }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) : base(color.ToString()) { }
    }
}

namespace Android.Locations
{
    public enum Accuracy { Fine = 1, Coarse = 2 }
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Accuracy { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string PassiveProvider = "passive";
        private readonly Phone _phone;
        internal LocationManager(Phone phone) { _phone = phone; }

        /// <summary>gps for fine accuracy, network for coarse, among the device's (enabled, if asked) providers.</summary>
        public string GetBestProvider(Criteria criteria, bool enabledOnly)
        {
            // Only Accuracy is weighed, and only gps or network can be chosen. Android also weighs
            // the criteria's power requirement and other needs, and chooses among all of the
            // device's providers.
            var order = criteria.Accuracy == Accuracy.Fine ? new[] { GpsProvider, NetworkProvider } : new[] { NetworkProvider, GpsProvider };
            return order.FirstOrDefault(p => _phone.ProvidersEnabled.ContainsKey(p) && (!enabledOnly || _phone.ProvidersEnabled[p]));
        }

        public bool IsProviderEnabled(string provider) => _phone.ProvidersEnabled.TryGetValue(provider, out var on) && on;

        public Location GetLastKnownLocation(string provider)
        {
            if (!_phone.PermissionsGranted) throw new Java.Lang.SecurityException();
            return _phone.LastKnown.TryGetValue(provider, out var l) ? l : null;
        }

        /// <summary>Updates come on the calling thread's looper: only the UI thread has one.</summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            if (!_phone.IsUiThread) throw new Java.Lang.RuntimeException("Can't create handler inside thread that has not called Looper.prepare()");
            lock (_phone.LocationListeners) if (!_phone.LocationListeners.Contains(listener)) _phone.LocationListeners.Add(listener);
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (_phone.LocationListeners) _phone.LocationListeners.Remove(listener);
        }
    }
}

namespace Android.Net
{
    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected { get; internal set; }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        private readonly Phone _phone;
        internal ConnectivityManager(Phone phone) { _phone = phone; }
        /// <summary>The connected network, or null when the device is offline.</summary>
        public NetworkInfo ActiveNetworkInfo => _phone.NetworkConnected ? new NetworkInfo { IsConnected = true } : null;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }

    /// <summary>Platform resources (android.R) with their real values.</summary>
    public static class Resource
    {
        public static class Color
        {
            public const int HoloBlueDark = 17170451;
            public const int HoloGreenDark = 17170453;
            public const int HoloRedDark = 17170455;
            public const int Transparent = 17170445;
        }

        public static class Id
        {
            public const int Text1 = 16908308;
        }

        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public class GeneratedEnumAttribute : Attribute { }
}
