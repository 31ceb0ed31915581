/*
 * Two plain data holders for a location record. Neither has any behaviour: coordinates are
 * doubles, in_eu is a boolean, and every other member is a string. The lower-case and snake_case
 * property names match JSON keys one for one, so Newtonsoft.Json, which this file imports, can
 * fill them by name.
 */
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
    public class CountrySymbole
    {
        public string city { get; set; }
        public string country { get; set; }
        public string countryCode { get; set; }
        public string isp { get; set; }
        public double lat { get; set; }
        public double lon { get; set; }
        public string org { get; set; }
        public string query { get; set; }
        public string region { get; set; }
        public string regionName { get; set; }
        public string status { get; set; }
        public string timezone { get; set; }
        public string zip { get; set; }
    }
    /// <summary>
    /// Holds the same kind of location record as CountrySymbole in a different layout. It separates
    /// the country code from the country name and adds calling code, currency, languages and a UTC
    /// offset, which is kept as text.
    /// </summary>
    public class CountrySymboleEx
    {
        public string ip { get; set; }
        public string city { get; set; }
        public string region { get; set; }
        public string region_code { get; set; }
        public string country { get; set; }
        public string country_name { get; set; }
        public string continent_code { get; set; }
        /// <summary>
        /// This is the only boolean in either class, and it stays false unless something sets it.
        /// </summary>
        public bool in_eu { get; set; }
        public string postal { get; set; }

        public double latitude { get; set; }

        public double longitude { get; set; }
        public string timezone { get; set; }
        public string utc_offset { get; set; }
        public string country_calling_code { get; set; }
        public string currency { get; set; }
        public string languages { get; set; }
        public string asn { get; set; }
        public string org { get; set; }

    }
}
