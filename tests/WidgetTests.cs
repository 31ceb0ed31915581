/*
 * Widget tests read and write the cached forecast in Phone.Prefs under "weather_Temp", and check
 * the texts and images of a placed AppWidget's RemoteViews against it. ForecastTest holds the
 * shared checks, which take view ids as arrays, and WidgetTests supplies the ids of the 1x4
 * layout. The tap tests depend on the time of the last tap, stored under "click_timeS".
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Widget;
using APIXULib;
using Newtonsoft.Json;
using Xunit;

namespace zeusWeather.Tests
{
    /// <summary>Reads and writes the cached forecast ("weather_Temp") and checks a widget against it.</summary>
    public abstract class ForecastTest : AppTest
    {
        protected static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// The "null" default deserializes to null when nothing is cached.
        /// </summary>
        protected WeatherModel Cached() => JsonConvert.DeserializeObject<WeatherModel>(Phone.Prefs.GetString("weather_Temp", "null"));
        protected void Cache(WeatherModel w) => Phone.Prefs.Edit().PutString("weather_Temp", JsonConvert.SerializeObject(w)).Commit();

        /// <summary>
        /// Convert.ToInt32 rounds halves to even: 20.5 gives "20°" and 21.5 gives "22°".
        /// </summary>
        protected static string Deg(double c) => Convert.ToInt32(c) + "°";
        /// <summary>
        /// Parses the model's date and formats it in the current culture, as the widget does.
        /// </summary>
        protected static string Day(string date, string format) => DateTime.ParseExact(date, "yyyy-MM-dd", Inv).ToString(format, CultureInfo.CurrentCulture);
        // "//cdn.apixu.com/weather/64x64/day/113.png" is drawable day113
        private static string Icon(string url) => Regex.Replace(url, @"^.*/(day|night)/(\d+)\.png$", "$1$2");
        /// <summary>
        /// The short resource name of the drawable set on that image view.
        /// </summary>
        protected string Image(RemoteViews v, int id) => Phone.Res.ShortName(v.Images[id]);

        /// <summary>The clock shows one of the given moments.</summary>
        protected static void AssertClock(string shown, params DateTime[] moments) =>
            Assert.Contains(shown, moments.Select(t => t.ToString("h:mm tt", Inv)));

        /// <summary>ids: condition, city, temperature, feels-like, icon; then per day (tomorrow on) min/max, name, icon.</summary>
        protected void AssertForecast(RemoteViews v, WeatherModel w, int[] now, int[] minMax, int[] names, int[] icons)
        {
            Assert.Equal(w.current.condition.text, v.Texts[now[0]]);
            Assert.Equal(w.location.name, v.Texts[now[1]]);
            Assert.Equal(Deg(w.current.temp_c), v.Texts[now[2]]);
            Assert.Equal("Feels like " + Deg(w.current.feelslike_c), v.Texts[now[3]]);
            Assert.Equal(Icon(w.current.condition.icon), Image(v, now[4]));
            // Days 1 to 5 of the model, skipping today at index 0, so the cached forecast needs at
            // least six days.
            for (var i = 0; i < 5; i++)
            {
                var d = w.forecast.forecastday[i + 1];
                Assert.Equal(Deg(d.day.mintemp_c) + " / " + Deg(d.day.maxtemp_c), v.Texts[minMax[i]]);
                Assert.Equal(Day(d.date, "ddd"), v.Texts[names[i]]);
                Assert.Equal(Icon(d.day.condition.icon), Image(v, icons[i]));
            }
        }
    }

    public class WidgetTests : ForecastTest
    {
        /// <summary>
        /// The order must match AssertForecast's `now` parameter: condition, city, temperature,
        /// feels-like, icon.
        /// </summary>
        private static readonly int[] Now = { Resource.Id.textMConditionText, Resource.Id.textMCity, Resource.Id.temperatureM, Resource.Id.textMRealFeel, Resource.Id.weatherIconM };
        private static readonly int[] MinMax = { Resource.Id.textMD1, Resource.Id.textMD2, Resource.Id.textMD3, Resource.Id.textMD4, Resource.Id.textMD5 };
        private static readonly int[] Names = { Resource.Id.textMDD1, Resource.Id.textMDD2, Resource.Id.textMDD3, Resource.Id.textMDD4, Resource.Id.textMDD5 };
        private static readonly int[] Icons = { Resource.Id.weatherIconM1, Resource.Id.weatherIconM2, Resource.Id.weatherIconM3, Resource.Id.weatherIconM4, Resource.Id.weatherIconM5 };

        [Fact]
        public void PlacedWidgetShowsTheCachedForecast()
        {
            At(London, LondonLon);
            Phone.Launch();
            var before = DateTime.Now;
            var v = Phone.Widgets[Phone.PlaceWidget(typeof(AppWidget))];
            Assert.Equal(Resource.Layout.widget1x4, v.LayoutId);
            // Both moments are accepted in case the minute changes while the widget is placed.
            AssertClock(v.Texts[Resource.Id.textMTime], before, DateTime.Now);
            Assert.Equal(before.ToString("dddd, dd"), v.Texts[Resource.Id.textMD]);
            AssertForecast(v, Cached(), Now, MinMax, Names, Icons);
        }

        [Fact]
        public void TappingTheWidgetRefreshesItFromTheCache()
        {
            At(London, LondonLon);
            Phone.Launch();
            var id = Phone.PlaceWidget(typeof(AppWidget));
            var w = Cached();
            w.location.name = "Elsewhere";
            w.current.temp_c = 41;
            Cache(w);
            // Waits more than a second after placing, so this tap is not the second half of a
            // double tap.
            Phone.Wait(1.2);
            Phone.TapWidget(id);
            Assert.Equal("Elsewhere", Phone.Widgets[id].Texts[Resource.Id.textMCity]);
            Assert.Equal("41°", Phone.Widgets[id].Texts[Resource.Id.temperatureM]);
        }

        [Fact]
        public void DoubleTapWithinASecondStartsTheApp()
        {
            At(London, LondonLon);
            var id = Phone.PlaceWidget(typeof(AppWidget)); // placing updates the widget: it counts as a tap
            Phone.Wait(1.2);
            Phone.TapWidget(id);
            // A single tap alone opens no activity.
            Assert.Null(Phone.Top);
            // Stored as a round-trip "o" string.
            Phone.Prefs.Edit().PutString("click_timeS", DateTime.Now.AddDays(-30).ToString("o", Inv)).Commit(); // the last tap a month ago
            Phone.TapWidget(id);
            Assert.Null(Phone.Top);
            Phone.TapWidget(id);
            // The second tap within a second of the first starts MainActivity.
            Assert.IsType<MainActivity>(Phone.Top);
        }
    }
}
