/*
 * Each public method builds a request address from a base address, a service path and query
 * parameters, then hands it to GetAsync. GetAsync sends one GET on a shared HttpClient and
 * deserializes the body into the requested type. Base addresses are read from the default
 * preferences on every call, so a changed setting applies to the next request. API keys and the
 * WAQI token come from string resources, and every inserted value passes through Escape.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Preferences;
using APIXULib;
using Newtonsoft.Json;

namespace zeusWeather.Openweathe
{
    // Fetches the weather from APIXU, OpenWeatherMap (metric units) and WAQI.
    // No method throws: a failed call gives null, an empty list for a search, or a model whose cod is 500.
    public class OpenWeatherService
    {
        /// <summary>
        /// Preference keys whose value, when set and not blank, replaces the matching default host,
        /// for example with a local test server.
        /// </summary>
        public const string ApixuBaseAddressKey = "apixu_base_address";
        public const string OpenWeatherMapBaseAddressKey = "openweathermap_base_address";
        public const string WaqiBaseAddressKey = "waqi_base_address";

        public const string ApixuDefaultBaseAddress = "https://api.apixu.com";
        public const string OpenWeatherMapDefaultBaseAddress = "https://api.openweathermap.org";
        public const string WaqiDefaultBaseAddress = "https://api.waqi.info";

        private const int FailedCod = 500;
        private const int UvForecastDays = 8;

        /// <summary>
        /// One static client serves every instance; a request that runs past 30 seconds is
        /// cancelled, and GetAsync turns that into null.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private readonly Context _context;

        public OpenWeatherService(Context context)
        {
            _context = context;
        }

        public async Task<WeatherModel> GetWeatherDataByLatLong(string lat, string lon, Days days, string lang)
        {
            // Example: lat "51.5", lon "-0.12", Days.Ten and lang "de" give
            // BASE/v1/forecast.json?key=K&q=51.5,-0.12&days=10&lang=de. Each coordinate is escaped
            // on its own, so the comma between them stays literal.
            return await GetAsync<WeatherModel>(() => ApixuAddress("/v1/forecast.json") + "&q=" + Escape(lat) + "," + Escape(lon)
                                                      + "&days=" + (int)days + Language(lang)).ConfigureAwait(false);
        }

        public async Task<List<SearchResult>> SearchByName(string name, string lang)
        {
            var result = await GetAsync<List<SearchResult>>(() => ApixuAddress("/v1/search.json") + "&q=" + Escape(name) + Language(lang)).ConfigureAwait(false);
            return result ?? new List<SearchResult>();
        }

        public async Task<FiveDaysModel> GetWeatherDataByLatLongFive(string lat, string lon, string lang)
        {
            var result = await GetAsync<FiveDaysModel>(() => OpenWeatherMapAddress("/data/2.5/forecast", lat, lon) + "&units=metric" + Language(lang)).ConfigureAwait(false);
            return result ?? new FiveDaysModel { cod = FailedCod };
        }

        public async Task<CurrentWeather> GetWeatherDataByLatLongCurrent(string lat, string lon, string lang)
        {
            var result = await GetAsync<CurrentWeather>(() => OpenWeatherMapAddress("/data/2.5/weather", lat, lon) + "&units=metric" + Language(lang)).ConfigureAwait(false);
            return result ?? new CurrentWeather { cod = FailedCod };
        }

        public async Task<UvOpenWeatherIndex> GetWeatherDataByLatLongUv(string lat, string lon, string lang)
        {
            return await GetAsync<UvOpenWeatherIndex>(() => OpenWeatherMapAddress("/data/2.5/uvi", lat, lon)).ConfigureAwait(false);
        }

        public async Task<List<UvOpenWeatherIndex>> GetWeatherDataByLatLongUvList(string lat, string lon, string lang)
        {
            return await GetAsync<List<UvOpenWeatherIndex>>(() => OpenWeatherMapAddress("/data/2.5/uvi/forecast", lat, lon) + "&cnt=" + UvForecastDays).ConfigureAwait(false);
        }

        public async Task<AirQuality> GetAirQuality(string lat, string lon, string lang)
        {
            // WAQI takes the point in the path as geo:LAT;LON, with the token in the query. Only
            // the values are escaped, so the colon and semicolon stay as written.
            return await GetAsync<AirQuality>(() => BaseAddress(WaqiBaseAddressKey, WaqiDefaultBaseAddress) + "/feed/geo:" + Escape(lat) + ";" + Escape(lon)
                                                    + "/?token=" + Escape(_context.GetString(Resource.String.waqi_token))).ConfigureAwait(false);
        }

        private string ApixuAddress(string path)
        {
            // The address already holds ?key=, so callers append their own parameters with &.
            return BaseAddress(ApixuBaseAddressKey, ApixuDefaultBaseAddress) + path + "?key=" + Escape(_context.GetString(Resource.String.apixu_key));
        }

        private string OpenWeatherMapAddress(string path, string lat, string lon)
        {
            return BaseAddress(OpenWeatherMapBaseAddressKey, OpenWeatherMapDefaultBaseAddress) + path + "?lat=" + Escape(lat) + "&lon=" + Escape(lon)
                   + "&appid=" + Escape(_context.GetString(Resource.String.openweathermap_key));
        }

        /// <summary>
        /// A missing key and a blank stored value both fall back to the default. Trimming spaces
        /// and trailing slashes lets the path, which starts with /, join cleanly: "HOST/ " plus
        /// "/v1/search.json" gives HOST/v1/search.json.
        /// </summary>
        private string BaseAddress(string key, string defaultAddress)
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(_context);
            var address = prefs.GetString(key, defaultAddress);
            if (string.IsNullOrWhiteSpace(address))
            {
                address = defaultAddress;
            }
            return address.Trim().TrimEnd('/');
        }

        private static string Language(string lang)
        {
            // A null or empty lang sends no lang parameter at all.
            return string.IsNullOrEmpty(lang) ? "" : "&lang=" + Escape(lang);
        }

        private static string Escape(string value)
        {
            // Null becomes an empty value instead of an exception, and reserved characters are
            // percent-encoded, so "New York" goes out as New%20York.
            return Uri.EscapeDataString(value ?? "");
        }

        // The address is built inside the try: reading the settings or resources may fail too.
        private static async Task<T> GetAsync<T>(Func<string> address) where T : class
        {
            try
            {
                using (var response = await Client.GetAsync(address()).ConfigureAwait(false))
                {
                    // A non-success status gives null without reading the body.
                    if (!response.IsSuccessStatusCode)
                    {
                        return null;
                    }
                    var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // A body that is the text null also gives null here.
                    return JsonConvert.DeserializeObject<T>(json);
                }
            }
            catch (Exception)
            {
                // Every failure ends here as the same null, whether it comes from building the
                // address, the network, a timeout or bad JSON, so callers can't tell the causes
                // apart.
                return null;
            }
        }
    }
}
