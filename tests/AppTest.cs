using System;
using System.IO;
using Android.Locations;
using Android.OS;
using Android.StandIn;
using WeatherServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace zeusWeather.Tests
{
    /// <summary>A fresh phone (app process and device) with the weather stand-in behind it, for one test.</summary>
    public abstract class AppTest : IDisposable
    {
        public const double London = 51.5074, LondonLon = -0.1278;
        /// <summary>
        /// Port 0 lets the stub pick a free loopback port, so every test gets its own server.
        /// </summary>
        protected readonly StubWeatherServer Server = new StubWeatherServer(0);
        protected readonly Phone Phone;

        protected AppTest()
        {
            // A new temp directory per test, so prefs and files never carry over from one test to
            // the next.
            Phone = new Phone(typeof(MainActivity).Assembly, Path.Combine(Path.GetTempPath(), "zeusWeather-test-" + Guid.NewGuid().ToString("N")));
            Phone.SdkInt = BuildVersionCodes.O; // MainActivity starts no background service from O on
            PointAt(Server.BaseAddress);
        }

        /// <summary>
        /// All three services are pointed at one address; the app reads these prefs, so a test can
        /// swap in an address where nothing listens.
        /// </summary>
        protected void PointAt(string baseAddress) => Phone.Prefs.Edit().PutString("apixu_base_address", baseAddress)
            .PutString("openweathermap_base_address", baseAddress).PutString("waqi_base_address", baseAddress).Commit();

        protected void At(double latitude, double longitude) => Phone.LastKnown[LocationManager.NetworkProvider] =
            new Location(LocationManager.NetworkProvider) { Latitude = latitude, Longitude = longitude, Accuracy = 500 };

        public void Dispose()
        {
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null; // a test may set the phone's language
            Assert.Empty(Phone.Crashes);
            Phone.Dispose();
            Server.Dispose();
        }
    }
}
