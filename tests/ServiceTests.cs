/*
 * Runs MainActivity's background service by launching at SDK level N. Tests then either let its
 * loops work in real time under Phone.Wait or call its public methods through reflection. The
 * alert tests start from Calm, a copy of the cached forecast with every value below the
 * thresholds. They raise chosen hours of chosen days, store thresholds in the preferences, and
 * look the results up in Phone.Notifications by the id constants. Notifications stay in that
 * dictionary across calls, so the UV test removes its id before each check.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.OS;
using Android.Preferences;
using APIXULib;
using Xunit;

namespace zeusWeather.Tests
{
    /// <summary>The background service MainActivity starts below Android O. Its loops never end, so these tests are few.</summary>
    public class ServiceTests : ForecastTest
    {
        /// <summary>
        /// Notification ids, used as keys into Phone.Notifications: one per kind of alert and one
        /// for the daily summary.
        /// </summary>
        private const int Wind = 9001, Low = 9002, High = 9003, Snow = 9006, Uv = 9012, Daily = 9000;
        private object _service;

        private void LaunchWithService()
        {
            At(London, LondonLon);
            // Below O, MainActivity starts the service; AppTest sets O for every other test.
            Phone.SdkInt = BuildVersionCodes.N;
            ThreadPool.SetMinThreads(64, 64); // each service's four loops hold a pool thread for good, in this one test process
            Phone.Launch();
            _service = Phone.Services.Values.Single();
        }

        /// <summary>
        /// Finds a public instance method by name only, so the arguments must match its parameters;
        /// an exception it throws arrives wrapped in TargetInvocationException.
        /// </summary>
        private void Call(string method, params object[] args) => _service.GetType().GetMethod(method).Invoke(_service, args);

        // as the service's loop runs it, between 9:00 and 21:00
        private void CheckWeatherEvents() => Call("WeatherEventNotification");

        private void Alerts(WeatherModel w, params string[] methods)
        {
            // Each alert method gets the forecast and the app's default preferences, called in the
            // order given.
            foreach (var m in methods) Call(m, w, PreferenceManager.GetDefaultSharedPreferences(Phone.Application));
        }

        private void Thresholds(int high, int low, int wind, bool snow) => Phone.Prefs.Edit().PutInt("notification_H_Tempr", high)
            .PutInt("notification_L_Tempr", low).PutInt("notification_Wind_Speed", wind).PutBoolean("notification_Snow_State", snow).Commit();

        /// <summary>The cached forecast made calm: 10°, 10 km/h, no snow, UV 1 all week.</summary>
        private WeatherModel Calm()
        {
            // These values stay under every threshold the tests set: 10° is below highs of 30 and
            // 35 and above lows of 0 and -5, 10 km/h is under winds of 40 to 80, and UV 1 is under
            // the 8 where the UV test sees alerts.
            var w = Cached();
            foreach (var d in w.forecast.forecastday)
            {
                d.day.uv = 1;
                foreach (var h in d.hour) { h.temp_c = 10; h.wind_kph = 10; h.will_it_snow = 0; }
            }
            return w;
        }

        private static void SetHours(Forecastday day, int from, int count, Action<Hour> set)
        {
            // Sets count hours starting at index from: from 21 with count 3 covers 21:00 to 23:00.
            // Take stops at the list's end without error.
            foreach (var h in day.hour.Skip(from).Take(count)) set(h);
        }

        /// <summary>
        /// The day as the alerts name it: weekday and two-digit day of month.
        /// </summary>
        private string On(WeatherModel w, int day) => Day(w.forecast.forecastday[day].date, "dddd, dd");

        [Fact]
        public void ServiceKeepsTheWidgetClockCurrentAndFillsItWithTheCachedForecast()
        {
            // The widget is placed before the launch so the starting service has one to fill.
            var id = Phone.PlaceWidget(typeof(AppWidget));
            // a forecast cached by an earlier run, so the service finds one even if this launch's fetch is slow
            Phone.Prefs.Edit().PutString("weather_Temp", WeatherDataService.GetWeatherDatafromAllSourcesInString(
                London.ToString(Inv), LondonLon.ToString(Inv), "en", Phone.Application)).Commit();
            LaunchWithService();
            Phone.Wait(6); // the service fills the widget from the cache 5 s after it starts
            var v = Phone.Widgets[id];
            Assert.Equal(Resource.Layout.widget, v.LayoutId);
            AssertClock(v.Texts[Resource.Id.textClock], DateTime.Now.AddSeconds(-2), DateTime.Now);
            Assert.Equal(DateTime.Now.ToString("dddd, dd"), v.Texts[Resource.Id.textDayOfTheWeek]);
            AssertForecast(v, Cached(),
                new[] { Resource.Id.Desc, Resource.Id.textView_City, Resource.Id.tempText, Resource.Id.feel_like_View, Resource.Id.imageView_Main },
                new[] { Resource.Id.TextView_One, Resource.Id.TextView_Two, Resource.Id.TextView_Three, Resource.Id.TextView_Four, Resource.Id.TextView_Five },
                new[] { Resource.Id.TextView6, Resource.Id.TextView7, Resource.Id.TextView8, Resource.Id.TextView9, Resource.Id.TextView10 },
                new[] { Resource.Id.imageView_One, Resource.Id.imageView_Two, Resource.Id.imageView_Three, Resource.Id.imageView_Four, Resource.Id.imageView_Five });
            Phone.Wait(1.5);
            Assert.NotSame(v, Phone.Widgets[id]); // the clock is set again every second
        }

        [Fact]
        public void AlertsArePostedFromTheCachedForecastAndOpenTheAppOnTheirMessage()
        {
            LaunchWithService();
            var w = Calm();
            // Three hours each, one more than an alert needs: day 0 is hot and windy, day 1 cold,
            // day 3 snowy, and day 2 sunny at UV 9.
            SetHours(w.forecast.forecastday[0], 0, 3, h => { h.temp_c = 33; h.wind_kph = 50; });
            SetHours(w.forecast.forecastday[1], 0, 3, h => h.temp_c = -3);
            SetHours(w.forecast.forecastday[3], 0, 3, h => h.will_it_snow = 1);
            w.forecast.forecastday[2].day.uv = 9;
            // Stored as the cached forecast, since CheckWeatherEvents takes no arguments and has
            // only the cache to work from.
            Cache(w);
            Thresholds(high: 30, low: 0, wind: 40, snow: true);
            CheckWeatherEvents();
            Assert.Equal("High temperature on " + On(w, 0), Phone.Notifications[High].Title);
            Assert.Equal("Low temperature on " + On(w, 1), Phone.Notifications[Low].Title);
            Assert.Equal("Windy weather on " + On(w, 0), Phone.Notifications[Wind].Title);
            Assert.Equal("Strong sun on " + On(w, 2), Phone.Notifications[Uv].Title);
            Assert.Equal("Snow expected on " + On(w, 3), Phone.Notifications[Snow].Title);

            var high = Phone.Notifications[High];
            Assert.Equal("Temperatures up to 33° are expected on " + On(w, 0) + ".", high.Text);
            // Tapping opens MainActivity, which shows the notification's title and text in an
            // alert; the next tap replaces that alert.
            Phone.TapNotification(High);
            Assert.IsType<MainActivity>(Phone.Top);
            Assert.Equal(high.Title, Phone.AlertShown.Title);
            Assert.Equal(high.Text, Phone.AlertShown.Message);
            Phone.TapNotification(Wind);
            Assert.Equal(Phone.Notifications[Wind].Text, Phone.AlertShown.Message);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DailyNotificationAtTheChosenTimeFetchesInTheBackgroundAndSummarisesToday(bool enabled)
        {
            // the next minute at least 10 s away, so the service is up before it comes
            var at = DateTime.Now.AddSeconds(70);
            // "H:m" in the invariant culture is unpadded: 14:05:40 gives "14:5".
            Phone.Prefs.Edit().PutString("notification_Time", at.ToString("H:m", Inv)).PutBoolean("notification_Time_State", enabled).Commit();
            var french = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("fr-FR"); // a phone set to French
            LaunchWithService();
            // The cache is cleared after launch, so the checks below read what the daily
            // background fetch stored.
            Phone.Prefs.Edit().PutString("weather_Temp", "null").Commit(); // the background fetch stores it anew
            // Subtracting at.Second reaches the start of that minute and 30 s more are added: for
            // 14:05:40 the wait ends at 14:05:30.
            var end = at.AddSeconds(30 - at.Second); // the service posts it 9 s after the time
            while (!Phone.Notifications.ContainsKey(Daily) && DateTime.Now < end) Phone.Wait(1);
            if (!enabled)
            {
                Assert.False(Phone.Notifications.ContainsKey(Daily));
                return;
            }

            var today = Cached().forecast.forecastday[0];
            // The title's weekday is in French, following the phone's culture, while the words
            // around it stay English.
            Assert.Equal("Weather for " + DateTime.Today.ToString("dddd, dd", french), Phone.Notifications[Daily].Title);
            Assert.Equal($"Today: {today.day.condition.text}, from {Deg(today.day.mintemp_c)} to {Deg(today.day.maxtemp_c)}", Phone.Notifications[Daily].Text);
        }

        // ---- the alert rules ----

        [Fact]
        public void AnAlertNeedsMoreThanTwoHoursAtOrPastItsThreshold()
        {
            LaunchWithService();
            Thresholds(high: 30, low: -5, wind: 60, snow: true);
            var methods = new[] { "NotifyHighTempretur", "NotifyLowTempretur", "NotifyWindSpeed", "NotifySnowing" };
            foreach (var hours in new[] { 2, 3 })
            {
                var w = Calm();
                // Hours 24 − hours to 23 are set exactly at the thresholds (30°, 60 km/h, -5°), so
                // reaching a threshold counts; the cold hours go on day 2.
                SetHours(w.forecast.forecastday[1], 24 - hours, hours, h => { h.temp_c = 30; h.wind_kph = 60; h.will_it_snow = 1; });
                SetHours(w.forecast.forecastday[2], 24 - hours, hours, h => h.temp_c = -5); // hours up to 23:00
                Alerts(w, methods);
                var posted = new[] { High, Low, Wind, Snow }.Where(Phone.Notifications.ContainsKey);
                // Two hours post nothing, so the three-hour run sees only its own four
                // notifications.
                if (hours == 2) Assert.Empty(posted);
                else Assert.Equal(4, posted.Count());
            }
        }

        [Fact]
        public void AnAlertNamesTheFirstMatchingDayOnly()
        {
            LaunchWithService();
            Thresholds(high: 30, low: -5, wind: 60, snow: true);
            var w = Calm();
            foreach (var day in new[] { 2, 4 })
            {
                // Days 2 and 4 both pass every threshold, with values offset by the day: day 2
                // gives 32°, 62 km/h, -7° and UV 9, and day 4 gives 34°, 64 km/h, -9° and UV 11.
                SetHours(w.forecast.forecastday[day], 0, 3, h => { h.temp_c = 30 + day; h.wind_kph = 60 + day; h.will_it_snow = 1; });
                SetHours(w.forecast.forecastday[day], 10, 3, h => h.temp_c = -5 - day);
                w.forecast.forecastday[day].day.uv = 7 + day;
            }
            Alerts(w, "NotifyHighTempretur", "NotifyLowTempretur", "NotifyWindSpeed", "NotifySnowing", "NotifySunyUv");
            var on = On(w, 2);
            // Every text carries day 2's values, so each alert stops at the first matching day
            // rather than the highest value.
            Assert.Equal("Temperatures up to 32° are expected on " + on + ".", Phone.Notifications[High].Text);
            Assert.Equal("Temperatures down to -7° are expected on " + on + ".", Phone.Notifications[Low].Text);
            Assert.Equal("Strong wind expected on " + on + ", with speeds up to 62km/h.", Phone.Notifications[Wind].Text);
            Assert.Equal("Snow expected on " + on, Phone.Notifications[Snow].Text);
            Assert.Equal("Strong sun on " + on, Phone.Notifications[Uv].Title);
            Assert.Equal("High UV index of 9 expected. Use sun protection.", Phone.Notifications[Uv].Text);
        }

        [Fact]
        public void UvFrom8To11IsHighAndAbove11Extreme()
        {
            LaunchWithService();
            var w = Calm();
            string Message(double uv)
            {
                // Removed first, so a null result means this value posted nothing.
                Phone.Notifications.Remove(Uv);
                w.forecast.forecastday[0].day.uv = uv;
                Alerts(w, "NotifySunyUv");
                return Phone.Notifications.TryGetValue(Uv, out var n) ? n.Text : null;
            }
            // 7.4 posts nothing, 8 and 11 post the high text, and 11.5 the extreme one; the value
            // is printed as given.
            Assert.Null(Message(7.4));
            Assert.Equal("High UV index of 8 expected. Use sun protection.", Message(8));
            Assert.Equal("High UV index of 11 expected. Use sun protection.", Message(11));
            Assert.Equal("Extremely high UV index of 11.5 expected. Avoid the midday sun and use strong sun protection.", Message(11.5));
        }

        [Fact]
        public void SnowIsAlertedOnlyWhenEnabled()
        {
            LaunchWithService();
            var w = Calm();
            SetHours(w.forecast.forecastday[0], 0, 5, h => h.will_it_snow = 1);
            Cache(w);
            // All other thresholds sit beyond the calm values, so snow is the only alert that
            // could post.
            Thresholds(high: 35, low: 0, wind: 80, snow: false);
            CheckWeatherEvents();
            Assert.False(Phone.Notifications.ContainsKey(Snow));
            Thresholds(high: 35, low: 0, wind: 80, snow: true);
            CheckWeatherEvents();
            Assert.Equal("Snow expected on " + On(w, 0), Phone.Notifications[Snow].Title);
        }
    }
}
