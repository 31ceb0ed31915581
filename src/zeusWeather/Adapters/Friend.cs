/*
 * One row of the hourly list that FriendsAdapter shows, with every value already formatted as
 * text.
 */
namespace zeusWeather.Adapters
{
    public class Friend
    {
        public string Time { get; set; }
        public string Tempretur { get; set; }
        public string WindSpeed { get; set; }
        public string Icon { get; set; }
        public string ChanceOfRain { get; set; }
    }
}
