/*
 * A saved place: its shown name and its coordinates as invariant-culture text.
 */
namespace zeusWeather.Additional_Activity
{
    public class LocationInfo
    {
        public string LocationName { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }
}
