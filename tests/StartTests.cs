/*
 * Checks how MainActivity starts in several cases: offline with a cached forecast, with location
 * off with and without a saved place, and with an unreachable server. It also covers a forecast or
 * "No_Weather_Data" handed in through the "weatherMainActivity" intent extra. Phone.Text("city")
 * throwing InvalidOperationException is how these tests show that no forecast page was built.
 */
using System;
using System.Linq;
using Android.Content;
using Xunit;

namespace zeusWeather.Tests
{
    public class StartTests : ScreenTest
    {
        private void LaunchWith(string extra) =>
            Phone.Launch(new Intent(Phone.Application, typeof(MainActivity)).PutExtra("weatherMainActivity", extra));

        private void LocationOff()
        {
            // The keys are copied first so the loop does not enumerate the dictionary it writes
            // to.
            foreach (var p in Phone.ProvidersEnabled.Keys.ToList()) Phone.ProvidersEnabled[p] = false;
        }

        [Fact]
        public void OfflineStartShowsTheCachedForecastAndTheNoInternetDialog()
        {
            Phone.Prefs.Edit().PutString("weather_Temp", Forecast()).Commit();
            // Nothing listens at this address, so any fetch fails.
            PointAt(UnusedAddress());
            Phone.NetworkConnected = false;
            LaunchInLondon();
            Assert.Equal("United Kingdom, City of London, Greater London, London", Phone.Text("city"));
            Assert.Equal((S(Resource.String.no_internet), S(Resource.String.is_internet_open)), (Phone.AlertShown.Title, Phone.AlertShown.Message));
            Assert.Equal((S(Resource.String.buttonok), S(Resource.String.buttoncancle)), (Phone.AlertShown.ButtonText, Phone.AlertShown.NegativeButtonText));
            Phone.PressDialogButton();
            Assert.Equal(Android.Provider.Settings.ActionWifiSettings, Phone.OtherAppScreen.Action);

            // back online, and back to the app more than two hours later: it fetches anew
            Phone.NetworkConnected = true;
            ((MainActivity)Phone.Top)._LastViewTime = DateTime.Now.AddHours(-3);
            var before = Fetches;
            Phone.PressBack();
            Assert.Equal(before + 1, Fetches);
            Assert.Contains(S(Resource.String.update_weather_data), Phone.Toasts);
        }

        [Fact]
        public void StartWithLocationOffAndNoSavedPlaceAsksForLocation()
        {
            LocationOff();
            Phone.Launch();
            // Only the GPS snackbar and the no-GPS alert appear, and no forecast page.
            Assert.Equal(new[] { S(Resource.String.is_gps_open) }, Phone.Snackbars);
            Assert.Equal(S(Resource.String.no_gps), Phone.AlertShown.Title);
            Assert.Throws<InvalidOperationException>(() => Phone.Text("city"));
        }

        [Fact]
        public void StartWithLocationOffShowsTheSavedPlace()
        {
            // With no provider on, the saved coordinates are used, giving Paris.
            Phone.Prefs.Edit().PutString("last_location_Latitude", "48.87").PutString("last_location_Longitude", "2.33").Commit();
            LocationOff();
            Phone.Launch();
            Assert.Equal("France, Ile-de-France, Paris", Phone.Text("city"));
            Assert.Empty(Phone.Dialogs);
        }

        [Fact]
        public void UnreachableServerShowsNoForecastAndKeepsRunning()
        {
            PointAt(UnusedAddress());
            LaunchInLondon();
            // One fetch was tried; nothing was cached and the process did not end.
            Assert.Equal(1, Fetches);
            Assert.Throws<InvalidOperationException>(() => Phone.Text("city"));
            Assert.Null(Phone.Prefs.GetString("weather_Temp", null));
            Assert.False(Phone.ProcessEnded);
        }

        // A forecast handed in starts at today's day (GetIndexDay) and is shown without a fetch.
        [Fact]
        public void HandedForecastIsShownFromTodayWithoutFetching()
        {
            // Moving the dates one day back makes the first day yesterday; the chart starts at
            // today and holds 9 days.
            LaunchWith(Forecast(-1));
            Assert.Equal(0, Fetches);
            Phone.MovePager("viewPager", 1);
            var labels = Labels("chartView3");
            Assert.Equal(9, labels.Length);
            Assert.Equal(Day(DateTime.Today), labels[0]);
        }

        [Fact]
        public void HandedForecastWithNoDayTodayShowsNoPage()
        {
            // Twenty days back leaves no day equal to today, so no page is built and no dialog
            // opens.
            LaunchWith(Forecast(-20));
            Assert.Throws<InvalidOperationException>(() => Phone.Text("city"));
            Assert.Empty(Phone.Dialogs);
        }

        // with no saved place it fetches nothing; a fetch that fails is no refresh either
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PullToRefreshSaysRefreshedOnlyAfterAFetchThatGotTheWeather(bool savedPlaceButNoServer)
        {
            // Built before PointAt, so it comes from the working server.
            var forecast = Forecast();
            if (savedPlaceButNoServer)
            {
                Phone.Prefs.Edit().PutString("last_location_Latitude", "48.87").PutString("last_location_Longitude", "2.33").Commit();
                PointAt(UnusedAddress());
            }
            LaunchWith(forecast);
            Phone.MovePager("viewPager", 1);
            Phone.Pull("swipe_container");
            // With no saved place there is no fetch; with a saved place but no server, one fetch
            // fails. Neither case toasts Refreshed.
            Assert.Equal(savedPlaceButNoServer ? 1 : 0, Fetches);
            Assert.DoesNotContain(S(Resource.String.Refreshed), Phone.Toasts);
        }

        [Fact]
        public void HandedNoWeatherDataShowsTheNoInternetDialog()
        {
            LaunchWith("No_Weather_Data");
            Assert.Equal(S(Resource.String.no_internet), Phone.AlertShown.Title);
            // Handed in, this marker shows the no-internet dialog without trying a fetch.
            Assert.Equal(0, Fetches);
        }
    }
}
