/*
 * Holds one day of an APIXU forecast as Newtonsoft fills it from JSON. Property names match the
 * service's snake_case keys, so a renamed property is silently left at its default. Forecastday
 * groups the date with a Day summary, the Astro sun times and the Hour entries. Day and Hour reuse
 * the Condition class from WeatherModel.cs, as Current does.
 */
using System.Collections.Generic;

namespace APIXULib
{
    public class Forecastday
    {
        public string date { get; set; }
        public Day day { get; set; }
        public Astro astro { get; set; }
        /// <summary>
        /// Null, not empty, when the JSON has no hour key; each entry's time stays the service's
        /// text.
        /// </summary>
        public List<Hour> hour { get; set; }
    }

    public class Day
    {
        public double maxtemp_c { get; set; }
        public double maxtemp_f { get; set; }
        public double mintemp_c { get; set; }
        public double mintemp_f { get; set; }
        public double avgtemp_c { get; set; }
        public double avgtemp_f { get; set; }
        public double maxwind_kph { get; set; }
        public double maxwind_mph { get; set; }
        public double totalprecip_mm { get; set; }
        public double avgvis_km { get; set; }
        public double avgvis_miles { get; set; }
        public double uv { get; set; }
        public Condition condition { get; set; }
    }

    public class Astro
    {
        public string sunrise { get; set; }
        public string sunset { get; set; }
    }

    public class Hour
    {
        public string time { get; set; }
        public double temp_c { get; set; }
        public double temp_f { get; set; }
        public double wind_kph { get; set; }
        public double wind_mph { get; set; }
        public double precip_mm { get; set; }
        public int humidity { get; set; }
        public int chance_of_rain { get; set; }
        public int chance_of_snow { get; set; }
        public int will_it_rain { get; set; }
        public int will_it_snow { get; set; }
        public double vis_km { get; set; }
        public double vis_miles { get; set; }
        public Condition condition { get; set; }
    }
}
