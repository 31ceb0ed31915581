using Xunit;

namespace zeusWeather.Tests
{
    public class HomeScreenTests : AppTest
    {
        [Fact]
        public void TodayPageShowsTheWeatherOfTheLocation()
        {
            At(London, LondonLon);
            Phone.Launch();
            Assert.Contains("London", Phone.Text("city"));
            Assert.EndsWith("°", Phone.Text("forecastday10"));
        }
    }
}
