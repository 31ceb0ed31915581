/*
 * A service that drives the home-screen widget and the weather notifications from a forecast
 * cached as JSON in shared preferences under "weather_Temp". On its first start, OnStartCommand
 * reads the daily notification time and launches four endless background loops: an hourly widget
 * refresh, a per-minute check that re-arms the daily timer, a per-second clock update, and a
 * periodic weather-alert check. Refreshes go through GetWeatherService, which writes the cache;
 * UpdateWidget and NotifyDailyWeather then sleep before rereading it. Most alert methods scan
 * seven forecast days of hourly data and post one notification, for the first day that qualifies.
 * Tapping any notification opens MainActivity with the message serialized in the intent extras.
 */
using System;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Widget;
using Android.OS;
using APIXULib;
using System.Globalization;
using System.IO;
using Firebase.Analytics;
using Newtonsoft.Json;
using Java.Util;
using Android.Support.V4.App;
using Android.Preferences;
using Android.Net;
using Java.Lang;
using System.Collections.Generic;
using Task = System.Threading.Tasks.Task;

namespace zeusWeather
{
    /// <summary>
    /// OnStartCommand is overridden without calling the base, so the work runs in tasks started
    /// there rather than through OnHandleIntent.
    /// </summary>
    [Service]
    class WeatherService : IntentService
    {
        /// <summary>
        /// Used only by the daily summary. The alerts post under 9001, 9002, 9003, 9006 and 9012,
        /// so each kind replaces only its own earlier notification.
        /// </summary>
        const int NotificationId = 9000;

        /// <summary>
        /// True means the daily timer should be armed again. SetUpTimer clears it, and
        /// NotifyDailyWeather sets it back after posting, which lets the minute loop arm the next
        /// day's timer.
        /// </summary>
        bool _reDailyNotification = true;

        /// <summary>
        /// Set on the first start. Later calls to OnStartCommand on the same instance only re-arm
        /// the timer and never start a second set of loops.
        /// </summary>
        bool _loopsRunning;

        /// <summary>
        /// One-shot timer for the daily summary; SetUpTimer disposes the previous one before
        /// replacing it.
        /// </summary>
        System.Threading.Timer _dailyTimer;

        /// <summary>
        /// _hour and _minute hold the notification time last seen. _widgetUpdate counts
        /// UpdateWidget calls since the last network refresh.
        /// </summary>
        int _hour, _minute, _widgetUpdate;


        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Context context = Application.Context;
            AppWidgetManager appWidgetManager = AppWidgetManager.GetInstance(context);

            // Names the AppWidget provider, so GetAppWidgetIds returns only this app's placed
            // widget instances.
            ComponentName thisWidget = new ComponentName(context, Class.FromType(typeof(AppWidget)).Name);


            Intent thisIntent = new Intent(this, typeof(MainActivity));
            PendingIntent.GetActivity(this, 0, thisIntent, PendingIntentFlags.OneShot);

            var prefs = PreferenceManager.GetDefaultSharedPreferences(context);

            // The preference is stored as "H:m", e.g. "7:05" or "19:30", with "8:00" as the
            // default. Any other shape makes ParseExact throw a FormatException out of
            // OnStartCommand.
            DateTime notificationTime = DateTime.ParseExact(prefs.GetString("notification_Time", "8:00"),
                                            "H:m", CultureInfo.InvariantCulture);

            // Formatting as "HH" and "mm" and converting back yields plain integers, e.g. "7:05"
            // gives 7 and 5.
            _hour = Convert.ToInt32(notificationTime.ToString("HH", CultureInfo.InvariantCulture));
            _minute = Convert.ToInt32(notificationTime.ToString("mm", CultureInfo.InvariantCulture));
            // The daily timer is armed only while the daily notification switch is on, which is
            // the default.
            if (prefs.GetBoolean("notification_Time_State", true))
                SetUpTimer(new TimeSpan(_hour, _minute, 0));

            // Sticky asks Android to recreate the service after it is killed. Repeated starts
            // return here, after the timer has been refreshed.
            if (_loopsRunning)
                return StartCommandResult.Sticky;
            _loopsRunning = true;

            // A single RemoteViews instance is shared by the hourly loop and the clock loop. Each
            // UpdateAppWidget pushes every field set on it so far, weather and clock alike.
            RemoteViews remoteViews = new RemoteViews(context.PackageName, Resource.Layout.widget);

            //carry out the functions of updating widget
            Task taskUpdate = new Task(() =>
            {
                while (true)
                {
                    // Widget ids are reread on every pass, so widgets placed or removed after
                    // start are picked up. With no widget placed, UpdateWidget is skipped and
                    // _widgetUpdate does not advance.
                    int[] ids = AppWidgetManager.GetInstance(context).GetAppWidgetIds(thisWidget);
                    // The prefs local is captured by all the loop lambdas, so this reassignment
                    // also changes the instance that the other loops read.
                    prefs = PreferenceManager.GetDefaultSharedPreferences(context);
                    if (ids.Length != 0)
                        UpdateWidget(remoteViews, appWidgetManager, ids, prefs);
                    // The first pass runs immediately. UpdateWidget itself waits five seconds
                    // before reading the cache, so each pass takes slightly longer than an hour.
                    System.Threading.Thread.Sleep(3600000); //1 hour

                }
            });
            taskUpdate.Start();


            // Re-arms the daily timer when the stored time differs from _hour and _minute, or when
            // _reDailyNotification is set. Example: the user changes 8:00 to 9:30, so the next
            // pass sees 9 ≠ 8, stores 9 and 30, and arms for 9:30.
            Task taskTimer = new Task(() =>
            {
                while (true)
                {
                    notificationTime = DateTime.ParseExact(prefs.GetString("notification_Time", "8:00"),
                     "H:m", CultureInfo.InvariantCulture);

                    if ((_hour != Convert.ToInt32(notificationTime.ToString("HH", CultureInfo.InvariantCulture))
                        || _minute != Convert.ToInt32(notificationTime.ToString("mm", CultureInfo.InvariantCulture))
                        || _reDailyNotification)
                        && prefs.GetBoolean("notification_Time_State", true))
                    {
                        _hour = Convert.ToInt32(notificationTime.ToString("HH",
                            CultureInfo.InvariantCulture));
                        _minute = Convert.ToInt32(notificationTime.ToString("mm",
                            CultureInfo.InvariantCulture));
                        // If the time has already passed today, SetUpTimer returns without
                        // touching the existing timer or the flag. Because _hour and _minute are
                        // already updated, only a set flag causes further attempts.
                        SetUpTimer(new TimeSpan(_hour, _minute, 0));
                    }

                    System.Threading.Thread.Sleep(60 * 1000); //1 minute
                }
            });
            taskTimer.Start();

            // Rewrites the clock and date on every widget each second. It does not depend on the
            // forecast cache.
            Task taskTime = new Task(() =>
            {
                while (true)
                {
                    int[] ids = AppWidgetManager.GetInstance(context).GetAppWidgetIds(thisWidget);
                    DateTime now = DateTime.Now;
                    // "T24Clock_Settings" selects "HH:mm", e.g. "14:05", over "h:mm tt", e.g.
                    // "2:05 PM". With the invariant culture, the AM/PM designator is always in
                    // English.
                    if (prefs.GetBoolean("T24Clock_Settings", false))
                        remoteViews.SetTextViewText(Resource.Id.textClock, now.ToString("HH:mm", CultureInfo.InvariantCulture));
                    else
                        remoteViews.SetTextViewText(Resource.Id.textClock, now.ToString("h:mm tt", CultureInfo.InvariantCulture));
                    // The weekday and day of month use the current culture, e.g. "Monday, 07".
                    remoteViews.SetTextViewText(Resource.Id.textDayOfTheWeek, now.ToString("dddd", CultureInfo.CurrentCulture)
                        + ", " + now.ToString("dd", CultureInfo.CurrentCulture));
                    appWidgetManager.UpdateAppWidget(ids, remoteViews);

                    System.Threading.Thread.Sleep(1000);

                }
            });
            taskTime.Start();


            // Alerts are checked only when the local hour is 9 through 20. The loop then sleeps
            // 22,000,000 ms, about 6 hours 7 minutes, so a wake-up outside that window waits for
            // the next one.
            Task taskWeatherEvent = new Task(() =>
            {
                while (true)
                {
                    if (DateTime.Now.Hour > 8 && DateTime.Now.Hour < 21)
                        WeatherEventNotification();
                    System.Threading.Thread.Sleep(22000000);
                }
            });
            taskWeatherEvent.Start();


            return StartCommandResult.Sticky;
        }



        /// <summary>
        /// The "null" string is the sentinel for an empty cache, so nothing is checked before the
        /// first successful fetch. High temperature, low temperature, wind and UV are always
        /// checked; snow is checked only when its switch is on, which defaults to off.
        /// </summary>
        public void WeatherEventNotification()
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            var weatherTemp = prefs.GetString("weather_Temp", "null");
            if (weatherTemp != "null")
            {
                // Deserializes the JSON that GetWeatherService stored, using the same WeatherModel
                // shape as the widget.
                var weather = JsonConvert.DeserializeObject<WeatherModel>(weatherTemp);

                NotifyHighTempretur(weather, prefs);

                NotifyLowTempretur(weather, prefs);

                NotifyWindSpeed(weather, prefs);

                NotifySunyUv(weather, prefs);

                if (prefs.GetBoolean("notification_Snow_State", false))
                    NotifySnowing(weather, prefs);
            }


        }



        /// <summary>
        /// Indexes days 0–6 and hours 0–23 directly, so the cached forecast must hold at least
        /// seven days of 24 hours each or indexing throws. A day qualifies when three or more of
        /// its hours have will_it_snow equal to 1.
        /// </summary>
        public void NotifySnowing(WeatherModel weather, ISharedPreferences prefs)
        {
            for (int i = 0; i < 7; i++)
            {
                var countDayHour = 0;
                for (int j = 0; j < 24; j++)
                {
                    if (weather.forecast.forecastday[i].hour[j].will_it_snow == 1)
                        countDayHour++;
                }

                if (countDayHour > 2)
                {
                    DateTime date = DateTime.ParseExact(weather.forecast.forecastday[i].date,
                                                     "yyyy-MM-dd",
                                                     CultureInfo.InvariantCulture);


                    // The title and the body are the same text: the resource string followed by a
                    // date such as "Monday, 07".
                    var message = Resources.GetString(Resource.String.Notification_Last_Sonw_Day)
                           + date.ToString("dddd", CultureInfo.CurrentCulture) + ", " + date.ToString("dd", CultureInfo.CurrentCulture);

                    // The message is serialized to JSON under the "notification" extra of the
                    // intent that opens MainActivity.
                    NotificationMessage notificationMessage = new NotificationMessage
                    {
                        MessageHeder = message,
                        MessageText = message,
                        Icon = Resource.Drawable.meo5
                    };

                    Bundle bundle = new Bundle();
                    bundle.PutString("notification", JsonConvert.SerializeObject(notificationMessage));

                    Intent resultIntent = new Intent(this, typeof(MainActivity));
                    resultIntent.PutExtras(bundle);

                    // Adds MainActivity's declared parent stack before the result intent, so Back
                    // from the opened activity follows that stack.
                    Android.Support.V4.App.TaskStackBuilder stackBuilder = Android.Support.V4.App.TaskStackBuilder.Create(this);

                    stackBuilder.AddParentStack(Class.FromType(typeof(MainActivity)));
                    stackBuilder.AddNextIntent(resultIntent);

                    // Each alert kind uses its own request code: 1 snow, 2 high temperature, 3
                    // wind, 4 low temperature, 5 daily summary, 6 UV. With UpdateCurrent, a new
                    // alert refreshes only the extras of its own pending intent.
                    PendingIntent pendingIntent = stackBuilder.GetPendingIntent(1, (int)PendingIntentFlags.UpdateCurrent);

                    Notification.Builder builder = new Notification.Builder(this)
                                .SetSmallIcon(Resource.Drawable.meo1)
                                .SetContentTitle(message)
                                .SetContentIntent(pendingIntent)
                                .SetAutoCancel(true)
                                .SetContentText(message);

                    // The Android vibration pattern alternates wait and vibrate: one second of
                    // delay, one second on, one off, one on.
                    if (prefs.GetBoolean("Notify_Vibrate", false))
                        builder.SetVibrate(new long[] { 1000, 1000, 1000, 1000 });

                    NotificationManager notificationManager =
                     (NotificationManager)GetSystemService(NotificationService);
                    // A fixed id means a later snow alert replaces the earlier one instead of
                    // stacking.
                    notificationManager.Notify(9006, builder.Build());
                    // Only the first qualifying day among the seven is reported.
                    break;
                }
            }
        }


        /// <summary>
        /// The default threshold is 35 °C, and a day needs three or more hours at or above it.
        /// Convert.ToInt32 rounds each hourly value first, so with hours 34.6, 35.2, 36 and 33 the
        /// rounded values are 35, 35, 36 and 33. That gives three hits and a reported maximum of
        /// 36.
        /// </summary>
        public void NotifyHighTempretur(WeatherModel weather, ISharedPreferences prefs)
        {
            int highTemperatureAlert = prefs.GetInt("notification_H_Tempr", 35);

            for (int i = 0; i < 7; i++)
            {
                var countDayHour = 0;
                var maxTemp = 0;
                for (int j = 0; j < 24; j++)
                {

                    if (Convert.ToInt32(weather.forecast.forecastday[i].hour[j].temp_c) >= highTemperatureAlert)
                        countDayHour++;
                    if (Convert.ToInt32(weather.forecast.forecastday[i].hour[j].temp_c) > maxTemp)
                        maxTemp = Convert.ToInt32(weather.forecast.forecastday[i].hour[j].temp_c);
                }

                if (countDayHour > 2)
                {
                    DateTime date = DateTime.ParseExact(weather.forecast.forecastday[i].date,
                                                 "yyyy-MM-dd",
                                                 CultureInfo.InvariantCulture);
                    var messageHeder = Resources.GetString(Resource.String.Notification_High_Temp)
                     + date.ToString("dddd", CultureInfo.CurrentCulture) + ", " + date.ToString("dd", CultureInfo.CurrentCulture);

                    // The format takes the maximum with "°" as its first argument and the date
                    // text as its second.
                    var message = string.Format(Resources.GetString(Resource.String.Notification_High_Temp_Message),
                        maxTemp.ToString() + "°", date.ToString("dddd", CultureInfo.CurrentCulture) + ", " + date.ToString("dd", CultureInfo.CurrentCulture));


                    NotificationMessage notificationMessage = new NotificationMessage
                    {
                        MessageHeder = messageHeder,
                        MessageText = message,
                        Icon = Resource.Drawable.meo5
                    };

                    Bundle bundle = new Bundle();
                    bundle.PutString("notification", JsonConvert.SerializeObject(notificationMessage));

                    Intent resultIntent = new Intent(this, typeof(MainActivity));
                    resultIntent.PutExtras(bundle);

                    Android.Support.V4.App.TaskStackBuilder stackBuilder = Android.Support.V4.App.TaskStackBuilder.Create(this);

                    stackBuilder.AddParentStack(Class.FromType(typeof(MainActivity)));
                    stackBuilder.AddNextIntent(resultIntent);

                    // Request code 2 keeps this pending intent apart from those of the other alert
                    // kinds.
                    PendingIntent pendingIntent = stackBuilder.GetPendingIntent(2, (int)PendingIntentFlags.UpdateCurrent);

                    Notification.Builder builder = new Notification.Builder(this)
                                .SetSmallIcon(Resource.Drawable.meo5)
                                .SetContentTitle(messageHeder)
                                .SetContentIntent(pendingIntent)
                                .SetAutoCancel(true)
                                .SetContentText(message);

                    if (prefs.GetBoolean("Notify_Vibrate", false))
                        builder.SetVibrate(new long[] { 1000, 1000, 1000, 1000 });

                    NotificationManager notificationManager =
                     (NotificationManager)GetSystemService(NotificationService);
                    // Fixed id for high-temperature alerts.
                    notificationManager.Notify(9003, builder.Build());
                    break;
                }
            }
        }

        /// <summary>
        /// The default threshold is 80 km/h, with the same rule as temperature: three or more
        /// rounded hourly wind_kph values at or above the threshold. Example: a threshold of 80
        /// with hours at 79.6, 81 and 85 gives rounded 80, 81 and 85, which qualifies with a
        /// maximum of 85.
        /// </summary>
        public void NotifyWindSpeed(WeatherModel weather, ISharedPreferences prefs)
        {
            int windSpeedAlert = prefs.GetInt("notification_Wind_Speed", 80);

            for (int i = 0; i < 7; i++)
            {
                var countDayHour = 0;
                var maxWindSpeed = 0;
                for (int j = 0; j < 24; j++)
                {
                    if (Convert.ToInt32(weather.forecast.forecastday[i].hour[j].wind_kph) >= windSpeedAlert)
                        countDayHour++;
                    if (Convert.ToInt32(weather.forecast.forecastday[i].hour[j].wind_kph) > maxWindSpeed)
                        maxWindSpeed = Convert.ToInt32(weather.forecast.forecastday[i].hour[j].wind_kph);
                }

                if (countDayHour > 2)
                {
                    DateTime date = DateTime.ParseExact(weather.forecast.forecastday[i].date,
                                                  "yyyy-MM-dd",
                                                  CultureInfo.InvariantCulture);
                    // Unlike the temperature alerts, the title is a format string taking the date.
                    // The message takes the date first and the maximum speed with its unit second.
                    var messageHeder = string.Format(Resources.GetString(Resource.String.Notification_Windy_Time),
                           date.ToString("dddd", CultureInfo.CurrentCulture) + ", " + date.ToString("dd", CultureInfo.CurrentCulture));

                    var message = string.Format(Resources.GetString(Resource.String.Notification_Wind_Speed_Message),
                        date.ToString("dddd", CultureInfo.CurrentCulture) + ", " + date.ToString("dd", CultureInfo.CurrentCulture), maxWindSpeed.ToString() + Resources.GetString(Resource.String.Speed_Km));

                    NotificationMessage notificationMessage = new NotificationMessage
                    {
                        MessageHeder = messageHeder,
                        MessageText = message,
                        Icon = Resource.Drawable.wind
                    };

                    Bundle bundle = new Bundle();
                    bundle.PutString("notification", JsonConvert.SerializeObject(notificationMessage));

                    Intent resultIntent = new Intent(this, typeof(MainActivity));
                    resultIntent.PutExtras(bundle);

                    Android.Support.V4.App.TaskStackBuilder stackBuilder = Android.Support.V4.App.TaskStackBuilder.Create(this);

                    stackBuilder.AddParentStack(Class.FromType(typeof(MainActivity)));
                    stackBuilder.AddNextIntent(resultIntent);

                    // Request code 3 for wind.
                    PendingIntent pendingIntent = stackBuilder.GetPendingIntent(3, (int)PendingIntentFlags.UpdateCurrent);

                    Notification.Builder builder = new Notification.Builder(this)
                                .SetSmallIcon(Resource.Drawable.wind)
                                .SetContentTitle(messageHeder)
                                .SetContentIntent(pendingIntent)
                                .SetAutoCancel(true)
                                .SetContentText(message);

                    if (prefs.GetBoolean("Notify_Vibrate", false))
                        builder.SetVibrate(new long[] { 1000, 1000, 1000, 1000 });

                    NotificationManager notificationManager =
                     (NotificationManager)GetSystemService(NotificationService);

                    // Fixed id for wind alerts.
                    notificationManager.Notify(9001, builder.Build());
                    break;
                }
            }
        }

        /// <summary>
        /// Requires more than five forecast days and looks only at the daily uv of days 0–4. A
        /// rounded uv of 60 or more is skipped. Among the rest, a rounded uv of 8 or more with a
        /// raw value up to 11 gives the high message, and a raw value above 11 gives the extreme
        /// one. Example: 7.6 rounds to 8 and is at most 11, so it is high; 11.3 is above 11, so it
        /// is extreme.
        /// </summary>
        public void NotifySunyUv(WeatherModel weather, ISharedPreferences prefs)
        {
            string message = null;
            DateTime date = default(DateTime);
            if (weather.forecast.forecastday.Count > 5)
            {
                for (int i = 0; i < 5; i++)
                {
                    date = DateTime.ParseExact(weather.forecast.forecastday[i].date,
                                                  "yyyy-MM-dd",
                                                  CultureInfo.InvariantCulture);
                    if (Convert.ToInt32(weather.forecast.forecastday[i].day.uv) < 60)
                    {
                        if ((Convert.ToInt32(weather.forecast.forecastday[i].day.uv) >= 8) && (weather.forecast.forecastday[i].day.uv <= 11))
                        {
                            message = string.Format(Resources.GetString(Resource.String.Notification_High_Trimmer_Message),
                          weather.forecast.forecastday[i].day.uv.ToString(CultureInfo.InvariantCulture));
                            break;
                        }
                        else if (weather.forecast.forecastday[i].day.uv > 11)
                        {
                            message = string.Format(Resources.GetString(Resource.String.Notification_Extremely_High_Trimmer_Message),
                        weather.forecast.forecastday[i].day.uv.ToString(CultureInfo.InvariantCulture));
                            break;
                        }
                    }
                }
                // No day among the first five matched, so nothing is posted.
                if (message == null)
                    return;
            }
            else { return; }



            // Because the loop breaks on a match, date still holds the matching day when the title
            // is built.
            var messageHeder = string.Format(Resources.GetString(Resource.String.Notification_Trimmer_Time),
       date.ToString("dddd", CultureInfo.CurrentCulture) + ", " + date.ToString("dd", CultureInfo.CurrentCulture));


            NotificationMessage notificationMessage = new NotificationMessage
            {
                MessageHeder = messageHeder,
                MessageText = message,
                Icon = Resource.Drawable.sun
            };

            Bundle bundle = new Bundle();
            bundle.PutString("notification", JsonConvert.SerializeObject(notificationMessage));

            Intent resultIntent = new Intent(this, typeof(MainActivity));
            resultIntent.PutExtras(bundle);

            Android.Support.V4.App.TaskStackBuilder stackBuilder = Android.Support.V4.App.TaskStackBuilder.Create(this);

            stackBuilder.AddParentStack(Class.FromType(typeof(MainActivity)));
            stackBuilder.AddNextIntent(resultIntent);

            // Request code 6 for UV.
            PendingIntent pendingIntent = stackBuilder.GetPendingIntent(6, (int)PendingIntentFlags.UpdateCurrent);

            Notification.Builder builder = new Notification.Builder(this)
                        .SetSmallIcon(Resource.Drawable.sun)
                        .SetContentTitle(messageHeder)
                        .SetContentIntent(pendingIntent)
                        .SetAutoCancel(true)
                        .SetContentText(message);

            if (prefs.GetBoolean("Notify_Vibrate", false))
                builder.SetVibrate(new long[] { 1000, 1000, 1000, 1000 });

            NotificationManager notificationManager =
             (NotificationManager)GetSystemService(NotificationService);

            // Fixed id for UV alerts. This method posts at most once per call.
            notificationManager.Notify(9012, builder.Build());

        }

        /// <summary>
        /// The default threshold is 0 °C, and a day needs three or more rounded hourly temperatures
        /// at or below it. minTemp starts at the threshold, so the reported minimum is never above
        /// it. Example: with a threshold of 0 and hours at -1, -3, 0 and 2, three hours qualify and
        /// the minimum is -3.
        /// </summary>
        public void NotifyLowTempretur(WeatherModel weather, ISharedPreferences prefs)
        {
            int lowTemperatureAlert = prefs.GetInt("notification_L_Tempr", 0);

            for (int i = 0; i < 7; i++)
            {
                var countDayHour = 0;
                var minTemp = lowTemperatureAlert;
                for (int j = 0; j < 24; j++)
                {
                    if (Convert.ToInt32(weather.forecast.forecastday[i].hour[j].temp_c) <= lowTemperatureAlert)
                        countDayHour++;
                    if (Convert.ToInt32(weather.forecast.forecastday[i].hour[j].temp_c) < minTemp)
                        minTemp = Convert.ToInt32(weather.forecast.forecastday[i].hour[j].temp_c);
                }

                if (countDayHour > 2)
                {
                    DateTime date = DateTime.ParseExact(weather.forecast.forecastday[i].date,
                                                    "yyyy-MM-dd",
                                                    CultureInfo.InvariantCulture);
                    var messageHeder = Resources.GetString(Resource.String.Notification_Low_Temp)
                           + date.ToString("dddd", CultureInfo.CurrentCulture) + ", " + date.ToString("dd", CultureInfo.CurrentCulture);

                    var message = string.Format(Resources.GetString(Resource.String.Notification_Low_Temp_Message),
                        minTemp.ToString() + "°", date.ToString("dddd", CultureInfo.CurrentCulture) + ", " + date.ToString("dd", CultureInfo.CurrentCulture));

                    NotificationMessage notificationMessage = new NotificationMessage
                    {
                        MessageHeder = messageHeder,
                        MessageText = message,
                        Icon = Resource.Drawable.snowflake
                    };

                    Bundle bundle = new Bundle();
                    bundle.PutString("notification", JsonConvert.SerializeObject(notificationMessage));

                    Intent resultIntent = new Intent(this, typeof(MainActivity));
                    resultIntent.PutExtras(bundle);

                    Android.Support.V4.App.TaskStackBuilder stackBuilder = Android.Support.V4.App.TaskStackBuilder.Create(this);

                    stackBuilder.AddParentStack(Class.FromType(typeof(MainActivity)));
                    stackBuilder.AddNextIntent(resultIntent);

                    // Request code 4 for low temperature.
                    PendingIntent pendingIntent = stackBuilder.GetPendingIntent(4, (int)PendingIntentFlags.UpdateCurrent);

                    Notification.Builder builder = new Notification.Builder(this)
                                .SetSmallIcon(Resource.Drawable.snowflake)
                                .SetContentTitle(messageHeder)
                                .SetContentIntent(pendingIntent)
                                .SetAutoCancel(true)
                                .SetContentText(message);

                    if (prefs.GetBoolean("Notify_Vibrate", false))
                        builder.SetVibrate(new long[] { 1000, 1000, 1000, 1000 });

                    NotificationManager notificationManager =
                     (NotificationManager)GetSystemService(NotificationService);
                    // Fixed id for low-temperature alerts.
                    notificationManager.Notify(9002, builder.Build());
                    break;
                }
            }
        }

        //' method to get the image from the resource' by giving the filename
        public int GetResourceId(string fileName)
        {

            //https://cdn.apixu.com/weather/64x64/xxxxday/113.png
            //to get map to resource that is inside the '64x64' folder
            //I will get 'xxxxday'

            string resourceName = fileName.Split('/')[5].Trim();

            //if the filename refers to a file and not a resource belonging to the class
            System.Uri fileUri = new System.Uri(fileName);
            // IsFile is true only for file URIs. In that case the file name without its extension
            // is appended to the segment, e.g. segment "day" and file "113.png" give "day113".
            if (fileUri.IsFile)
            {
                resourceName += Path.GetFileNameWithoutExtension(fileUri.LocalPath);
            }


            // Looks up a static field of that name on the generated Resource.Drawable class by
            // reflection. An unknown name makes GetField return null, and the following GetValue
            // then throws a NullReferenceException.
            System.Reflection.FieldInfo prop = typeof(Resource.Drawable).GetField(resourceName);

            //extract the value of the field(integer)
            int resourceId = (int)prop.GetValue(null);



            return resourceId;

        }

        /// <summary>
        /// A network refresh happens only when _widgetUpdate is at least 2, the hour is 7 through
        /// 22, a connection is active and coordinates are cached. _widgetUpdate starts at 0, is
        /// reset to 0 on a refresh and is incremented at the end. So hourly calls refresh on the
        /// third call, then every second call; while a refresh is blocked, the counter keeps
        /// climbing, so the first eligible call refreshes.
        /// </summary>
        public void UpdateWidget(RemoteViews remoteViews, AppWidgetManager appWidgetManager, int[] ids, ISharedPreferences prefs)
        {
            DateTime now = DateTime.Now;
            if (_widgetUpdate >= 2 && now.Hour > 6 && now.Hour < 23)
            {
                string latitude = prefs.GetString("last_location_Latitude", "null");
                string longitude = prefs.GetString("last_location_Longitude", "null");

                ConnectivityManager cm = (ConnectivityManager)GetSystemService(ConnectivityService);
                var activeConnection = cm.ActiveNetworkInfo;

                if ((activeConnection != null) && activeConnection.IsConnected)
                    if (latitude != "null" && longitude != "null")
                    {
                        // GetResult blocks this loop thread until the background fetch returns.
                        // OnPostExecute then writes the cache on the main thread, and the sleep
                        // below leaves time for that write.
                        new GetWeatherService(latitude, longitude, Application.Context).Execute("").GetResult();
                        _widgetUpdate = 0;
                    }
            }

            // This sleep also runs when no refresh was attempted, so the cache is simply reread.
            System.Threading.Thread.Sleep(5000);
            var weatherTemp = prefs.GetString("weather_Temp", "null");

            if (weatherTemp != "null")
            {
                var weather = JsonConvert.DeserializeObject<WeatherModel>(weatherTemp);
                // If the cache has no entry for today, the widget is left as it is. The early
                // return also skips the increment of _widgetUpdate.
                var indexDay = GetIndexDay(weather.forecast.forecastday);
                if (indexDay == -1)
                    return;

                // Drops past days from this deserialized copy, so index 0 is today and indexes 1
                // to 5 are the next five days.
                weather.forecast.forecastday.RemoveRange(0, indexDay);

                remoteViews.SetTextViewText(Resource.Id.Desc, weather.current.condition.text);
                remoteViews.SetTextViewText(Resource.Id.textView_City, weather.location.name);
                remoteViews.SetTextViewText(Resource.Id.tempText, Convert.ToInt32
                     (weather.current.temp_c) + "°");

                remoteViews.SetTextViewText(Resource.Id.feel_like_View, Resources.GetString(Resource.String.Feels) +
                    Convert.ToInt32(weather.current.feelslike_c).ToString() + "°");
                // The icon URL is mapped to a bundled drawable by GetResourceId.
                remoteViews.SetImageViewResource(Resource.Id.imageView_Main, GetResourceId(weather.current.condition.icon));

                // At least seven entries must remain after trimming, or only the current
                // conditions are shown. Example: a seven-day cache starting yesterday trims to
                // six, so the forecast row keeps its old values.
                if (weather.forecast.forecastday.Count > 6)
                {
                    // Each label is "min° / max°" with rounded values, e.g. 12.4 and 21.6 give
                    // "12° / 22°".
                    remoteViews.SetTextViewText(Resource.Id.TextView_One, Convert.ToInt32(weather.forecast.forecastday[1].day.mintemp_c)
                                                + "° / " + Convert.ToInt32(weather.forecast.forecastday[1].day.maxtemp_c) + "°");
                    remoteViews.SetTextViewText(Resource.Id.TextView_Two, Convert.ToInt32(weather.forecast.forecastday[2].day.mintemp_c)
                            + "° / " + Convert.ToInt32(weather.forecast.forecastday[2].day.maxtemp_c) + "°");
                    remoteViews.SetTextViewText(Resource.Id.TextView_Three, Convert.ToInt32(weather.forecast.forecastday[3].day.mintemp_c)
                            + "° / " + Convert.ToInt32(weather.forecast.forecastday[3].day.maxtemp_c) + "°");
                    remoteViews.SetTextViewText(Resource.Id.TextView_Four, Convert.ToInt32(weather.forecast.forecastday[4].day.mintemp_c)
                            + "° / " + Convert.ToInt32(weather.forecast.forecastday[4].day.maxtemp_c) + "°");
                    remoteViews.SetTextViewText(Resource.Id.TextView_Five, Convert.ToInt32(weather.forecast.forecastday[5].day.mintemp_c)
                            + "° / " + Convert.ToInt32(weather.forecast.forecastday[5].day.maxtemp_c) + "°");

                    // Short weekday names in the current culture, e.g. "Tue", label the five
                    // forecast columns.
                    remoteViews.SetTextViewText(Resource.Id.TextView6, DateTime.ParseExact(weather.forecast.forecastday[1].date,
                                                 "yyyy-MM-dd",
                                                  CultureInfo.InvariantCulture).ToString("ddd", CultureInfo.CurrentCulture));
                    remoteViews.SetTextViewText(Resource.Id.TextView7, DateTime.ParseExact(weather.forecast.forecastday[2].date,
                                                 "yyyy-MM-dd",
                                                  CultureInfo.InvariantCulture).ToString("ddd", CultureInfo.CurrentCulture));
                    remoteViews.SetTextViewText(Resource.Id.TextView8, DateTime.ParseExact(weather.forecast.forecastday[3].date,
                                                 "yyyy-MM-dd",
                                                  CultureInfo.InvariantCulture).ToString("ddd", CultureInfo.CurrentCulture));
                    remoteViews.SetTextViewText(Resource.Id.TextView9, DateTime.ParseExact(weather.forecast.forecastday[4].date,
                                                 "yyyy-MM-dd",
                                                  CultureInfo.InvariantCulture).ToString("ddd", CultureInfo.CurrentCulture));
                    remoteViews.SetTextViewText(Resource.Id.TextView10, DateTime.ParseExact(weather.forecast.forecastday[5].date,
                                                 "yyyy-MM-dd",
                                                  CultureInfo.InvariantCulture).ToString("ddd", CultureInfo.CurrentCulture));

                    remoteViews.SetImageViewResource(Resource.Id.imageView_One, GetResourceId(weather.forecast.forecastday[1].day.condition.icon));
                    remoteViews.SetImageViewResource(Resource.Id.imageView_Two, GetResourceId(weather.forecast.forecastday[2].day.condition.icon));
                    remoteViews.SetImageViewResource(Resource.Id.imageView_Three, GetResourceId(weather.forecast.forecastday[3].day.condition.icon));
                    remoteViews.SetImageViewResource(Resource.Id.imageView_Four, GetResourceId(weather.forecast.forecastday[4].day.condition.icon));
                    remoteViews.SetImageViewResource(Resource.Id.imageView_Five, GetResourceId(weather.forecast.forecastday[5].day.condition.icon));
                }

                // Pushes the shared RemoteViews, including the current clock text, to every placed
                // widget.
                appWidgetManager.UpdateAppWidget(ids, remoteViews);
            }


            // Counts every call that reaches this point, whether or not it refreshed, and feeds
            // the refresh condition above.
            _widgetUpdate++;
        }



        /// <summary>
        /// The delay is the alert time minus the current time of day. Example: at 07:30 with an
        /// alert at 08:00 the delay is 30 minutes; at 09:00 the result is negative and the method
        /// returns with the old timer and _reDailyNotification unchanged. The infinite period makes
        /// the timer fire once. Clearing the flag stops the minute loop from re-arming until
        /// NotifyDailyWeather sets it again.
        /// </summary>
        void SetUpTimer(TimeSpan alertTime)
        {
            DateTime current = DateTime.Now;
            TimeSpan timeToGo = alertTime - current.TimeOfDay;
            if (timeToGo < TimeSpan.Zero)
                return;//            time already passed

            _dailyTimer?.Dispose();
            _dailyTimer = new System.Threading.Timer(x =>
            {
                NotifyDailyWeather();

            }, null, timeToGo, System.Threading.Timeout.InfiniteTimeSpan);
            _reDailyNotification = false;
        }

        /// <summary>
        /// Scans in order and returns the index of the first entry whose "yyyy-MM-dd" date equals
        /// the local date. It returns -1 when there is none, including for an empty list, and a
        /// malformed date throws a FormatException.
        /// </summary>
        public int GetIndexDay(List<Forecastday> dayList)
        {
            for (int i = 0; i < dayList.Count; i++)
            {
                var date = DateTime.ParseExact(dayList[i].date, "yyyy-MM-dd",
                                     CultureInfo.InvariantCulture);
                if (date.Date == DateTime.Today)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Runs on a thread-pool thread from the daily timer. It refreshes the cache when
        /// coordinates are stored, otherwise it uses whatever is already cached. It waits nine
        /// seconds for OnPostExecute to write the cache, then builds today's summary.
        /// </summary>
        void NotifyDailyWeather()
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);


            var latitude = prefs.GetString("last_location_Latitude", "null");
            var longitude = prefs.GetString("last_location_Longitude", "null");


            if (latitude != "null" && longitude != "null")
            {
                new GetWeatherService(latitude, longitude, Application.Context).Execute("").GetResult();
            }

            System.Threading.Thread.Sleep(9000);
            var weatherTemp = prefs.GetString("weather_Temp", "null");

            if (weatherTemp != "null")
            {
                var weather = JsonConvert.DeserializeObject<WeatherModel>(weatherTemp);

                var indexDay = GetIndexDay(weather.forecast.forecastday);
                if (indexDay == -1)
                    return;

                var notifyDay = weather.forecast.forecastday[indexDay];
                // The format takes the condition text, the rounded minimum with "°" and the
                // rounded maximum with "°", in that order.
                var message = string.Format(Resources.GetString(Resource.String.Notification_Today),
                    notifyDay.day.condition.text,
                    Convert.ToInt32(notifyDay.day.mintemp_c).ToString() + "°",
                    Convert.ToInt32(notifyDay.day.maxtemp_c).ToString() + "°");
                DateTime date = DateTime.ParseExact(weather.forecast.forecastday[indexDay].date,
                                                 "yyyy-MM-dd",
                                                 CultureInfo.InvariantCulture);
                var messageHeder = Resources.GetString(Resource.String.Notification_Today_Title)
                       + date.ToString("dddd", CultureInfo.CurrentCulture) + ", " + date.ToString("dd", CultureInfo.CurrentCulture);


                NotificationMessage notificationMessage = new NotificationMessage
                {
                    MessageHeder = messageHeder,
                    MessageText = message,
                    Icon = Resource.Drawable.weather
                };

                Bundle bundle = new Bundle();
                bundle.PutString("notification", JsonConvert.SerializeObject(notificationMessage));

                Intent resultIntent = new Intent(this, typeof(MainActivity));
                resultIntent.PutExtras(bundle);

                Android.Support.V4.App.TaskStackBuilder stackBuilder = Android.Support.V4.App.TaskStackBuilder.Create(this);

                stackBuilder.AddParentStack(Class.FromType(typeof(MainActivity)));
                stackBuilder.AddNextIntent(resultIntent);

                // Request code 5 for the daily summary.
                PendingIntent pendingIntent = stackBuilder.GetPendingIntent(5, (int)PendingIntentFlags.UpdateCurrent);

                Notification.Builder builder = new Notification.Builder(this)
                            .SetSmallIcon(Resource.Drawable.weather)
                            .SetContentTitle(messageHeder)
                            .SetContentIntent(pendingIntent)
                            .SetAutoCancel(true)
                            .SetContentText(message);

                if (prefs.GetBoolean("Notify_Vibrate", false))
                    builder.SetVibrate(new long[] { 1000, 1000, 1000, 1000 });




                NotificationManager notificationManager =
                 (NotificationManager)GetSystemService(NotificationService);
                // Uses NotificationId, so each day's summary replaces the previous one.
                notificationManager.Notify(NotificationId, builder.Build());

                // Set only after a summary has been posted. The minute loop then calls SetUpTimer
                // each minute; it returns early until midnight passes, then arms the timer for the
                // following day.
                _reDailyNotification = true;
            }

        }

        /// <summary>
        /// IntentService requires this override. The service's work is started from OnStartCommand
        /// instead.
        /// </summary>
        protected override void OnHandleIntent(Intent intent)
        {
        }
    }
}
