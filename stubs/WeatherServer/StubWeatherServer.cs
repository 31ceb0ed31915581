// Stands in for the three weather web services the app calls, on 127.0.0.1: APIXU (/v1/forecast.json,
// /v1/search.json), OpenWeatherMap (/data/2.5/forecast, /weather, /uvi, /uvi/forecast) and WAQI
// (/feed/geo:LAT;LON/). Every answer is computed from the request and the clock by Weather.At;
// each service reports it with its own small bias. Bad or missing parameters get a 400.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace WeatherServer
{
    public sealed class StubWeatherServer : IDisposable
    {
        // OpenWeatherMap's bias against APIXU (which reports the weather function as it is).
        private const double OwmTempBias = 1.5, OwmWindFactor = 1.1, OwmRainFactor = 0.8, OwmUvBias = 0.6;
        private const int OwmHumidityBias = -4;

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly HttpListener _listener = new HttpListener();

        public int Port { get; }
        public string BaseAddress => "http://127.0.0.1:" + Port;

        public StubWeatherServer(int port)
        {
            Weather.Condition(1000, false); // loads the condition table now, failing here if it is missing
            Port = port != 0 ? port : FreePort();
            _listener.Prefixes.Add(BaseAddress + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            if (_listener.IsListening) _listener.Close();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            try { return ((IPEndPoint)probe.LocalEndpoint).Port; } finally { probe.Stop(); }
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; } // stopped
                var _ = Task.Run(() => Answer(context));
            }
        }

        private class HttpError : Exception { public readonly int Status; public HttpError(int status, string message) : base(message) { Status = status; } }

        private void Answer(HttpListenerContext context)
        {
            int status = 200;
            string body;
            // Errors on every path come back as cod and message, the shape OpenWeatherMap uses.
            // APIXU wraps its errors in an error object with code and message instead.
            try { body = JsonConvert.SerializeObject(Route(context.Request.Url.AbsolutePath, context.Request.QueryString, DateTime.Now)); }
            catch (HttpError e) { status = e.Status; body = JsonConvert.SerializeObject(new { cod = status, message = e.Message }); }
            catch (Exception e) { status = 500; body = JsonConvert.SerializeObject(new { cod = status, message = e.Message }); }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { } // the client went away
        }

        private object Route(string path, NameValueCollection q, DateTime now)
        {
            switch (path)
            {
                case "/v1/forecast.json": return Forecast(q, now);
                case "/v1/search.json": return Search(q);
                case "/data/2.5/forecast": return OwmFiveDays(q, now);
                case "/data/2.5/weather": return OwmCurrent(q, now);
                case "/data/2.5/uvi": return OwmUvDay(OwmLatLon(q), now.Date);
                case "/data/2.5/uvi/forecast": return OwmUvForecast(q, now);
            }
            if (path.StartsWith("/feed/geo:"))
            {
                Require(q, "token");
                var latLon = Uri.UnescapeDataString(path.Substring("/feed/geo:".Length)).TrimEnd('/').Split(';');
                if (latLon.Length != 2) throw new HttpError(400, "expected /feed/geo:LAT;LON/");
                double lat = Number(latLon[0], "lat", 90), lon = Number(latLon[1], "lon", 180);
                var place = Weather.Nearest(lat, lon);
                return new
                {
                    status = "ok",
                    data = new
                    {
                        aqi = Weather.Aqi(lat, lon, now.Date, now.Hour), idx = 1000 + Array.IndexOf(Weather.Places, place),
                        city = new { name = place.Name + ", " + place.Country, geo = new[] { place.Lat, place.Lon } },
                        time = new { s = now.ToString("yyyy-MM-dd HH:00:00", Inv) }
                    }
                };
            }
            throw new HttpError(404, "no such path: " + path);
        }

        private static string Require(NameValueCollection q, string name)
        {
            var value = q[name];
            if (string.IsNullOrWhiteSpace(value)) throw new HttpError(400, "missing parameter " + name);
            return value;
        }

        private static double Number(string text, string name, double limit)
        {
            if (!double.TryParse(text, NumberStyles.Float, Inv, out var value) || double.IsNaN(value) || Math.Abs(value) > limit)
                throw new HttpError(400, "bad " + name + ": " + text);
            return value;
        }

        private static int Count(NameValueCollection q, string name, int fallback, int max)
        {
            if (q[name] == null) return fallback;
            if (!int.TryParse(q[name], NumberStyles.Integer, Inv, out var value)) throw new HttpError(400, "bad " + name + ": " + q[name]);
            return Math.Max(1, Math.Min(max, value));
        }

        private static double F(double c) => Math.Round(c * 9 / 5 + 32, 1);
        private static double Mph(double kph) => Math.Round(kph / 1.609344, 1);
        private static double Miles(double km) => Math.Round(km / 1.609344, 1);
        private static bool Night(double hour) => hour < 6 || hour >= 19;
        private static long Unix(DateTime time) => new DateTimeOffset(time).ToUnixTimeSeconds();

        // ---- APIXU ----

        private object Forecast(NameValueCollection q, DateTime now)
        {
            Require(q, "key");
            var parts = Require(q, "q").Split(',');
            if (parts.Length != 2) throw new HttpError(400, "q must be lat,lon");
            double lat = Number(parts[0], "lat", 90), lon = Number(parts[1], "lon", 180);
            var days = Count(q, "days", 1, 10);
            var place = Weather.Nearest(lat, lon);
            var updated = now.Date.AddMinutes((int)now.TimeOfDay.TotalMinutes / 15 * 15);
            var hourNow = updated.TimeOfDay.TotalHours;
            var c = Weather.At(lat, lon, updated.Date, hourNow);
            var feels = Math.Round(c.TempC - (c.TempC < 10 ? 0.1 * c.WindKph : 0) + (c.TempC > 25 ? 0.1 * (c.Humidity - 40) : 0), 1);
            // Every time in this answer, localtime included, comes from the machine's clock
            // whatever the coordinates. APIXU reports the place's own local time and also sends
            // tz_id and localtime_epoch, which are left out here.
            return new
            {
                location = new { name = place.Name, region = place.Region, country = place.Country, lat = place.Lat, lon = place.Lon, localtime = now.ToString("yyyy-MM-dd H:mm", Inv) },
                current = new
                {
                    last_updated = updated.ToString("yyyy-MM-dd HH:mm", Inv), temp_c = c.TempC, temp_f = F(c.TempC), is_day = Night(hourNow) ? 0 : 1,
                    condition = Weather.Condition(c.Code, Night(hourNow)), wind_kph = c.WindKph, wind_mph = Mph(c.WindKph),
                    wind_dir = Weather.Compass(lon + 40 * updated.Subtract(new DateTime(2000, 1, 1)).TotalDays), precip_mm = c.PrecipMm,
                    humidity = c.Humidity, feelslike_c = feels, feelslike_f = F(feels), vis_km = c.VisKm, vis_miles = Miles(c.VisKm)
                },
                forecast = new { forecastday = Enumerable.Range(0, days).Select(d => ForecastDay(lat, lon, now.Date.AddDays(d))).ToList() }
            };
        }

        private object ForecastDay(double lat, double lon, DateTime date)
        {
            var hours = Enumerable.Range(0, 24).Select(h => Weather.At(lat, lon, date, h)).ToList();
            var wettest = hours.OrderByDescending(h => h.PrecipMm).First();
            var code = wettest.PrecipMm > 0 ? wettest.Code : hours[12].Code;
            var sun = Weather.SunriseSunset(lat, date);
            double maxT = hours.Max(h => h.TempC), minT = hours.Min(h => h.TempC), avgT = Math.Round(hours.Average(h => h.TempC), 1);
            double maxW = hours.Max(h => h.WindKph), vis = Math.Round(hours.Average(h => h.VisKm), 1);
            return new
            {
                date = date.ToString("yyyy-MM-dd", Inv),
                day = new
                {
                    maxtemp_c = maxT, maxtemp_f = F(maxT), mintemp_c = minT, mintemp_f = F(minT), avgtemp_c = avgT, avgtemp_f = F(avgT),
                    maxwind_kph = maxW, maxwind_mph = Mph(maxW), totalprecip_mm = Math.Round(hours.Sum(h => h.PrecipMm), 2),
                    avgvis_km = vis, avgvis_miles = Miles(vis), avghumidity = (int)hours.Average(h => h.Humidity),
                    condition = Weather.Condition(code, false), uv = Weather.Uv(lat, lon, date)
                },
                astro = new { sunrise = sun[0], sunset = sun[1] },
                hour = hours.Select((s, h) => new
                {
                    time = date.AddHours(h).ToString("yyyy-MM-dd HH:mm", Inv), temp_c = s.TempC, temp_f = F(s.TempC), is_day = Night(h) ? 0 : 1,
                    condition = Weather.Condition(s.Code, Night(h)), wind_kph = s.WindKph, wind_mph = Mph(s.WindKph), precip_mm = s.PrecipMm,
                    humidity = s.Humidity, will_it_rain = !s.Snow && s.PrecipMm > 0 ? 1 : 0, chance_of_rain = s.Snow ? 0 : s.Chance,
                    will_it_snow = s.Snow && s.PrecipMm > 0 ? 1 : 0, chance_of_snow = s.Snow ? s.Chance : 0, vis_km = s.VisKm, vis_miles = Miles(s.VisKm)
                }).ToList()
            };
        }

        private object Search(NameValueCollection q)
        {
            Require(q, "key");
            var name = Require(q, "q").Trim();
            return Weather.Places.Where(p => p.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select((p, i) => new { id = i + 1, name = p.Name, region = p.Region, country = p.Country, lat = p.Lat, lon = p.Lon }).ToList();
        }

        // ---- OpenWeatherMap (metric) ----

        private static double[] OwmLatLon(NameValueCollection q)
        {
            // A missing appid gives 400 here, while OpenWeatherMap answers a missing or wrong
            // appid with 401.
            Require(q, "appid");
            return new[] { Number(Require(q, "lat"), "lat", 90), Number(Require(q, "lon"), "lon", 180) };
        }

        /// <summary>
        /// main carries only temp and humidity here. OpenWeatherMap's main also has feels_like,
        /// temp_min, temp_max and pressure, and each of its entries has a weather array with the
        /// condition.
        /// </summary>
        private static object OwmMain(Sample s) => new { temp = Math.Round(s.TempC + OwmTempBias, 2), humidity = Math.Max(0, s.Humidity + OwmHumidityBias) };
        private static object OwmWind(Sample s) => new { speed = Math.Round(s.WindKph * OwmWindFactor / 3.6, 2) };

        private object OwmFiveDays(NameValueCollection q, DateTime now)
        {
            var p = OwmLatLon(q);
            var start = now.Date.AddHours(now.Hour / 3 * 3 + 3);
            var list = Enumerable.Range(0, 40).Select(i => start.AddHours(3 * i)).Select(time =>
            {
                var s = Weather.At(p[0], p[1], time.Date, time.Hour);
                var rain = Math.Round(Enumerable.Range(0, 3).Sum(h => Weather.At(p[0], p[1], time.Date, time.Hour + h).PrecipMm) * OwmRainFactor, 2);
                // dt_txt is written in the machine's local time, and start is the next 3-hour mark
                // of that time. OpenWeatherMap's dt_txt and slots are in UTC, so the two agree
                // only where local time is UTC.
                var entry = new Dictionary<string, object> { ["dt"] = Unix(time), ["main"] = OwmMain(s), ["wind"] = OwmWind(s), ["dt_txt"] = time.ToString("yyyy-MM-dd HH:mm:ss", Inv) };
                if (rain > 0) entry["rain"] = new Dictionary<string, double> { ["3h"] = rain };
                return entry;
            }).ToList();
            return new { cod = "200", cnt = list.Count, list, city = new { name = Weather.Nearest(p[0], p[1]).Name } };
        }

        private object OwmCurrent(NameValueCollection q, DateTime now)
        {
            var p = OwmLatLon(q);
            var s = Weather.At(p[0], p[1], now.Date, now.TimeOfDay.TotalHours);
            return new { coord = new { lat = p[0], lon = p[1] }, main = OwmMain(s), wind = OwmWind(s), dt = Unix(now), name = Weather.Nearest(p[0], p[1]).Name, cod = 200 };
        }

        private static object OwmUvDay(double[] p, DateTime date) => new
        {
            lat = p[0], lon = p[1], date_iso = date.ToString("yyyy-MM-dd'T'12:00:00'Z'", Inv),
            date = Unix(DateTime.SpecifyKind(date.Date.AddHours(12), DateTimeKind.Utc)), value = Math.Round(Weather.Uv(p[0], p[1], date) + OwmUvBias, 2)
        };

        private object OwmUvForecast(NameValueCollection q, DateTime now)
        {
            var p = OwmLatLon(q);
            return Enumerable.Range(1, Count(q, "cnt", 8, 8)).Select(d => OwmUvDay(p, now.Date.AddDays(d))).ToList();
        }
    }
}
