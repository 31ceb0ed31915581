/*
 * Runs one weather refresh for a coordinate pair as an Android AsyncTask. The constructor
 * normalises the coordinates and records them on the activity. RunInBackground logs an analytics
 * event and blocks on WeatherDataService for a JSON string. OnPostExecute runs on the UI thread,
 * turns that JSON into the activity's shared WeatherModel and swaps in a new tab fragment. A
 * non-search result is cached in preferences under weather_Temp, and that cache is replayed when a
 * run delivers a null result after more than three refreshes.
 */
using System;
using System.Globalization;
using System.Text;
using APIXULib;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Firebase.Analytics;
using Newtonsoft.Json;
using zeusWeather.Adapters;
using zeusWeather.Openweathe;
using Android.Preferences;
using Android.App;
using Android.Content;
using Debug = System.Diagnostics.Debug;
using Android.Graphics.Drawables;

namespace zeusWeather
{
    public class GetWeather : AsyncTask<string, Java.Lang.Void, string>
    {
        private readonly MainActivity _activity;
        private readonly FragmentActivity _activityV4;
        private readonly string _latitude;
        private readonly string _longitude;
        public FirebaseAnalytics FirebaseAnalytics;
        /// <summary>
        /// Because this field is static, every GetWeather instance shares it, and each
        /// OnPostExecute reassigns it before use.
        /// </summary>
        private static ISharedPreferences _prefs;
        private readonly bool _isSearch;

        public GetWeather(MainActivity activity, string latitude, string longitude, bool isSearch = false)
        {
            FirebaseAnalytics = FirebaseAnalytics.GetInstance(activity);
            _activity = activity;
            _activityV4 = activity;
            // Locales with a comma decimal separator produce text such as "52,52"; it becomes
            // "52.52" here, and so does the longitude.
            _latitude = latitude.Replace(",", ".");
            _longitude = longitude.Replace(",", ".");
            _isSearch = isSearch;

            // The normalised values are stored on the activity as soon as the task is constructed,
            // before it has run or succeeded.
            activity.LastLocationLatitudeGetWeather = _latitude;
            activity.LastLocationLongitudeGetWeather = _longitude;
        }

        /// <summary>
        /// Calls RunInBackground directly on the caller's thread. The returned string is dropped
        /// and OnPostExecute is not invoked, so no fragment update follows.
        /// </summary>
        public void UpdateMe()
        {
            RunInBackground();
        }
        protected override string RunInBackground(params string[] @params)
        {
            var bundle = new Bundle();
            // The item id is the current local time as day-month-year hour:minute, formatted with
            // the invariant culture.
            bundle.PutString(FirebaseAnalytics.Param.ItemId, DateTime.Now.ToString("dd-MM-yyyy H:mm", CultureInfo.InvariantCulture));
            bundle.PutString(FirebaseAnalytics.Param.ItemName, _latitude + " , " + _longitude);
            bundle.PutString(FirebaseAnalytics.Param.ContentType, "UserLocation-GetWeather");
          
            var eventName = "GetWeather";
            // Searches log the event as "GetWeatherSerche", and they do not raise the refresh
            // count that OnPostExecute checks before using the cache.
            if (_isSearch)
            {
                eventName += "Serche";
            }
            _activity.FirebaseAnalytics.LogEvent(eventName, bundle);
            if (!_isSearch)
            {
                _activity._refreshCount++;
            }
            // Each run gives the activity two fresh ten-slot task arrays, so tasks in the previous
            // arrays are no longer referenced from these fields.
            _activity.animationTaskListRain = new System.Threading.Tasks.Task[10];
            _activity.animationTaskListHumAir = new System.Threading.Tasks.Task[10];

          // This blocks until all six source requests finish, which is tolerable only because this
          // method runs off the UI thread.
          return WeatherDataService.GetWeatherDatafromAllSourcesInString(_latitude, _longitude , _activity._androidLanguage, _activity);
        }

        



        protected override void OnPostExecute(string result)
        {
            _prefs = PreferenceManager.GetDefaultSharedPreferences(_activity);
            if (result != null)
            {
                // The model replaces the activity's shared one before the forecast check, so a
                // result without a forecast still overwrites it but shows no new fragment.
                _activity.GlobaleWeatherModel = JsonConvert.DeserializeObject<WeatherModel>(result);
                var transaction = _activityV4.SupportFragmentManager.BeginTransaction();
                if (_activity.GlobaleWeatherModel?.forecast == null)
                    return;

                var tabsFragment = new GeneralSlidingTabsFragment(_activity, _activity.GlobaleWeatherModel);
                
                try
                {
                    transaction.Replace(Resource.Id.viewFragmentsTabsSlider, tabsFragment);
                  
                    if (transaction.IsAddToBackStackAllowed)
                    { 
                        transaction.AddToBackStack("main");
                        // CommitAllowingStateLoss avoids the IllegalStateException that a plain
                        // Commit throws after the activity has saved its state.
                        transaction.CommitAllowingStateLoss();
                    }
                }
                catch (Java.Lang.IllegalStateException)
                {
                    transaction.CommitAllowingStateLoss();
                }

               
                // "null" is the sentinel default. The result is cached only when a last location
                // has been saved, and search results are never cached.
                if (!_isSearch &&_prefs.GetString("last_location_Latitude" , "null") != "null")
                {
                    _prefs.Edit().PutString("weather_Temp", result).Commit();
                }
                return;
            }
            // A null result falls back to the cached JSON, but only after more than three
            // non-search refreshes and only if a cache exists.
            if(_activity._refreshCount > 3)
            {
                string weatherBuffer = _prefs.GetString("weather_Temp", "null");

                if (weatherBuffer != "null")
                {
                    _activity.SetWeatherBuffer(weatherBuffer);
                }
               
            }
        }
    }
}
