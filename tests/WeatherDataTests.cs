/*
 * Checks the JSON that WeatherDataService builds for a coordinate pair against what each upstream
 * source returns for the same coordinates, fetched straight from Server at the paths the app
 * requests. Temperature, wind, humidity and UV are expected near the midpoint of the APIXU and
 * OpenWeatherMap values, with OpenWeatherMap wind converted from m/s to km/h first.
 * OpenWeatherMap's three-hour rain is expected to be spread over three APIXU hours. Two tests
 * point a source's base address in Phone.Prefs at a local HttpListener from Answering, which
 * returns fixed JSON, and close it in finally.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using APIXULib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace zeusWeather.Tests
{
    /// <summary>WeatherDataService's merge of APIXU, OpenWeatherMap and WAQI, against what each source says.</summary>
    public class WeatherDataTests : AppTest
    {
        /// <summary>
        /// Default coordinates for every helper below, unless a test passes its own.
        /// </summary>
        private const string Lat = "51.5074", Lon = "-0.1278";

        /// <summary>
        /// Returns the raw string, so a test can compare it with the literal "null".
        /// </summary>
        private string Fetch(string lat = Lat, string lon = Lon) =>
            WeatherDataService.GetWeatherDatafromAllSourcesInString(lat, lon, "en", Phone.Application);

        private WeatherModel Merged(string lat = Lat, string lon = Lon) => JsonConvert.DeserializeObject<WeatherModel>(Fetch(lat, lon));

        // what one source says, asked as the app asks it
        private JToken Source(string pathAndQuery, string lat = Lat, string lon = Lon) =>
            JToken.Parse(new WebClient().DownloadString(Server.BaseAddress + pathAndQuery.Replace("LAT", lat).Replace("LON", lon)));

        /// <summary>
        /// Source swaps LAT and LON in this path for the coordinates.
        /// </summary>
        private JToken Apixu(string lat = Lat, string lon = Lon) => Source("/v1/forecast.json?key=k&q=LAT,LON&days=10", lat, lon);
        /// <summary>
        /// The path picks the endpoint: weather, forecast, uvi or uvi/forecast.
        /// </summary>
        private JToken Owm(string path, string lat = Lat, string lon = Lon) => Source("/data/2.5/" + path + "?lat=LAT&lon=LON&appid=k&units=metric&cnt=8", lat, lon);

        /// <summary>
        /// Passes when merged lies within `within` of the mean: for apixu 10 and owm 12, anything
        /// from 10.9 to 11.1 passes.
        /// </summary>
        private static void Halfway(double apixu, double owm, double merged, double within = 0.1) =>
            Assert.InRange(merged, (apixu + owm) / 2 - within, (apixu + owm) / 2 + within);

        [Fact]
        public void CurrentTemperatureWindAndHumidityAreHalfwayToOpenWeatherMaps()
        {
            var merged = Merged().current;
            JToken apixu = Apixu()["current"], owm = Owm("weather");
            Halfway((double)apixu["temp_c"], (double)owm["main"]["temp"], merged.temp_c);
            Halfway((double)apixu["wind_kph"], (double)owm["wind"]["speed"] * 3.6, merged.wind_kph);
            // Humidity values are integers, so rounding of the mean is allowed for with a
            // tolerance of 1.
            Halfway((int)apixu["humidity"], (int)owm["main"]["humidity"], merged.humidity, 1);
        }

        [Fact]
        public void TheThreeHourlyHoursOfTheFiveDayForecastAreMerged()
        {
            // Keyed by each hour's time string; ToDictionary throws if two hours share a time.
            var merged = Merged().forecast.forecastday.SelectMany(d => d.hour).ToDictionary(h => h.time);
            var apixu = Apixu()["forecast"]["forecastday"].SelectMany(d => d["hour"]).ToDictionary(h => (string)h["time"]);
            var owm = Owm("forecast")["list"].ToList();
            // Forty entries is five days of three-hourly steps.
            Assert.Equal(40, owm.Count);
            foreach (var entry in owm)
            {
                // Drops the seconds from dt_txt so it matches APIXU's hour keys.
                var time = ((string)entry["dt_txt"]).Substring(0, 16);
                Halfway((double)apixu[time]["temp_c"], (double)entry["main"]["temp"], merged[time].temp_c);
                Halfway((double)apixu[time]["wind_kph"], (double)entry["wind"]["speed"] * 3.6, merged[time].wind_kph);
            }
        }

        [Fact]
        public void UvIsMergedDayByDay()
        {
            var merged = Merged().forecast.forecastday;
            var apixu = Apixu()["forecast"]["forecastday"];
            // Index 0 is today's value, so the days line up with APIXU's forecastday array, and
            // the loop runs only as far as OpenWeatherMap's list.
            var owm = new[] { Owm("uvi") }.Concat(Owm("uvi/forecast")).ToList(); // today, then the next 8 days
            for (var day = 0; day < owm.Count; day++)
                Halfway((double)apixu[day]["day"]["uv"], (double)owm[day]["value"], merged[day].day.uv, 0.051);
        }

        [Fact]
        public void OpenWeatherMapsRainIsSpreadOverItsThreeHours()
        {
            const string lat = "10"; // warm: rain, never snow
            bool HeavyRain(JToken entry) => (double?)entry["rain"]?["3h"] >= 1;
            // Tries longitudes -180, -165 … 165 until one has heavy rain in its forecast; First
            // throws if none does.
            var lon = Enumerable.Range(0, 24).Select(k => (k * 15 - 180).ToString()).First(l => Owm("forecast", lat, l)["list"].Any(HeavyRain));
            var merged = Merged(lat, lon).forecast.forecastday.SelectMany(d => d.hour).ToList();
            var apixu = Apixu(lat, lon)["forecast"]["forecastday"].SelectMany(d => d["hour"]).ToList();
            foreach (var entry in Owm("forecast", lat, lon)["list"].Where(HeavyRain))
            {
                // Hours are flattened across days, so the three hours from `at` may run into the
                // next day.
                var at = apixu.FindIndex(h => (string)h["time"] == ((string)entry["dt_txt"]).Substring(0, 16));
                var three = Enumerable.Range(at, 3).Select(i => (double)apixu[i]["precip_mm"]).ToList();
                // Example: an OWM 3h value of 4.5 against APIXU hours 0.5, 1 and 1.5 (sum 3) gives
                // a share of 0.5, so expected values are 1, 1.5 and 2.
                var share = ((double)entry["rain"]["3h"] - three.Sum()) / 3; // OpenWeatherMap measures less: each hour comes down
                for (var i = 0; i < 3; i++)
                {
                    // Example: an OWM 3h value of 1.2 against hours 0.1, 0.5 and 1.2 gives a share
                    // of -0.2, so the first hour expects max(0, -0.1) = 0.
                    var expected = System.Math.Max(0, three[i] + share); // never below none
                    Assert.InRange(merged[at + i].precip_mm, expected - 0.006, expected + 0.006);
                }
            }
        }

        [Fact]
        public void AirQualityIsKeptOnlyWhenItsStatusIsOk()
        {
            // With a normal WAQI answer, the merged aqi is the source's aqi.
            Assert.Equal((int)Source("/feed/geo:LAT;LON/?token=k")["data"]["aqi"], Merged().AirQuality.data.aqi);

            // A status other than ok, even with an aqi present.
            var waqi = Answering("{\"status\":\"error\",\"data\":{\"aqi\":42}}");
            try
            {
                Phone.Prefs.Edit().PutString("waqi_base_address", waqi.Prefixes.Single()).Commit();
                var merged = Merged();
                Assert.NotNull(merged.current);
                // The rest of the weather is still merged; only the air quality is dropped.
                Assert.Null(merged.AirQuality);
            }
            finally { waqi.Close(); }
        }

        [Fact]
        public void WithoutAForecastItStillReturns()
        {
            // APIXU answers with JSON null.
            var apixu = Answering("null"); // no forecast, while OpenWeatherMap answers
            try
            {
                Phone.Prefs.Edit().PutString("apixu_base_address", apixu.Prefixes.Single()).Commit();
                Assert.Equal("null", Fetch());
            }
            finally { apixu.Close(); }
            // With the local listener closed and Server disposed, no source answers, yet Fetch
            // still returns "null" rather than throwing.
            Server.Dispose();
            Assert.Equal("null", Fetch());
        }

        /// <summary>A server on a free 127.0.0.1 port giving this JSON to every request.</summary>
        private static HttpListener Answering(string json)
        {
            // Port 0 lets the OS choose a free port; the probe is stopped so HttpListener can bind
            // that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // Serves the same body to each request until Close makes GetContextAsync throw, which
            // the catch ends quietly.
            Task.Run(async () =>
            {
                var body = Encoding.UTF8.GetBytes(json);
                try
                {
                    while (true)
                    {
                        var context = await listener.GetContextAsync();
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch { } // closed
            });
            return listener;
        }
    }
}
