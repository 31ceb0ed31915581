/*
 * Shapes that Newtonsoft fills from the JSON of OpenWeatherMap, WAQI and the APIXU place search.
 * Only the keys the app reads are declared. Other keys in an answer are skipped, and a missing key
 * leaves its property at the default (0 or null). Property names match the JSON keys, except
 * RainMm, which JsonProperty maps from "3h", a name C# can't use.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace zeusWeather.Openweathe
{
    // OpenWeatherMap 5 day / 3 hour forecast (/data/2.5/forecast).
    public class FiveDaysModel
    {
        /// <summary>
        /// Read from the answer, or 500 when OpenWeatherService couldn't get or read one.
        /// </summary>
        public int cod { get; set; }
        public List<WeatherData> list { get; set; }
    }

    public class WeatherData
    {
        public string dt_txt { get; set; }
        public OpenWeatherMain main { get; set; }
        public OpenWeatherWind wind { get; set; }
        /// <summary>
        /// Null for a three-hour slot whose JSON has no rain object.
        /// </summary>
        public Rain rain { get; set; }

        public class Rain
        {
            // Rain volume of the three hours, in mm.
            [JsonProperty("3h")]
            public double RainMm { get; set; }
        }
    }

    // OpenWeatherMap current weather (/data/2.5/weather).
    public class CurrentWeather
    {
        public int cod { get; set; }
        public OpenWeatherMain main { get; set; }
        public OpenWeatherWind wind { get; set; }
    }

    public class OpenWeatherMain
    {
        public double temp { get; set; }
        public int humidity { get; set; }
    }

    public class OpenWeatherWind
    {
        // metres per second (metric units)
        public double speed { get; set; }
    }

    // OpenWeatherMap UV index (/data/2.5/uvi and /data/2.5/uvi/forecast).
    public class UvOpenWeatherIndex
    {
        public DateTime date_iso { get; set; }
        public double value { get; set; }
    }

    // WAQI feed (/feed/geo:LAT;LON/).
    public class AirQuality
    {
        public string status { get; set; }
        public AirQualityData data { get; set; }
    }

    public class AirQualityData
    {
        /// <summary>
        /// A non-numeric aqi in the JSON makes deserializing fail, which the service turns into a
        /// null AirQuality.
        /// </summary>
        public int aqi { get; set; }
    }

    // APIXU location search (/v1/search.json).
    public class SearchResult
    {
        public string name { get; set; }
        public string region { get; set; }
        public string country { get; set; }
        public double lat { get; set; }
        public double lon { get; set; }
    }
}
