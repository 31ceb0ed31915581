/*
 * Holds ScreenTest, the helpers the screen tests share, and the tests of the main screen. The
 * helpers count fetches by the "GetWeather" analytics event, read the cached forecast from the
 * "weather_Temp" preference, and format temperatures and day names for comparison with the
 * screens' text. Because of this, most expectations come from the cached forecast rather than
 * fixed numbers. The main screen has two pagers: viewPager for the tabs and viewpager for the day
 * pages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Android.Locations;
using Android.Support.V4.View;
using Android.Widget;
using APIXULib;
using Microcharts.Droid;
using Newtonsoft.Json;
using Xunit;

namespace zeusWeather.Tests
{
    /// <summary>What the screen tests share: the app's strings, fetches counted, the cached forecast.</summary>
    public abstract class ScreenTest : AppTest
    {
        /// <summary>
        /// Looks up a resource by id; the band tests use it for colour ids as well as strings.
        /// </summary>
        protected string S(int id) => Phone.Res.Value(id);
        /// <summary>
        /// The location is set before the launch so the starting app can find it.
        /// </summary>
        protected void LaunchInLondon() { At(London, LondonLon); Phone.Launch(); }
        /// <summary>
        /// Counts every GetWeather event since launch, so tests compare a count taken before an
        /// action with one taken after.
        /// </summary>
        protected int Fetches => Phone.AnalyticsEvents.Count(e => e == "GetWeather");
        protected WeatherModel Cached => JsonConvert.DeserializeObject<WeatherModel>(Phone.Prefs.GetString("weather_Temp", "null"));
        /// <summary>
        /// Returns every on-screen TextView with that id, such as each hourly row's listTime, not
        /// just the first.
        /// </summary>
        protected IEnumerable<string> Texts(string idName) => Phone.OnScreen().OfType<TextView>().Where(v => v.Id == Phone.Res.Id("id/" + idName)).Select(v => v.Text);
        protected string[] Labels(string chart) => Phone.Find<ChartView>(chart).Chart.Entries.Select(e => e.Label).ToArray();
        protected static string Day(DateTime d, string format = "dddd") => d.ToString(format, CultureInfo.CurrentCulture);
        /// <summary>
        /// Convert.ToInt32 rounds halves to even: 12.5 gives "12°" and 13.5 gives "14°".
        /// </summary>
        protected static string Temp(double c, string unit = "°") => Convert.ToInt32(c) + unit;

        /// <summary>London's forecast as the app's WeatherDataService builds it, its dates moved by the given days.</summary>
        protected string Forecast(int days = 0) => Regex.Replace(
            WeatherDataService.GetWeatherDatafromAllSourcesInString("51.5074", "-0.1278", "en", Phone.Application), @"\d{4}-\d\d-\d\d",
            m => DateTime.ParseExact(m.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture).AddDays(days).ToString("yyyy-MM-dd"));

        /// <summary>
        /// Binding port 0 makes the OS choose a free loopback port; stopping the listener leaves
        /// nothing there, so requests to the address are refused.
        /// </summary>
        protected static string UnusedAddress()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return "http://127.0.0.1:" + port;
        }

        /// <summary>
        /// Sets Fahrenheit, miles and a 12-hour clock; written before a launch so the screens are
        /// built with them.
        /// </summary>
        protected void Imperial12h() => Phone.Prefs.Edit().PutBoolean("celsius_Settings", false)
            .PutBoolean("kilometers_Settings", false).PutBoolean("T24Clock_Settings", false).Commit();
    }

    public class HomeScreenTests : ScreenTest
    {
        [Fact]
        public void TodayPageShowsTheWeatherOfTheLocation()
        {
            At(London, LondonLon);
            Phone.Launch();
            Assert.Contains("London", Phone.Text("city"));
            Assert.EndsWith("°", Phone.Text("forecastday10"));
        }

        [Fact]
        public void AnotherDayPageShowsThatDaysAverageMaxMinAndTwoHourlyRows()
        {
            LaunchInLondon();
            // Day page 2 shows forecastday[2], so the expected values come straight from that
            // cached day.
            Phone.MovePager("viewpager", 2);
            var day = Cached.forecast.forecastday[2].day;
            Assert.Equal(Temp(day.avgtemp_c), Phone.Text("forecastday10"));
            Assert.Equal(S(Resource.String.maxt) + Temp(day.maxtemp_c), Phone.Text("maxtemp_c"));
            Assert.Equal(S(Resource.String.mint) + Temp(day.mintemp_c), Phone.Text("mintemp_c"));
            Assert.Equal(new[] { "00:00", "02:00", "04:00" }, Texts("listTime").Take(3));
        }

        [Fact]
        public void TenDayTabShowsChartsTheWeekAndTheLocationButton()
        {
            LaunchInLondon();
            Phone.MovePager("viewPager", 1);
            var days = Cached.forecast.forecastday;
            Assert.Equal("United Kingdom, City of London, Greater London, London", Phone.Text("SignUpBut"));
            // The week list starts at tomorrow: its first row is forecastday[1], named by short
            // weekday.
            Assert.Equal(Day(DateTime.Today.AddDays(1), "ddd"), Phone.Text("textView1"));
            Assert.Equal(Temp(days[1].day.mintemp_c) + " / " + Temp(days[1].day.maxtemp_c), Phone.Text("textView"));
            // The icon resource is "day" plus the condition icon's file name without its
            // extension: an icon ending "113.png" maps to "day113".
            Assert.Equal("day" + System.IO.Path.GetFileNameWithoutExtension(days[1].day.condition.icon), Phone.Res.ShortName(Phone.Find<ImageView>("weatherW").ImageResource));
            // One chart label per forecast day: the full weekday name parsed from its date.
            Assert.Equal(days.Select(d => Day(DateTime.Parse(d.date))), Labels("chartView3"));
            Assert.Equal(2, Phone.Find<ViewPager>("viewPager").ChildCount); // one view a tab
        }

        [Fact]
        public void PullToRefreshFetchesAgainAndToasts()
        {
            LaunchInLondon();
            Phone.MovePager("viewPager", 1);
            var before = Fetches;
            Phone.Pull("swipe_container");
            // A pull fetches exactly once and toasts before and after, in that order.
            Assert.Equal(before + 1, Fetches);
            Assert.Equal(new[] { S(Resource.String.Refreshing), S(Resource.String.Refreshed) }, Phone.Toasts);
        }

        [Fact]
        public void BackOnceOnlyToastsBackTwiceExits()
        {
            LaunchInLondon();
            Phone.PressBack();
            Assert.Equal(new[] { S(Resource.String.press_again) }, Phone.Toasts);
            Assert.False(Phone.ProcessEnded);
            Phone.PressBack();
            Assert.True(Phone.ProcessEnded);
        }

        // OnLocationChanged: a fix is looked at when accurate (< 200 m) or more than 600 m from the last one; it re-fetches
        // only when more than 1 km from the last fetch; an accurate fix ends the updates.
        [Theory]
        [InlineData(0.0108, 20, true, false)]  // 1.2 km
        [InlineData(0.005, 20, false, false)]  // 550 m
        [InlineData(0.045, 500, true, true)]   // 5 km, inaccurate
        [InlineData(0.0072, 500, false, true)] // 800 m, inaccurate
        [InlineData(0.0027, 500, false, true)] // 300 m, inaccurate
        public void NewLocationFixRefetchesOnlyMoreThanAKilometreAway(double north, float accuracy, bool fetches, bool stillListening)
        {
            // Rows traced against the rule above, with 0.009° of latitude close to 1 km. 1.2 km at
            // 20 m fetches and, being accurate, stops the updates. 550 m at 20 m is looked at but
            // is too close to fetch, and it still stops them. 5 km at 500 m is more than 600 m
            // away, so it fetches while listening goes on. 800 m is looked at but does not fetch.
            // 300 m at 500 m is ignored.
            LaunchInLondon();
            var before = Fetches;
            Phone.DeliverLocation(new Location(LocationManager.GpsProvider) { Latitude = London + north, Longitude = LondonLon, Accuracy = accuracy });
            Assert.Equal(before + (fetches ? 1 : 0), Fetches);
            // Any listener left means the app is still asking for location updates.
            Assert.Equal(stillListening, Phone.LocationListeners.Count > 0);
        }

        [Fact]
        public void ImperialUnitsAnd12HourClockOnTheOtherScreens()
        {
            Imperial12h();
            LaunchInLondon();
            var days = Cached.forecast.forecastday;
            Phone.MovePager("viewPager", 1);
            Assert.Equal(Temp(days[1].day.mintemp_f, "℉") + " / " + Temp(days[1].day.maxtemp_f, "℉"), Phone.Text("textView"));
            Assert.EndsWith(S(Resource.String.Miles_h), Phone.Text("ChartTitleWindSpeed"));
            // The wind chart's first entry is today's maximum wind in mph, rounded, with the mph
            // suffix.
            Assert.Equal(Convert.ToInt32(days[0].day.maxwind_mph) + S(Resource.String.Miles_h), Phone.Find<ChartView>("chartView4").Chart.Entries.First().ValueLabel);
            Phone.MovePager("viewPager", 0);
            Phone.MovePager("viewpager", 2);
            Assert.Equal(S(Resource.String.maxt) + Temp(days[2].day.maxtemp_f, "℉"), Phone.Text("maxtemp_c"));
            Assert.Equal(Convert.ToInt32(days[2].day.maxwind_mph) + S(Resource.String.Miles), Phone.Text("maxwind_kph"));
            Assert.Equal("12 AM", Phone.Text("listTime"));
            Assert.Equal("12 AM", Labels("chart_view_temp")[0]);
        }

        // The colour and level bands of the day pages (SlidingTabsFragment) and the 10-day tab (GeneralSlidingTabsFragment).
        [Fact]
        public void DayPageBandsChangeAtTheirBoundaries()
        {
            LaunchInLondon();
            // The adapter's band methods are called directly, so each value can be tested at a
            // band edge without a forecast that contains it.
            var a = (SlidingTabsFragment.SamplePagerAdapter)Phone.Find<ViewPager>("viewpager").Adapter;
            // Each pair is the top of one band and the bottom of the next: UV 3 and 4 give
            // impotant then moderate. -1 falls in no band and gives empty text and black.
            int[] uv = { -1, 0, 3, 4, 6, 7, 8, 9, 11, 12 };
            Assert.Equal(new[] { "", S(Resource.String.impotant), S(Resource.String.impotant), S(Resource.String.moderate), S(Resource.String.moderate),
                S(Resource.String.high), S(Resource.String.high), S(Resource.String.veryHigh), S(Resource.String.veryHigh), S(Resource.String.extreme) }, uv.Select(a.UV_Level));
            Assert.Equal(new[] { "#000000", S(Resource.Color.UvLight_Owal), S(Resource.Color.UvLight_Owal), S(Resource.Color.UvLight_ModerateL), S(Resource.Color.UvLight_ModerateL),
                S(Resource.Color.UvLight_highL), S(Resource.Color.UvLight_highL), S(Resource.Color.UvLight_Veryhigh), S(Resource.Color.UvLight_Veryhigh), S(Resource.Color.Uvexteme) }, uv.Select(a.ColorUvlight));
            // Wind bands end at 20, 30, 50 and 80; -1 gets its own colour, #006CA9.
            Assert.Equal(new[] { "#006CA9", S(Resource.Color.UvDark_Important), S(Resource.Color.UvDark_Important), S(Resource.Color.UvDark_Moderate), S(Resource.Color.UvDark_Moderate),
                S(Resource.Color.Uvhigh), S(Resource.Color.Uvhigh), S(Resource.Color.UvDark_Veryhigh), S(Resource.Color.UvDark_Veryhigh), S(Resource.Color.UvDark_exteme) },
                new[] { -1, 0, 20, 21, 30, 31, 50, 51, 80, 81 }.Select(a.ColorWind));
            Assert.Equal(new[] { "#5a5a8b", "#d3d3ff", "#d3d3ff", "#65D5DD", "#65D5DD", "#FFBF86", "#FFBF86", "#E52B50", "#E52B50", "#FF0000" },
                new[] { 0, 1, 10, 11, 20, 21, 30, 31, 40, 41 }.Select(a.ColorTemperature));
        }

        // Aqi 51-100 is moderate; the donut's rest to 250 is never below 0.
        [Theory]
        [InlineData(100, "mist_Air", 150)]
        [InlineData(300, "background_Air", 0)]
        public void AirQualityDonutShowsTheAqiBand(int aqi, string image, float rest)
        {
            // The forecast is built as the app builds it, given a new aqi, and handed to
            // MainActivity in the intent so the donut shows that value.
            var w = JsonConvert.DeserializeObject<WeatherModel>(Forecast());
            w.AirQuality.data.aqi = aqi;
            Phone.Launch(new Android.Content.Intent(Phone.Application, typeof(MainActivity)).PutExtra("weatherMainActivity", JsonConvert.SerializeObject(w)));
            Assert.Equal(image, Phone.Res.ShortName(Phone.Find<ImageView>("AirImage").ImageResource));
            // The donut's two entries are the aqi and the rest up to 250: 250 − 100 = 150, while
            // 250 − 300 = −50 is held at 0.
            Assert.Equal(new[] { aqi, rest }, Phone.Find<ChartView>("radial_chart_view_Air").Chart.Entries.Select(e => e.Value));
        }

        [Fact]
        public void TenDayTabBandsChangeAtTheirBoundaries()
        {
            LaunchInLondon();
            // The ten-day tab has its own adapter, with the same UV cut points as the day pages
            // but other words and colours, and a different colour at 0°.
            var a = (GeneralSlidingTabsFragment.WeatherSamplePagerAdapter)Phone.Find<ViewPager>("viewPager").Adapter;
            int[] uv = { -1, 0, 3, 4, 6, 7, 8, 9, 11, 12 };
            Assert.Equal(new[] { "", S(Resource.String.low), S(Resource.String.low), S(Resource.String.medium), S(Resource.String.medium),
                S(Resource.String.high), S(Resource.String.high), S(Resource.String.very_high), S(Resource.String.very_high), S(Resource.String.extreme) }, uv.Select(a.UV_Level));
            Assert.Equal(new[] { "#000000", "#007F00", "#007F00", "#E5E500", "#E5E500", "#ffa500", "#ffa500", "#ff0000", "#ff0000", "#ee1aee" }, uv.Select(a.ColorUv));
            Assert.Equal(new[] { "#000099", "#0000FF", "#0000FF", "#65D5DD", "#65D5DD", "#FFBF86", "#FFBF86", "#E52B50", "#E52B50", "#FF0000" },
                new[] { 0, 1, 10, 11, 20, 21, 30, 31, 40, 41 }.Select(a.ColorTemperature));
        }
    }
}
