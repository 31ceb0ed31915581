// Stands in for the weather itself behind APIXU, OpenWeatherMap and WAQI: one small deterministic
// weather function of latitude, longitude, date and hour, APIXU's condition table
// (apixu-conditions.tsv) and a small table of real places.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WeatherServer
{
    /// <summary>
    /// At computes a Sample from latitude, longitude, date and hour. Uv and Aqi both take their
    /// values from At's output, and Condition looks codes up in a table read once, at type
    /// initialisation, from apixu-conditions.tsv beside the assembly. So identical inputs give
    /// identical weather, unlike the live APIXU, OpenWeatherMap and WAQI services, which report
    /// observed and forecast conditions.
    /// </summary>
    public class Sample
    {
        public double TempC, WindKph, PrecipMm, VisKm, Wetness;
        public int Humidity, Chance, Code;
        public bool Snow;
    }

    public static class Weather
    {
        public static readonly (string Name, string Region, string Country, double Lat, double Lon)[] Places =
        {
            ("London", "City of London, Greater London", "United Kingdom", 51.52, -0.11),
            ("Paris", "Ile-de-France", "France", 48.87, 2.33),
            ("Reykjavik", "Capital Region", "Iceland", 64.15, -21.95),
            ("Moscow", "Moscow City", "Russia", 55.75, 37.62),
            ("Tel Aviv-Yafo", "Tel Aviv", "Israel", 32.07, 34.76),
            ("Jerusalem", "Jerusalem", "Israel", 31.78, 35.23),
            ("Cairo", "Al Qahirah", "Egypt", 30.05, 31.25),
            ("New York", "New York", "United States of America", 40.71, -74.01),
            ("Rio De Janeiro", "Rio de Janeiro", "Brazil", -22.90, -43.23),
            ("Tokyo", "Tokyo", "Japan", 35.69, 139.69),
            ("Sydney", "New South Wales", "Australia", -33.88, 151.22)
        };

        private static readonly Dictionary<int, string[]> Conditions = LoadConditions();

        // Temperature, wind, humidity, rain or snow and visibility at a place and (fractional) hour of a day.
        public static Sample At(double lat, double lon, DateTime date, double hour)
        {
            var t = (date.Date - new DateTime(2000, 1, 1)).TotalDays + hour / 24;
            var w = 0.6 * Math.Sin(t * 0.9 + lon * 0.05) + 0.4 * Math.Sin(t * 2.3 + lat * 0.07 + 1);
            var season = -Math.Cos(2 * Math.PI * (date.DayOfYear - 15) / 365.25) * Math.Sign(lat) * Math.Min(Math.Abs(lat), 60) / 8;
            var diurnal = -Math.Cos(2 * Math.PI * (hour - 3) / 24);
            var s = new Sample { Wetness = w };
            s.TempC = Math.Round(29 - 0.5 * Math.Max(0, Math.Abs(lat) - 15) + season + 3.5 * diurnal + 3 * Math.Sin(t * 0.45 + lon * 0.1) - 2 * Math.Max(w, 0), 1);
            s.WindKph = Math.Round(7 + Math.Abs(lat) / 8 + 4 * (1 + Math.Sin(t * 0.8 + lat * 0.1)) + 3 * Math.Max(diurnal, 0), 1);
            s.Humidity = Clamp((int)Math.Round(68 + 25 * w - 10 * diurnal), 15, 100);
            s.Chance = Clamp((int)Math.Round((w + 0.25) * 100), 0, 100);
            s.PrecipMm = w > 0.35 ? Math.Round((w - 0.35) * 3, 2) : 0;
            s.Snow = s.TempC < 1;
            s.VisKm = s.PrecipMm > 0 ? Math.Round(Math.Max(2, 10 - 3 * s.PrecipMm), 1) : s.Humidity > 92 ? 5 : 10;
            if (s.PrecipMm > 0)
                s.Code = s.PrecipMm < 0.5 ? (s.Snow ? 1213 : 1183) : s.PrecipMm < 1.2 ? (s.Snow ? 1219 : 1189) : (s.Snow ? 1225 : 1195);
            else
                s.Code = s.VisKm < 10 ? 1030 : w > 0.15 ? 1009 : w > -0.15 ? 1006 : w > -0.45 ? 1003 : 1000;
            return s;
        }

        private static double Declination(DateTime date)
        {
            return 23.44 * Math.Sin(2 * Math.PI * (date.DayOfYear - 81) / 365.25);
        }

        // Noon UV index, lower under clouds.
        public static double Uv(double lat, double lon, DateTime date)
        {
            var cos = Math.Cos((lat - Declination(date)) * Math.PI / 180);
            var cloud = Math.Max(0, Math.Min(1, At(lat, lon, date, 12).Wetness + 0.5));
            return Math.Round(Math.Max(0, 12 * cos * cos * (1 - 0.5 * cloud)), 1);
        }

        // Sunrise and sunset in APIXU's "06:12 AM" form (solar noon taken as 12:30).
        public static string[] SunriseSunset(double lat, DateTime date)
        {
            var cosH = -Math.Tan(lat * Math.PI / 180) * Math.Tan(Declination(date) * Math.PI / 180);
            var halfDay = Math.Acos(Math.Max(-1, Math.Min(1, cosH))) * 180 / Math.PI / 15;
            return new[] { 12.5 - halfDay, 12.5 + halfDay }
                .Select(h => date.Date.AddMinutes(Math.Round(Math.Max(0, Math.Min(23.98, h)) * 60)).ToString("hh:mm tt", CultureInfo.InvariantCulture))
                .ToArray();
        }

        // Air quality index (WAQI): worse in still air, better in rain.
        public static int Aqi(double lat, double lon, DateTime date, double hour)
        {
            var s = At(lat, lon, date, hour);
            return Clamp((int)Math.Round(90 - 2 * s.WindKph - 30 * Math.Max(s.Wetness, 0) + 25 * Math.Sin(lat + lon)), 5, 300);
        }

        // APIXU's condition object: text and icon by day (6-18 h) or by night.
        public static object Condition(int code, bool night)
        {
            var row = Conditions[code];
            return new { text = night ? row[1] : row[0], icon = "//cdn.apixu.com/weather/64x64/" + (night ? "night" : "day") + "/" + row[2] + ".png", code };
        }

        /// <summary>
        /// Any coordinates resolve to whichever of the eleven Places lies at the smallest
        /// great-circle angle, so every lookup names one of these cities. The live APIXU matches
        /// against its own far larger location database.
        /// </summary>
        public static (string Name, string Region, string Country, double Lat, double Lon) Nearest(double lat, double lon)
        {
            return Places.OrderBy(p => Distance(lat, lon, p.Lat, p.Lon)).First();
        }

        private static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double r(double d) => d * Math.PI / 180;
            var c = Math.Sin(r(lat1)) * Math.Sin(r(lat2)) + Math.Cos(r(lat1)) * Math.Cos(r(lat2)) * Math.Cos(r(lon1 - lon2));
            return Math.Acos(Math.Max(-1, Math.Min(1, c)));
        }

        public static string Compass(double degrees)
        {
            var names = new[] { "N", "NNE", "NE", "ENE", "E", "ESE", "SE", "SSE", "S", "SSW", "SW", "WSW", "W", "WNW", "NW", "NNW" };
            return names[(int)Math.Round(((degrees % 360 + 360) % 360) / 22.5) % 16];
        }

        private static int Clamp(int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        private static Dictionary<int, string[]> LoadConditions()
        {
            var assembly = typeof(Weather).Assembly;
            var folders = new[] { Path.GetDirectoryName(assembly.Location), Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath), AppDomain.CurrentDomain.BaseDirectory };
            var file = folders.Select(f => Path.Combine(f ?? "", "apixu-conditions.tsv")).FirstOrDefault(File.Exists)
                       ?? throw new FileNotFoundException("apixu-conditions.tsv not found beside " + assembly.Location);
            return File.ReadAllLines(file).Skip(1).Select(l => l.Split('\t')).Where(c => c.Length >= 4)
                .ToDictionary(c => int.Parse(c[0], CultureInfo.InvariantCulture), c => new[] { c[1], c[2], c[3] });
        }
    }
}
