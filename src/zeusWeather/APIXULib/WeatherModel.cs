using zeusWeather.Openweathe;

namespace APIXULib
{
    public class WeatherModel
    {
        public WeatherLocation location { get; set; }
        public Current current { get; set; }
        public Forecast forecast { get; set; }

        // Not part of APIXU's answer: WeatherDataService adds the WAQI air quality here.
        public AirQuality AirQuality { get; set; }
    }

    // APIXU's "location" object. Not named Location: MainActivity imports both APIXULib and
    // Android.Locations and uses Android's Location by its short name.
    public class WeatherLocation
    {
        public string name { get; set; }
        public string region { get; set; }
        public string country { get; set; }
    }

    public class Current
    {
        public string last_updated { get; set; }
        public double temp_c { get; set; }
        public double temp_f { get; set; }
        public double feelslike_c { get; set; }
        public double feelslike_f { get; set; }
        public double wind_kph { get; set; }
        public double wind_mph { get; set; }
        public string wind_dir { get; set; }
        public int humidity { get; set; }
        public Condition condition { get; set; }
    }

    public class Condition
    {
        public string text { get; set; }
        public string icon { get; set; }
        public int code { get; set; }
    }
}
