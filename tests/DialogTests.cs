/*
 * Drives the app's dialogs on a phone launched at London: the day-chart dialog from the floating
 * buttons, place search and the saved-place list, the settings and notification-settings dialogs,
 * About and Share. Each test acts through Phone taps, typing, seek bars and pickers. It then
 * checks the on-screen text, the shared preferences the app writes, and the toasts and dialogs
 * left open. Saved and Search are this class's own helpers; LaunchInLondon, S, Labels and Cached
 * come from ScreenTest.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using Microcharts.Droid;
using Newtonsoft.Json;
using Xunit;
using zeusWeather.Additional_Activity;

namespace zeusWeather.Tests
{
    public class DialogTests : ScreenTest
    {
        /// <summary>
        /// Reads the searched places back from their JSON list. With the key absent, the "null"
        /// default deserializes to a null list, which is how the refused-search test shows nothing
        /// was written.
        /// </summary>
        private List<LocationInfo> Saved => JsonConvert.DeserializeObject<List<LocationInfo>>(Phone.Prefs.GetString("location_custom_list", "null"));

        /// <summary>
        /// The drawer item has to open the dialog first, since editTextLocation and buttonSearch
        /// exist only inside it.
        /// </summary>
        private void Search(string name)
        {
            Phone.PickDrawerItem("nav_menu_favourite");
            Phone.Type("editTextLocation", name);
            Phone.Tap("buttonSearch");
        }

        [Fact]
        public void DayChartDialogShowsTheDaysChartsAndCancelCloses()
        {
            LaunchInLondon();
            Phone.Tap("fabMain");
            Phone.Tap("fabAirballoon");
            Assert.EndsWith(Day(System.DateTime.Today) + ", " + Day(System.DateTime.Today, "dd"), Phone.Text("textDate"));
            // Twelve labels at two-hour steps, built unpadded: h = 0 gives "0:00" and h = 11 gives
            // "22:00".
            Assert.Equal(Enumerable.Range(0, 12).Select(h => h * 2 + ":00"), Labels("chartTemp"));
            Assert.Equal(12, Phone.Find<ChartView>("chartWindKph").Chart.Entries.Count());
            Assert.Equal(SkiaSharp.SKColors.Transparent, Phone.Find<ChartView>("chartWindKph").Chart.BackgroundColor);
            Phone.Tap("cancel");
            Assert.Empty(Phone.Dialogs);
        }

        [Fact]
        public void SearchingAPlaceSavesItOnceAndShowsItsForecast()
        {
            LaunchInLondon();
            Search("Paris");
            Assert.Empty(Phone.Dialogs);
            Phone.MovePager("viewPager", 1);
            // Page 1 of the tab pager puts the searched place on its location button, named
            // country first, while the saved entry checked below is named city first.
            Assert.Equal("France, Ile-de-France, Paris", Phone.Text("SignUpBut"));
            Assert.Equal("London", Cached.location.name); // a searched place does not replace the home forecast
            // The same place in lower case gets no toast, and the list still holds a single entry,
            // so a repeat is not stored twice; the coordinates are kept as strings.
            Search("paris");
            Assert.Empty(Phone.Toasts);
            var saved = Assert.Single(Saved);
            Assert.Equal(("Paris, Ile-de-France, France", "48.87", "2.33"), (saved.LocationName, saved.Latitude, saved.Longitude));
        }

        [Theory]
        [InlineData("  ", Resource.String.enter_location_name)]
        [InlineData("Atlantis", Resource.String.location_not_found)]
        public void SearchWithoutAMatchIsRefusedAndSavesNothing(string name, int toast)
        {
            LaunchInLondon();
            Search(name);
            // Exactly one toast, the one this row names: blank text gets enter_location_name and
            // an unmatched name gets location_not_found.
            Assert.Equal(new[] { S(toast) }, Phone.Toasts);
            Assert.Null(Saved);
            Assert.NotNull(Phone.Find<EditText>("editTextLocation")); // the dialog stays
            Assert.DoesNotContain("GetWeatherSerche", Phone.AnalyticsEvents);
        }

        [Theory]
        [InlineData("fabCake")]
        [InlineData("SignUpBut")]
        public void SavedPlaceCanBePickedAgain(string opener)
        {
            Phone.Prefs.Edit().PutString("location_custom_list", JsonConvert.SerializeObject(new[]
                { new LocationInfo { LocationName = "Paris, Ile-de-France, France", Latitude = "48.87", Longitude = "2.33" } })).Commit();
            LaunchInLondon();
            // fabCake sits in the floating-button menu, which fabMain has to expand first;
            // SignUpBut is on page 1 of the tab pager.
            if (opener == "fabCake") Phone.Tap("fabMain"); else Phone.MovePager("viewPager", 1);
            Phone.Tap(opener);
            Assert.Equal("Paris, Ile-de-France, France", ((TextView)Phone.Find<ListView>("listViewLocations").GetChildAt(0)).Text);
            Phone.TapRow("listViewLocations", 0);
            Assert.Empty(Phone.Dialogs);
            Assert.Equal("France, Ile-de-France, Paris", Phone.Text("city"));
        }

        [Fact]
        public void SettingsChangeUnitsAndClockOnTheScreens()
        {
            LaunchInLondon();
            Phone.PickDrawerItem("nav_menu_Setting");
            Phone.Tap("radioFahrenheit");
            Phone.Tap("radioMiles");
            Phone.Tap("radioT12Clock");
            Phone.Tap("buttonOk");
            Assert.Empty(Phone.Dialogs);
            // Each read defaults to true, so a key the dialog failed to write fails the check just
            // as a true value would.
            Assert.False(Phone.Prefs.GetBoolean("celsius_Settings", true) || Phone.Prefs.GetBoolean("kilometers_Settings", true) || Phone.Prefs.GetBoolean("T24Clock_Settings", true));
            // Two backs end the process (the first back only toasts), and the fresh launch builds
            // the screens again with the new settings.
            Phone.PressBack();
            Phone.PressBack();
            Phone.Launch();
            Assert.EndsWith("℉", Phone.Text("forecastday10"));
            Assert.EndsWith(S(Resource.String.Miles), Phone.Text("maxwind_kph"));
            Phone.MovePager("viewpager", 1);
            Assert.Equal("12 AM", Labels("chart_view_temp")[0]);
        }

        [Fact]
        public void NotificationSettingsSaveThresholdsBoxesAndTime()
        {
            LaunchInLondon();
            Phone.PickDrawerItem("nav_menu_Notification");
            // Seek-bar positions are mapped to stored values: high 30 stays 30°, low 35 becomes
            // -5°, so the low bar reads position minus 40, and wind 60 stays 60 km/h.
            Phone.MoveSeekBar("notificationHTempSeekBar", 30);
            Phone.MoveSeekBar("notificationLTempSeekBar", 35);
            Phone.MoveSeekBar("notificationWindPowerSeekBar", 60);
            Assert.Equal(new[] { "30°", "-5°", "60" + S(Resource.String.kilometers_hour) },
                new[] { "notificationHTempTxt", "notificationLTempTxt", "notificationWindPowerTxt" }.Select(Phone.Text));
            Assert.Equal(new[] { 30, -5, 60 }, new[] { "notification_H_Tempr", "notification_L_Tempr", "notification_Wind_Speed" }.Select(k => Phone.Prefs.GetInt(k, 0)));
            Phone.Tap("NotificationSnowCheckBox");
            Phone.Tap("NotificationVibrateCheckBox");
            Phone.Tap("NotificationEnablecheckBox");
            // Each default is the opposite of its expected value (true for the two notification_
            // keys, false for Notify_Vibrate), so the check holds only if every tap wrote its key.
            Assert.Equal(new[] { false, true, false }, new[] { "notification_Snow_State", "Notify_Vibrate", "notification_Time_State" }.Select(k => Phone.Prefs.GetBoolean(k, !k.StartsWith("Notify"))));
            Phone.Tap("TimerPickerbutton");
            var picker = Phone.Dialogs.OfType<TimePickerDialog>().Single();
            Assert.Equal((8, 0, true), (picker.Hour, picker.Minute, picker.Is24HourView));
            Phone.SetTimePicker(7, 30);
            Assert.Equal("7:30", Phone.Prefs.GetString("notification_Time", null));
            Assert.Equal("07:30", Phone.Text("TimerPickerbutton"));
        }

        [Fact]
        public void NotificationSettingsShowImperialUnitsAnd12HourTime()
        {
            Imperial12h();
            LaunchInLondon();
            Phone.PickDrawerItem("nav_menu_Notification");
            Assert.Equal(new[] { "95℉", "31℉", "50" + S(Resource.String.miles_hour), "08:00 AM" },
                new[] { "notificationHTempTxt", "notificationLTempTxt", "notificationWindPowerTxt", "TimerPickerbutton" }.Select(Phone.Text));
            Phone.MoveSeekBar("notificationHTempSeekBar", 30);
            Phone.MoveSeekBar("notificationLTempSeekBar", 30);
            Phone.MoveSeekBar("notificationWindPowerSeekBar", 100);
            // Same mappings in Fahrenheit: high 30 °C is 30 × 9/5 + 32 = 86℉; low position 30 is
            // -10 °C, and -10 × 9/5 + 32 = 14℉; wind 100 km/h is about 62 mph. The stored values
            // checked next stay metric.
            Assert.Equal(new[] { "86℉", "14℉", "62" + S(Resource.String.miles_hour) },
                new[] { "notificationHTempTxt", "notificationLTempTxt", "notificationWindPowerTxt" }.Select(Phone.Text));
            Assert.Equal(new[] { 30, -10, 100 }, new[] { "notification_H_Tempr", "notification_L_Tempr", "notification_Wind_Speed" }.Select(k => Phone.Prefs.GetInt(k, 0)));
            Phone.Tap("TimerPickerbutton");
            Assert.False(Phone.Dialogs.OfType<TimePickerDialog>().Single().Is24HourView);
            Phone.SetTimePicker(19, 5);
            Assert.Equal("07:05 PM", Phone.Text("TimerPickerbutton"));
        }

        [Fact]
        public void AboutShowsTheAppsMessage()
        {
            LaunchInLondon();
            Phone.PickDrawerItem("nav_menu_About");
            Assert.Equal(("About", S(Resource.String.About_message)), (Phone.AlertShown.Title, Phone.AlertShown.Message));
        }

        [Fact]
        public void ShareNamesTheCachedPlaceAndOkShowsItsForecast()
        {
            LaunchInLondon();
            // Location is switched off before sharing, so the place named in the message can only
            // come from the cached forecast.
            foreach (var p in Phone.ProvidersEnabled.Keys.ToList()) Phone.ProvidersEnabled[p] = false;
            Phone.PickDrawerItem("nav_menu_share");
            Assert.Equal((S(Resource.String.share_with_friend), S(Resource.String.share_title) + " United Kingdom, City of London, Greater London, London"),
                (Phone.AlertShown.Title, Phone.AlertShown.Message));
            // While the share dialog is up, the main content holds no view; the dialog's button
            // adds one child.
            Assert.Equal(0, Phone.Find<ViewGroup>("my_main_content").ChildCount);
            Phone.PressDialogButton();
            Assert.Equal(1, Phone.Find<ViewGroup>("my_main_content").ChildCount);
        }
    }
}
