/*
 * Drives a home-screen widget that shows the clock, today's conditions and a five-day strip, all
 * built from weather JSON cached in shared preferences. Each update broadcast reaches OnUpdate.
 * OnUpdate builds a RemoteViews, fills it through SetTextViewText and, through RegisterClicks,
 * wires a tap to send a fresh update broadcast. Every such update also runs StartApp, so two
 * updates under a second apart open the app, which turns a quick double tap into a launch. The
 * only state kept between broadcasts is the last-update time stored in preferences. Enable,
 * disable and app-launch events are logged to Firebase Analytics.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Widget;
using Firebase.Analytics;
using Java.Lang;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.IO;
using APIXULib;
using Android.Preferences;
using Android.OS;
using Microcharts;
using Microcharts.Droid;
using Android.Views;
using SkiaSharp;

namespace zeusWeather
{
    /// <summary>
    /// Registered as a receiver for the standard widget update action, with its provider settings
    /// in the appwidgetprovider XML resource.
    /// </summary>
    [BroadcastReceiver(Label = "@string/ApplicationName")]
    [IntentFilter(new string[] { "android.appwidget.action.APPWIDGET_UPDATE" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/appwidgetprovider")]
    public class AppWidget : AppWidgetProvider
    {
        // Assigned afresh from FirebaseAnalytics.GetInstance before each event is logged.
        private FirebaseAnalytics _firebaseAnalytics;
        // Custom intent action that OnReceive matches in order to open the system settings app.
        private static string _announcementClick = "AnnouncementClickTag";

        // Ignores which instances were passed and pushes one built view to every instance of this
        // provider through its ComponentName.
        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            // Class.FromType gives the Java class name that the Android component is registered
            // under.
            ComponentName thisAppWidget = new ComponentName(context, Class.FromType(typeof(AppWidget)).Name);
            appWidgetManager.UpdateAppWidget(thisAppWidget, BuildRemoteViews(context, appWidgetIds));
        }

        // Inflates the 1x4 layout, fills its texts and images, then attaches the tap handler, so
        // each update replaces the whole view.
        private RemoteViews BuildRemoteViews(Context context, int[] appWidgetIds)
        {
            var updateViews = new RemoteViews(context.PackageName, Resource.Layout.widget1x4);

            SetTextViewText(updateViews, context);
            RegisterClicks(context, appWidgetIds, updateViews);
            return updateViews;
        }

        /// <summary>
        /// تبدیل نام فایل به کد
        /// </summary>
        public int GetResourceId(string fileName)
        {
            // Takes the sixth '/'-separated segment of the icon path; a path with fewer segments
            // throws IndexOutOfRangeException.
            string resFileName = fileName.Split('/')[5].Trim();
            var uri = new Uri(fileName);
            // The file name without its extension is appended only when the string parses as a
            // file URI; e.g. segment "day" and file "113.png" give "day113".
            if (uri.IsFile)
            {
                resFileName += Path.GetFileNameWithoutExtension(uri.LocalPath);
            }
            // Looks up the generated drawable id by reflection; a name with no matching field
            // makes GetField return null, and this line then throws.
            return (int)typeof(Resource.Drawable).GetField(resFileName).GetValue(null);
        }

        // Renders the widget from the cached JSON. When the stored text is "null", meaning nothing
        // is cached, only the double-tap check runs and the layout keeps its own texts.
        public void SetTextViewText(RemoteViews remoteViews, Context context)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(context);
            string weatherList = prefs.GetString("weather_Temp", "null");

            // StartApp has to run on every update, because it also records this update's time;
            // true means the previous update came less than a second ago.
            if (StartApp(prefs) == true)
            {
                Intent launchIntent = context.PackageManager.GetLaunchIntentForPackage("zeusWeather.zeusWeather");
                context.StartActivity(launchIntent);

                _firebaseAnalytics = FirebaseAnalytics.GetInstance(context);
                Bundle fireBaseBundle = new Bundle();
                // ItemId carries the local time of the event.
                fireBaseBundle.PutString(FirebaseAnalytics.Param.ItemId, DateTime.Now.ToString("dd-MM-yyyy H:mm:ss", CultureInfo.InvariantCulture));
                fireBaseBundle.PutString(FirebaseAnalytics.Param.ItemName, "AppWidget-StartApp");
                fireBaseBundle.PutString(FirebaseAnalytics.Param.ContentType, "AppWidget");
                _firebaseAnalytics.LogEvent("AppWidget-StartApp", fireBaseBundle);
            }

            if (weatherList != "null")
            {
                var today = DateTime.Now;

                // The clock defaults to 12-hour here; e.g. 14:05 shows as "14:05" when the setting
                // is on and as "2:05 PM" otherwise.
                if (prefs.GetBoolean("T24Clock_Settings", false))
                {
                    remoteViews.SetTextViewText(Resource.Id.textMTime, today.ToString("HH:mm", CultureInfo.InvariantCulture));
                }
                else
                {
                    remoteViews.SetTextViewText(Resource.Id.textMTime, today.ToString("h:mm tt", CultureInfo.InvariantCulture));
                }
                // Weekday name and day of month use the device culture, e.g. "Monday, 07".
                remoteViews.SetTextViewText(Resource.Id.textMD, today.ToString("dddd", CultureInfo.CurrentCulture) + ", " + today.ToString("dd", CultureInfo.CurrentCulture));

                WeatherModel weatherModel = JsonConvert.DeserializeObject<WeatherModel>(weatherList);
                // JSON without a current block leaves the clock and date set and the weather
                // fields at their layout defaults.
                if (weatherModel.current == null)
                {
                    return;
                }

                remoteViews.SetTextViewText(Resource.Id.textMConditionText, weatherModel.current.condition.text);

                remoteViews.SetTextViewText(Resource.Id.textMCity, weatherModel.location.name);
                // Convert.ToInt32 rounds halves to even: 21.5 gives 22, and 22.5 also gives 22.
                remoteViews.SetTextViewText(Resource.Id.temperatureM, Convert.ToInt32(weatherModel.current.temp_c).ToString() + "°");
                remoteViews.SetTextViewText(Resource.Id.textMRealFeel, context.Resources.GetString(Resource.String.fuelsLike) + Convert.ToInt32(weatherModel.current.feelslike_c) + "°");
                remoteViews.SetImageViewResource(Resource.Id.weatherIconM, GetResourceId(weatherModel.current.condition.icon));

                // Requires at least seven days, although only entries 1 to 5 are shown; with fewer
                // days the five slots keep the layout's defaults.
                if (weatherModel.forecast.forecastday.Count > 6)
                {
                    remoteViews.SetTextViewText(Resource.Id.textMD1, Convert.ToInt32(weatherModel.forecast.forecastday[1].day.mintemp_c) + "° / " + Convert.ToInt32(weatherModel.forecast.forecastday[1].day.maxtemp_c) + "°");
                    remoteViews.SetTextViewText(Resource.Id.textMD2, Convert.ToInt32(weatherModel.forecast.forecastday[2].day.mintemp_c) + "° / " + Convert.ToInt32(weatherModel.forecast.forecastday[2].day.maxtemp_c) + "°");
                    remoteViews.SetTextViewText(Resource.Id.textMD3, Convert.ToInt32(weatherModel.forecast.forecastday[3].day.mintemp_c) + "° / " + Convert.ToInt32(weatherModel.forecast.forecastday[3].day.maxtemp_c) + "°");
                    remoteViews.SetTextViewText(Resource.Id.textMD4, Convert.ToInt32(weatherModel.forecast.forecastday[4].day.mintemp_c) + "° / " + Convert.ToInt32(weatherModel.forecast.forecastday[4].day.maxtemp_c) + "°");
                    remoteViews.SetTextViewText(Resource.Id.textMD5, Convert.ToInt32(weatherModel.forecast.forecastday[5].day.mintemp_c) + "° / " + Convert.ToInt32(weatherModel.forecast.forecastday[5].day.maxtemp_c) + "°");

                    // Dates arrive as yyyy-MM-dd and are shown as the device culture's short
                    // weekday name.
                    remoteViews.SetTextViewText(Resource.Id.textMDD1, DateTime.ParseExact(weatherModel.forecast.forecastday[1].date, "yyyy-MM-dd", CultureInfo.InvariantCulture).ToString("ddd", CultureInfo.CurrentCulture));
                    remoteViews.SetTextViewText(Resource.Id.textMDD2, DateTime.ParseExact(weatherModel.forecast.forecastday[2].date, "yyyy-MM-dd", CultureInfo.InvariantCulture).ToString("ddd", CultureInfo.CurrentCulture));
                    remoteViews.SetTextViewText(Resource.Id.textMDD3, DateTime.ParseExact(weatherModel.forecast.forecastday[3].date, "yyyy-MM-dd", CultureInfo.InvariantCulture).ToString("ddd", CultureInfo.CurrentCulture));
                    remoteViews.SetTextViewText(Resource.Id.textMDD4, DateTime.ParseExact(weatherModel.forecast.forecastday[4].date, "yyyy-MM-dd", CultureInfo.InvariantCulture).ToString("ddd", CultureInfo.CurrentCulture));
                    remoteViews.SetTextViewText(Resource.Id.textMDD5, DateTime.ParseExact(weatherModel.forecast.forecastday[5].date, "yyyy-MM-dd", CultureInfo.InvariantCulture).ToString("ddd", CultureInfo.CurrentCulture));

                    remoteViews.SetImageViewResource(Resource.Id.weatherIconM1, GetResourceId(weatherModel.forecast.forecastday[1].day.condition.icon));
                    remoteViews.SetImageViewResource(Resource.Id.weatherIconM2, GetResourceId(weatherModel.forecast.forecastday[2].day.condition.icon));
                    remoteViews.SetImageViewResource(Resource.Id.weatherIconM3, GetResourceId(weatherModel.forecast.forecastday[3].day.condition.icon));
                    remoteViews.SetImageViewResource(Resource.Id.weatherIconM4, GetResourceId(weatherModel.forecast.forecastday[4].day.condition.icon));
                    remoteViews.SetImageViewResource(Resource.Id.weatherIconM5, GetResourceId(weatherModel.forecast.forecastday[5].day.condition.icon));
                }
            }
        }

        // Reports whether the previous call came less than a second ago and records now for the
        // next call. With no stored time it compares against a moment one day back, so the first
        // call returns false. E.g. calls at 10:00:00.200 and 10:00:00.900 differ by 700 ms, so the
        // second call returns true.
        public bool StartApp(ISharedPreferences prefs)
        {
            DateTime clickTime = DateTime.Now.AddDays(-1);
            string clickTimeS = prefs.GetString("click_timeS", "null");
            if (clickTimeS != "null")
            {
                clickTime = DateTime.Parse(clickTimeS, CultureInfo.InvariantCulture);
            }
            DateTime useDateTime = DateTime.Now;
            var span = useDateTime - clickTime;
            double diffTime = span.TotalMilliseconds;

            // The time is saved in round-trip "o" format before the result is returned, so every
            // update, tapped or not, restarts the one-second window; Commit writes synchronously.
            prefs.Edit().PutString("click_timeS", useDateTime.ToString("o", CultureInfo.InvariantCulture)).Commit();

            if (diffTime < 1000)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // A tap on the widget root sends an update broadcast for these ids back to this receiver,
        // which rebuilds the views and runs the double-tap check.
        private void RegisterClicks(Context context, int[] appWidgetIds, RemoteViews widgetView)
        {
            var intentUpdate = new Intent(context, typeof(AppWidget));
            intentUpdate.SetAction(AppWidgetManager.ActionAppwidgetUpdate);
            intentUpdate.PutExtra(AppWidgetManager.ExtraAppwidgetIds, appWidgetIds);

            // Request code 0 with UpdateCurrent reuses one PendingIntent and replaces its extras
            // with the latest ids.
            PendingIntent pendingUpdate = PendingIntent.GetBroadcast(context, 0, intentUpdate, PendingIntentFlags.UpdateCurrent);
            widgetView.SetOnClickPendingIntent(Resource.Id.myWidgetV, pendingUpdate);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // The base class turns standard widget actions into OnUpdate, OnEnabled and OnDisabled
            // before the custom action is checked.
            base.OnReceive(context, intent);

            if (_announcementClick.Equals(intent.Action))
            {
                PackageManager pm = context.PackageManager;
                // Any exception from resolving or starting the settings app is swallowed.
                try
                {
                    string appStr = "com.android.settings";
                    Intent launchIntent = pm.GetLaunchIntentForPackage(appStr);
                    context.StartActivity(launchIntent);
                }
                catch
                {
                    return;
                }
            }
        }

        // Android calls this when the first instance of the widget is placed; it logs an enable
        // event.
        public override void OnEnabled(Context context)
        {
            _firebaseAnalytics = FirebaseAnalytics.GetInstance(context);
            Bundle fireBaseBundle = new Bundle();
            fireBaseBundle.PutString(FirebaseAnalytics.Param.ItemId, DateTime.Now.ToString("dd-MM-yyyy H:mm:ss", CultureInfo.InvariantCulture));
            fireBaseBundle.PutString(FirebaseAnalytics.Param.ItemName, "AppWidget-Enabled");
            fireBaseBundle.PutString(FirebaseAnalytics.Param.ContentType, "AppWidget");
            _firebaseAnalytics.LogEvent("AppWidget-Enabled", fireBaseBundle);
        }

        // Android calls this when the last instance is removed; it logs the matching disable
        // event.
        public override void OnDisabled(Context context)
        {
            _firebaseAnalytics = FirebaseAnalytics.GetInstance(context);
            Bundle fireBaseBundle = new Bundle();
            fireBaseBundle.PutString(FirebaseAnalytics.Param.ItemId, DateTime.Now.ToString("dd-MM-yyyy H:mm:ss", CultureInfo.InvariantCulture));
            fireBaseBundle.PutString(FirebaseAnalytics.Param.ItemName, "AppWidget-Disabled");
            fireBaseBundle.PutString(FirebaseAnalytics.Param.ContentType, "AppWidget");
            _firebaseAnalytics.LogEvent("AppWidget-Disabled", fireBaseBundle);
        }
    }
}
