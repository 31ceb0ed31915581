// Stand-in for Android.Content (+ .PM, .Res) of Mono.Android: contexts, intents, preferences, receivers, resources.
using System;
using System.Collections.Generic;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string LocationService = "location";
        public const string ActivityService = "activity";
        public const string NotificationService = "notification";

        /// <summary>The phone (app process and device) this context belongs to.</summary>
        public abstract Phone Phone { get; }

        public string PackageName => Phone.PackageName;
        public PM.PackageManager PackageManager => new PM.PackageManager(Phone);
        public Res.Resources Resources => new Res.Resources(Phone);

        public string GetString(int resId) => Resources.GetString(resId);
        public Graphics.Drawables.Drawable GetDrawable(int id) => new Graphics.Drawables.Drawable(Phone.Res.ShortName(id));
        public virtual void StartActivity(Intent intent) => Phone.StartActivity(intent);
        public ComponentName StartService(Intent service) => Phone.StartService(service);

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ConnectivityService: return new Net.ConnectivityManager(Phone);
                case LocationService: return new Locations.LocationManager(Phone);
                case ActivityService: return new App.ActivityManager(Phone);
                case NotificationService: return new App.NotificationManager(Phone);
                default: return null;
            }
        }
    }

    public class ContextWrapper : Context
    {
        internal Phone AttachedPhone;
        public override Phone Phone => AttachedPhone ?? Phone.Current;
    }

    public interface ISharedPreferences : IDisposable
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        bool Commit();
    }

    public class Intent : Java.Lang.Object
    {
        public string Action { get; private set; }
        public Type ComponentType { get; private set; }
        public Bundle Extras { get; private set; }
        internal bool ClearTask;
        internal readonly Dictionary<string, int[]> IntArrays = new Dictionary<string, int[]>();

        public Intent(string action) { Action = action; }
        /// <summary>
        /// The context argument is ignored here; in Android it supplies the package of the target
        /// component.
        /// </summary>
        public Intent(Context packageContext, Type type) { ComponentType = type; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent PutExtra(string name, int[] value) { IntArrays[name] = value; return this; }
        public int[] GetIntArrayExtra(string name) => IntArrays.TryGetValue(name, out var v) ? v : null;

        public Intent PutExtras(Bundle extras)
        {
            Extras = Extras ?? new Bundle();
            foreach (var v in extras.Values) Extras.Values[v.Key] = v.Value;
            return this;
        }

        public Intent PutExtra(string name, string value) { PutExtras(new Bundle()); Extras.PutString(name, value); return this; }
        public string GetStringExtra(string name) => Extras?.GetString(name);

        public override string ToString() => ComponentType != null ? ComponentType.FullName + (Action != null ? " " + Action : "") : Action;
    }

    public class ComponentName : Java.Lang.Object
    {
        public string ClassName { get; }
        /// <summary>
        /// The context is ignored here; Android takes the component's package name from it.
        /// </summary>
        public ComponentName(Context context, string className) { ClassName = className; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum Permission { Granted = 0, Denied = -1 }

    public class PackageManager : Java.Lang.Object
    {
        private readonly Phone _phone;
        internal PackageManager(Phone phone) { _phone = phone; }

        /// <summary>The launcher intent of an installed package: only the app itself is installed here.</summary>
        public Intent GetLaunchIntentForPackage(string packageName) =>
            packageName == _phone.PackageName ? new Intent(_phone.Application, _phone.LauncherActivity) : null;
    }
}

namespace Android.Content.Res
{
    [Flags]
    public enum ScreenLayout { SizeUndefined = 0, SizeSmall = 1, SizeNormal = 2, SizeLarge = 3, SizeXlarge = 4, SizeMask = 15 }

    public class Configuration : Java.Lang.Object
    {
        public ScreenLayout ScreenLayout { get; set; }
    }

    public class Resources : Java.Lang.Object
    {
        private readonly Phone _phone;
        internal Resources(Phone phone) { _phone = phone; }

        public string GetString(int id) => _phone.Res.Value(id);
        public Graphics.Color GetColor(int id) => Graphics.Color.ParseColor(_phone.Res.Value(id));
        public Configuration Configuration => new Configuration { ScreenLayout = _phone.ScreenSize };
        public Util.DisplayMetrics DisplayMetrics => new Util.DisplayMetrics { Density = _phone.Density, WidthPixels = _phone.WidthPixels };

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public int WidthPixels { get; set; }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static Content.ISharedPreferences GetDefaultSharedPreferences(Content.Context context) => context.Phone.Prefs;
    }
}
