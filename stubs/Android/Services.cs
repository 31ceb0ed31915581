// Stand-ins for outside services and libraries the app links: Google Mobile Ads (an ad never loads),
// Firebase Analytics (events recorded, nothing sent), Fabric/Crashlytics (do nothing), Microcharts
// (charts keep their entries; nothing is drawn) and System.Device.Location.GeoCoordinate (Mono has no System.Device).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using SkiaSharp;

namespace Android.Gms.Ads
{
    public class AdRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdLoaded() { }
        public virtual void OnAdClosed() { }
    }

    public class AdView : ViewGroup
    {
        public AdView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void LoadAd(AdRequest request) { }
    }

    public class InterstitialAd : Java.Lang.Object
    {
        public InterstitialAd(Context context) { }
        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }
        /// <summary>
        /// Never true in this stub, and LoadAd and Show do nothing, so the AdListener is never
        /// called; the real InterstitialAd reports true once an ad has loaded.
        /// </summary>
        public bool IsLoaded => false;
        public void LoadAd(AdRequest request) { }
        public void Show() { }
    }
}

namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        private readonly Context _context;
        private FirebaseAnalytics(Context context) { _context = context; }
        public static FirebaseAnalytics GetInstance(Context context) => new FirebaseAnalytics(context);
        /// <summary>
        /// The parameters bundle is ignored and only the event name goes to the phone, whereas the
        /// real FirebaseAnalytics logs the event with its parameters.
        /// </summary>
        public void LogEvent(string name, Bundle parameters) => _context.Phone.LogEvent(name);

        public static class Param
        {
            public const string ItemId = "item_id";
            public const string ItemName = "item_name";
            public const string ContentType = "content_type";
        }
    }
}

namespace Fabric
{
    public class Fabric : Java.Lang.Object
    {
        public static Fabric With(Context context, params Java.Lang.Object[] kits) => new Fabric();
    }
}

namespace Crashlytics
{
    public class Crashlytics : Java.Lang.Object
    {
        public static void HandleManagedExceptions() { }
    }
}

namespace Microcharts
{
    public enum Orientation { Default, Horizontal, Vertical }
    public enum LineMode { None, Spline, Straight }

    public class Entry
    {
        public Entry(float value) { Value = value; }
        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor Color { get; set; }
    }

    public abstract class Chart
    {
        public IEnumerable<Entry> Entries { get; set; }
        public float LabelTextSize { get; set; }
        public SKColor LabelColor { get; set; }
        public SKColor BackgroundColor { get; set; }
        public TimeSpan AnimationDuration { get; set; }
        public bool IsAnimated { get; set; }
    }

    public class LineChart : Chart
    {
        public Orientation LabelOrientation { get; set; }
        public Orientation ValueLabelOrientation { get; set; }
        public LineMode LineMode { get; set; }
    }

    public class DonutChart : Chart
    {
        public float HoleRadius { get; set; }
    }
}

namespace Microcharts.Droid
{
    public class ChartView : View
    {
        public ChartView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Chart Chart { get; set; }
    }
}

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        /// <summary>
        /// No range check here; the System.Device constructor throws ArgumentOutOfRangeException
        /// for a latitude outside -90 to 90 or a longitude outside -180 to 180.
        /// </summary>
        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        /// <summary>Great-circle (haversine) distance in metres.</summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            const double earthRadius = 6376500.0;
            double rad(double d) => d * Math.PI / 180;
            var dLat = rad(other.Latitude - Latitude);
            var dLon = rad(other.Longitude - Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(rad(Latitude)) * Math.Cos(rad(other.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return earthRadius * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
