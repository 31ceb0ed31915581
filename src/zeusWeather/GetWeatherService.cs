/*
 * Fetches weather data for one latitude and longitude as a string and caches it in the app's
 * default shared preferences under "weather_Temp", where WeatherService later reads and
 * deserializes it. Execute runs RunInBackground off the UI thread, and OnPostExecute then stores
 * the result.
 */
using System;
using Java.Util;
using Android.Content;
using Android.OS;
using Android.Util;
using APIXULib;
using Exception = Java.Lang.Exception;
using Android.Preferences;
using System.Globalization;
using Firebase.Analytics;
using Android.App;
using Newtonsoft.Json;
using Java.Lang;

namespace zeusWeather
{
    public class GetWeatherService : AsyncTask<string, Java.Lang.Void, string>
    {
        readonly string _latitude, _longitude;
        public FirebaseAnalytics FirebaseAnalytics;
        readonly Context _activity;

        public GetWeatherService(string latitude, string longitude, Context activity)
        {
            _latitude = latitude;
            _longitude = longitude;
            _activity = activity;
        }



        public void UpdateMe()
        {
            RunInBackground();
        }

        protected override string RunInBackground(params string[] @params)
        {

            // The UI culture's two-letter ISO code, such as "en", is passed along with the
            // coordinates.
            string language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

            return WeatherDataService.GetWeatherDatafromAllSourcesInString(_latitude, _longitude, language, _activity);

        }



        protected override void OnPostExecute(string result)
        {


            // A null result keeps the previously cached value.
            if (result != null)
            {
                PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutString("weather_Temp", result).Commit();
            }


        }




    }
}
