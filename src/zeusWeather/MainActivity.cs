/*
 * Main launcher screen of a weather app. On create it picks a weather source: JSON passed in the
 * launching intent, cached JSON stored in shared preferences under "weather_Temp", or a location
 * fix whose coordinates go to GetWeather. SetWeatherBuffer displays that data by trimming the
 * forecast to start at today and swapping in a tabbed fragment. Coordinates are stored as
 * invariant-culture strings under the last_location_Latitude and last_location_Longitude keys,
 * with the literal "null" meaning absent, and the startup paths, GetLocation, OnResume and
 * OnLocationChanged all read and write them. OnResume subscribes to location updates and OnPause
 * removes them and stamps _LastViewTime, which StartAfterBack uses to refresh after more than two
 * hours away. Dialogs handle missing network, disabled location, server notifications and an
 * interstitial ad, and OnCreate also sets up analytics and crash reporting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Graphics;
using Android.Locations;
using System.Device.Location;
using Newtonsoft.Json;
using System.Timers;
using zeusWeather.Additional_Activity;
using Android.Preferences;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Net;
using Android.Content.Res;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using static Android.Provider.Settings;
using zeusWeather.Tabs;
using APIXULib;
using Android.Gms.Ads;
using AlertDialog = Android.App.AlertDialog;

namespace zeusWeather
{
    /// <summary>
    /// SingleTop reuses an instance already on top of the stack instead of creating another, so the
    /// intent-extra checks in OnCreate run only when a new instance is created.
    /// </summary>
    [Activity(Label = "@string/ApplicationName", MainLauncher = true, Icon = "@drawable/xs", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class MainActivity : AppCompatActivity, ILocationListener
    {
        /// <summary>
        /// Deserialized weather whose forecastday list is trimmed to begin at today's entry, both
        /// by SetWeatherBuffer and by the notification dialog's OK button.
        /// </summary>
        public WeatherModel GlobaleWeatherModel = new WeatherModel();
        /// <summary>
        /// One-shot latch: Show_Dialog_Internet shows only while this is true and then clears it.
        /// Show_Dialog_Gps also clears it, so the internet dialog is suppressed after the GPS
        /// dialog has appeared. OnLocationChanged returns early while offline only as long as this
        /// is still true.
        /// </summary>
        public bool OneTimeInternetDialog = true;
        public LocationManager LocationManager;
        public DrawerLayout DrawerLayout;
        /// <summary>
        /// Starts as "en" and is replaced in OnCreate with the two-letter ISO code of the UI
        /// culture; it is passed to DialogSignUp.
        /// </summary>
        public string _androidLanguage = "en";
        /// <summary>
        /// Loop condition for the background task started by LocationWorker. It is cleared by that
        /// loop after it shows its dialog, or by OnResume once the provider is enabled.
        /// </summary>
        private bool _runLocationSearch = true;
        private string _provider;
        public bool LoadJustOneTime = true;
        private ConnectivityManager _connectivityManager;
        private NetworkInfo _networkInfo;
        /// <summary>
        /// Request code passed to RequestPermissions for the location permission request.
        /// </summary>
        const int RequestLocationId = 0;
        /// <summary>
        /// Set by OnResume when the user returns from settings with the provider still disabled;
        /// the LocationWorker loop polls it.
        /// </summary>
        private bool _userHasNotRunGps = false;
        /// <summary>
        /// Marks that the user was sent to location settings or asked for permission, so the next
        /// OnResume re-checks the provider and tries to read a location.
        /// </summary>
        private bool _appAskForGps = false;
        /// <summary>
        /// Filled from preferences; holds the string "null" when nothing has been stored yet.
        /// </summary>
        private string _lastLocationLatitude;
        private string _lastLocationLongitude;
        /// <summary>
        /// Starts at construction time and is restamped in OnPause, so the first OnResume after
        /// OnCreate is within the two-hour window and StartAfterBack does nothing then.
        /// </summary>
        public DateTime _LastViewTime = DateTime.Now;
        /// <summary>
        /// When both of these are non-null, OnLocationChanged starts a new fetch only if the new
        /// fix is more than 1000 m from them.
        /// </summary>
        public string LastLocationLatitudeGetWeather;
        public string LastLocationLongitudeGetWeather;
        public int _refreshCount;
        /// <summary>
        /// Coarse and fine location are requested together in a single permission prompt.
        /// </summary>
        readonly string[] _permissionsLocation =
        {
          Android.Manifest.Permission.AccessCoarseLocation,
          Android.Manifest.Permission.AccessFineLocation
        };
        public Task[] animationTaskListHumAir = new Task[10];
        public Task[] animationTaskListRain = new Task[10];
        /// <summary>
        /// True for 2000 ms after a first back press; a second press inside that window exits.
        /// </summary>
        private bool _doubleBackToExitPressedOnce;
        public Firebase.Analytics.FirebaseAnalytics FirebaseAnalytics;

        /// <summary>
        /// Read by AdListener.OnAdLoaded: when true, a freshly loaded interstitial immediately
        /// opens the User_help_pay dialog.
        /// </summary>
        public bool HasShowAds = false;
        public InterstitialAd MInterstitialAd;

        /// <summary>
        /// Sets up the drawer, toolbar, crash reporting and analytics, then chooses the first
        /// weather data to show. After that it handles a pushed notification, starts the background
        /// service on older Android versions, and begins loading the interstitial ad.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.drawer);
            DrawerLayout = FindViewById<DrawerLayout>(Resource.Id.my_drawer_layout);
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            // Binds the toolbar's navigation icon to the drawer; the two string resources serve as
            // the open and close accessibility descriptions.
            var toggle = new Android.Support.V7.App.ActionBarDrawerToggle(this, DrawerLayout, toolbar, Resource.String.abc_action_bar_up_description, Resource.String.abc_action_mode_done);
            //An event to open and close the navigation menu
            var prefs = PreferenceManager.GetDefaultSharedPreferences(this);

            // Crashlytics is initialized before HandleManagedExceptions so that managed .NET
            // exceptions are routed to it.
            Fabric.Fabric.With(this, new Crashlytics.Crashlytics());
            Crashlytics.Crashlytics.HandleManagedExceptions();

            // Null-conditional, so a layout without the drawer skips the listener; SyncState then
            // matches the toolbar icon to the drawer's current state.
            DrawerLayout?.SetDrawerListener(toggle);

            toggle.SyncState();

            FirebaseAnalytics = Firebase.Analytics.FirebaseAnalytics.GetInstance(this);

            using (var prefs1 = PreferenceManager.GetDefaultSharedPreferences(this))
            {
                // A missing extra becomes the literal "null", so one string comparison covers both
                // an absent extra and the sentinel value.
                var mainDataResult = Intent.GetStringExtra("weatherMainActivity") ?? "null";
                // Three cases: real JSON is rendered, "No_Weather_Data" opens the internet dialog,
                // and anything else tries a live location. If GetLocation returns false, the
                // stored coordinates are used instead.
                if (mainDataResult != "null" && mainDataResult != "No_Weather_Data")
                {
                    SetWeatherBuffer(mainDataResult);
                }
                else if (mainDataResult == "No_Weather_Data")
                {
                    Show_Dialog_Internet();
                }
                else if (!GetLocation())
                {
                    // These are the invariant strings saved by earlier fixes; they go to
                    // GetWeather without reformatting.
                    _lastLocationLatitude = prefs.GetString("last_location_Latitude", "null");
                    _lastLocationLongitude = prefs.GetString("last_location_Longitude", "null");
                    if (_lastLocationLatitude != "null" && _lastLocationLongitude != "null")
                    {
                        var getweather = new GetWeather(this, _lastLocationLatitude, _lastLocationLongitude, false);
                        getweather.Execute("");
                    }
                }

                Window.AddFlags(WindowManagerFlags.Fullscreen);
                // Captured after the weather branch above, so a DialogSignUp opened during that
                // branch still receives the default "en".
                _androidLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

                // ActiveNetworkInfo is null when no network is active, and the null check below
                // treats that as offline.
                _connectivityManager = (ConnectivityManager)GetSystemService(Context.ConnectivityService);
                _networkInfo = _connectivityManager.ActiveNetworkInfo;

                var weathertemp = prefs1.GetString("weather_Temp", "null");


                // This check runs after the intent branch. When offline, the cached JSON is
                // rendered even if intent JSON was already shown, and the internet dialog follows.
                if (_networkInfo == null || !_networkInfo.IsConnected)
                {
                    if (weathertemp != "null")
                        SetWeatherBuffer(weathertemp);
                    Show_Dialog_Internet();
                }

            }
            // The extra carries a NotificationMessage serialized as JSON; when it is present, the
            // dialog is shown and the weather is refetched.
            var notification = Intent.Extras?.GetString("notification");//check shoud show notification
            if (notification!=null)//shoud show notification
            {
                ShowNotificationMessage(JsonConvert.DeserializeObject<NotificationMessage>(notification));
                // The fetch only runs when the network check above found a connection, and it uses
                // the stored coordinates rather than a fresh fix.
                if(_networkInfo!=null && _networkInfo.IsConnected)
                {
                    using (var prefs2 = PreferenceManager.GetDefaultSharedPreferences(this))
                    {
                        _lastLocationLatitude = prefs2.GetString("last_location_Latitude", "null");
                        _lastLocationLongitude = prefs2.GetString("last_location_Longitude", "null");
                    }
                    if (_lastLocationLatitude != "null" && _lastLocationLongitude != "null")
                    {
                        var getweather = new GetWeather(this, _lastLocationLatitude, _lastLocationLongitude, false);
                        getweather.Execute("");
                    }
                }
            }
            // The service starts only below Android O and only when CheckWhetherServiceIsRunning
            // finds no service named WeatherService; any exception here is swallowed.
            try
            {
                //in Android O has problem with service
                if(Build.VERSION.SdkInt< BuildVersionCodes.O && !CheckWhetherServiceIsRunning())
                {
                    StartService(new Intent(this,typeof(WeatherService)));
                }
            }
            catch
            {
            }

            // The ad starts loading at creation. Once it has loaded, OnBackPressed can show it,
            // and AdListener may show the help dialog if HasShowAds is set.
            MInterstitialAd = new InterstitialAd(this);
            MInterstitialAd.AdUnitId = GetString(Resource.String.addAPPId);
            AdListener ad = new AdListener(this);
            MInterstitialAd.AdListener = ad;
            var adRequest = new AdRequest.Builder().Build();
            MInterstitialAd.LoadAd(adRequest);
        }

        /// <summary>
        /// Shows a server-sent message in a custom-styled dialog. Its OK button logs a
        /// "UserNotification" analytics event and reloads the cached weather into
        /// GlobaleWeatherModel.
        /// </summary>
        public void ShowNotificationMessage(NotificationMessage message)//notification from the server
        {
            var builderNotification = new AlertDialog.Builder(this, Resource.Style.AlertDialogCustom);
            AlertDialog alertNotification = builderNotification.Create();
            alertNotification.SetTitle(message.MessageHeder);
            alertNotification.SetMessage(message.MessageText);
            alertNotification.SetIcon(message.Icon);
            alertNotification.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;
            alertNotification.Window.SetBackgroundDrawableResource(Resource.Drawable.ic_location);
            alertNotification.SetButton(Resources.GetString(Resource.String.buttonok), (c, ev) =>
            {

                    var parms = new Bundle();
                    // ItemId is the click time, formatted as day-month-year with a 24-hour hour
                    // that has no leading zero, using the invariant culture.
                    parms.PutString(Firebase.Analytics.FirebaseAnalytics.Param.ItemId, DateTime.Now.ToString("dd-MM-yyyy H:mm:ss", CultureInfo.InvariantCulture));
                    parms.PutString(Firebase.Analytics.FirebaseAnalytics.Param.ItemName, message.MessageHeder);
                    parms.PutString(Firebase.Analytics.FirebaseAnalytics.Param.ContentType, "UserNotification");
                    FirebaseAnalytics.LogEvent("UserNotification", parms);


                // Unlike SetWeatherBuffer, this path only replaces the model field and builds no
                // fragment.
                var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
                var weatherBuffer = prefs.GetString("weather_Temp", "null");
                if (weatherBuffer != "null")
                {
                    GlobaleWeatherModel = JsonConvert.DeserializeObject<WeatherModel>(weatherBuffer);
                    var indexDay = GetIndexDay(GlobaleWeatherModel.forecast.forecastday);
                    // -1 means no forecast entry has today's date; the field keeps the untrimmed
                    // model in that case.
                    if (indexDay == -1)
                    {
                        return;
                    }
                    GlobaleWeatherModel.forecast.forecastday.RemoveRange(0, indexDay);

                }


            }
            );
            alertNotification.Show();
        }

        /// <summary>
        /// Starts a task that spins while _runLocationSearch is true, waiting for OnResume to set
        /// _userHasNotRunGps. It then shows DialogSignUp once and clears the three flags, which
        /// ends the loop.
        /// </summary>
        public void LocationWorker()
        {
            new Task(() =>
            {
                while (_runLocationSearch)
                {
                    if (_userHasNotRunGps)
                    {
                        var fm = SupportFragmentManager.BeginTransaction();
                        var dialog = new DialogSignUp(this, _androidLanguage);
                        dialog.Show(fm, "dialog fragment");
                        _runLocationSearch = false;
                        _appAskForGps = false;
                        _userHasNotRunGps = false;
                    }
                }
            }).Start();
        }

        /// <summary>
        /// Returns true only when a last-known fix from the network or passive provider was found,
        /// saved and handed to GetWeather. It returns false when the provider is disabled, when no
        /// fix is cached, or when permission is missing; in the permission case it requests
        /// permission on Android M and later.
        /// </summary>
        public bool GetLocation()
        {
            LocationManager = (LocationManager)GetSystemService(Context.LocationService);
            // enabledOnly is false, so a disabled provider can still be returned, which is what
            // the enabled check below relies on.
            _provider = LocationManager.GetBestProvider(new Criteria() { Accuracy = Accuracy.Coarse }, false);
            // With the provider disabled and no stored coordinates, the user gets a snackbar and
            // the GPS dialog. With stored coordinates, the method returns false so the caller can
            // use them. A null provider skips this branch entirely.
            if (_provider != null && !LocationManager.IsProviderEnabled(_provider))
            {
                var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
                var lastLocationLatitude = prefs.GetString("last_location_Latitude", "null");
                var lastLocationLongitude = prefs.GetString("last_location_Longitude", "null");
                if (lastLocationLatitude == "null" && lastLocationLongitude == "null")
                {
                    Snackbar.Make(DrawerLayout, Resources.GetString(Resource.String.is_gps_open), Snackbar.LengthLong).Show();
                    Show_Dialog_Gps();
                }
                else
                    return false;
            }
            else
            {
                try
                {
                    // The network provider is tried first and the passive provider second; GPS is
                    // not consulted here.
                    if (LocationManager.IsProviderEnabled(LocationManager.NetworkProvider) && LocationManager.GetLastKnownLocation(LocationManager.NetworkProvider) != null)
                    {
                        var location = LocationManager.GetLastKnownLocation(LocationManager.NetworkProvider);
                        var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
                        // Full precision is saved, but the request is rounded to four decimals,
                        // for example 31.771959 becomes "31.7720".
                        prefs.Edit().PutString("last_location_Latitude", location.Latitude.ToString(CultureInfo.InvariantCulture)).Commit();
                        prefs.Edit().PutString("last_location_Longitude", location.Longitude.ToString(CultureInfo.InvariantCulture)).Commit();
                        var getweather = new GetWeather(this, location.Latitude.ToString("0.0000", CultureInfo.InvariantCulture), location.Longitude.ToString("0.0000", CultureInfo.InvariantCulture), false);
                        getweather.Execute("");
                        return true;
                    }
                    else if (LocationManager.IsProviderEnabled(LocationManager.PassiveProvider) && LocationManager.GetLastKnownLocation(LocationManager.PassiveProvider) != null)
                    {
                        var location = LocationManager.GetLastKnownLocation(LocationManager.PassiveProvider);
                        var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
                        prefs.Edit().PutString("last_location_Latitude", location.Latitude.ToString(CultureInfo.InvariantCulture)).Commit();
                        prefs.Edit().PutString("last_location_Longitude", location.Longitude.ToString(CultureInfo.InvariantCulture)).Commit();
                        var getweather = new GetWeather(this, location.Latitude.ToString("0.0000", CultureInfo.InvariantCulture), location.Longitude.ToString("0.0000", CultureInfo.InvariantCulture), false);
                        getweather.Execute("");
                        return true;
                    }
                }
                catch (Java.Lang.SecurityException)
                {
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                    {
                        GetLocationCompat();
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Deserializes the JSON, trims the forecast to start at today, and replaces the main
        /// content with a GeneralSlidingTabsFragment. For example, dates [yesterday, today,
        /// tomorrow] give index 1, and RemoveRange(0, 1) leaves [today, tomorrow]. When today is
        /// missing, the method returns without touching the UI, although GlobaleWeatherModel has
        /// already been replaced.
        /// </summary>
        public void SetWeatherBuffer(string result)
        {
            // The transaction is begun before the work so that the catch block can still commit
            // it.
            var fm = SupportFragmentManager.BeginTransaction();
            GlobaleWeatherModel = JsonConvert.DeserializeObject<WeatherModel>(result);
            var indexDay = GetIndexDay(GlobaleWeatherModel.forecast.forecastday);
            if (indexDay == -1)
            {
                return;
            }
            GlobaleWeatherModel.forecast.forecastday.RemoveRange(0, indexDay);
            var tabFrame = new GeneralSlidingTabsFragment(this, GlobaleWeatherModel);
            try
            {
                fm.Replace(Resource.Id.my_main_content, tabFrame);
                // The commit happens only when adding to the back stack is allowed;
                // CommitAllowingStateLoss avoids an exception if the activity state has already
                // been saved.
                if (fm.IsAddToBackStackAllowed)
                {
                    fm.AddToBackStack("main");
                    fm.CommitAllowingStateLoss();
                }
            }
            catch (Java.Lang.IllegalStateException)
            {
                // If the replace or back-stack call throws IllegalStateException, whatever the
                // transaction already holds is committed anyway.
                fm.CommitAllowingStateLoss();
            }
        }

        /// <summary>
        /// Returns the first index whose "yyyy-MM-dd" date equals today's local date, or -1 for an
        /// empty list or no match. A date in any other format makes ParseExact throw a
        /// FormatException.
        /// </summary>
        public int GetIndexDay(List<Forecastday> dayList)
        {
            //check shoud show the tabFrage
            for (int i = 0; i < dayList.Count; i++)
            {
                if (DateTime.ParseExact(dayList[i].date, "yyyy-MM-dd", CultureInfo.InvariantCulture).Date == DateTime.Today)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Does nothing below Android M or when fine location is already granted. Otherwise it sets
        /// _appAskForGps, so the next OnResume retries reading a location, and requests both
        /// permissions.
        /// </summary>
        public void GetLocationCompat()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return;
            }
            if (ActivityCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
            {
                _appAskForGps = true;
                RequestPermissions(_permissionsLocation, RequestLocationId);
                return;
            }
            return;
        }

        /// <summary>
        /// Shows at most once per activity instance because of the OneTimeInternetDialog latch. OK
        /// opens the Wi-Fi settings screen and Cancel only dismisses the dialog.
        /// </summary>
        public void Show_Dialog_Internet()
        {
            if (OneTimeInternetDialog)
            {
                OneTimeInternetDialog = false;
                var builderInternet = new AlertDialog.Builder(this, Resource.Style.AlertDialogCustom);
                AlertDialog alertInternet = builderInternet.Create();
                alertInternet.SetTitle(Resources.GetString(Resource.String.no_internet));
                alertInternet.SetMessage(Resources.GetString(Resource.String.is_internet_open));
                alertInternet.SetIcon(Resource.Drawable.ic_no_wifi);
                alertInternet.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;
                alertInternet.Window.SetBackgroundDrawableResource(Resource.Drawable.ic_location);
                alertInternet.SetButton(Resources.GetString(Resource.String.buttonok), (c, ev) =>
                {
                    var intent = new Intent(Android.Provider.Settings.ActionWifiSettings);
                    StartActivity(intent);
                }
                );
                alertInternet.SetButton2(Resources.GetString(Resource.String.buttoncancle), (c, ev) =>
                {
                }
                );

                alertInternet.Show();
            }

        }

        /// <summary>
        /// OK opens the location-source settings, starts LocationWorker and sets _appAskForGps, so
        /// OnResume checks the provider when the user comes back. Clearing OneTimeInternetDialog
        /// first suppresses any later internet dialog.
        /// </summary>
        private void Show_Dialog_Gps()
        {
            OneTimeInternetDialog = false;
            var builderGps = new AlertDialog.Builder(this, Resource.Style.AlertDialogCustom);
            AlertDialog alertGps = builderGps.Create();
            alertGps.SetTitle(Resources.GetString(Resource.String.no_gps));
            alertGps.SetMessage(Resources.GetString(Resource.String.is_gps_open));
            alertGps.SetIcon(Resource.Drawable.ic_no_gps);
            alertGps.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;
            alertGps.Window.SetBackgroundDrawableResource(Resource.Drawable.ic_location);
            alertGps.SetButton(Resources.GetString(Resource.String.buttonok), (c, ev) =>
            {
                var intent = new Intent(ActionLocationSourceSettings);
                StartActivity(intent);
                LocationWorker();
                _appAskForGps = true;
            }
            );

            alertGps.Show();
        }

        /// <summary>
        /// Asks the user to support the app; OK shows the interstitial ad. It is called from
        /// AdListener once an ad has loaded and HasShowAds is true.
        /// </summary>
        public void User_help_pay()
        {
            var builderSendUserHelp = new AlertDialog.Builder(this, Resource.Style.AlertDialogCustom);
            AlertDialog alertSendUserHelp = builderSendUserHelp.Create();
            alertSendUserHelp.SetTitle(Resources.GetString(Resource.String.PayUserHelpTitle));
            alertSendUserHelp.SetMessage(Resources.GetString(Resource.String.PayUserHelp));
            alertSendUserHelp.SetIcon(Resource.Drawable.ic_error_outline_72dpi);
            alertSendUserHelp.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;
            alertSendUserHelp.Window.SetBackgroundDrawableResource(Resource.Drawable.ic_location);
            alertSendUserHelp.SetButton(Resources.GetString(Resource.String.buttonok), (c, ev) =>
            {
                MInterstitialAd.Show();
            }
            );
            alertSendUserHelp.Show();


        }

        /// <summary>
        /// Compares only the simple class name after the last dot, so "zeusWeather.WeatherService"
        /// yields "WeatherService". A service with that class name in any package therefore counts
        /// as running.
        /// </summary>
        private bool CheckWhetherServiceIsRunning()
        {
            var manager = (ActivityManager)GetSystemService(Context.ActivityService);
            if (manager != null)
            {
                var list = manager.GetRunningServices(int.MaxValue).Select(service => service.Service.ClassName).ToList();
                foreach (var item in list)
                {
                    if (item.Substring(item.LastIndexOf('.') + 1) == "WeatherService")
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Dispatches drawer menu taps by item id; OnCreateOptionsMenu subscribes it to the
        /// navigation view.
        /// </summary>
        private void NavView_NavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e)
        {

            switch (e.MenuItem.ItemId)
            {
                case Resource.Id.nav_menu_favourite:
                    var fm = SupportFragmentManager.BeginTransaction();
                    var dialog = new DialogSignUp(this, _androidLanguage);
                    dialog.Show(fm, "dialog fragment");
                    break;
                case Resource.Id.nav_menu_Notification:
                    var fm2 = SupportFragmentManager.BeginTransaction();
                    var dialog2 = new NotificationDialog();
                    dialog2.Show(fm2, "dialog fragment");
                    break;

                case Resource.Id.nav_menu_Setting:
                    var fm3 = SupportFragmentManager.BeginTransaction();
                    var dialog3 = new SettingsDialog();
                    dialog3.Show(fm3, "dialog fragment");
                    break;

                case Resource.Id.nav_menu_About:
                    var builderAboutUs = new AlertDialog.Builder(this, Resource.Style.AlertDialogCustom);
                    AlertDialog alertAboutUs = builderAboutUs.Create();
                    alertAboutUs.SetTitle("About");
                    alertAboutUs.SetMessage(Resources.GetString(Resource.String.About_message));
                    alertAboutUs.SetIcon(Resource.Drawable.ic_cloud);
                    alertAboutUs.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;
                    alertAboutUs.Window.SetBackgroundDrawableResource(Resource.Drawable.ic_location);
                    alertAboutUs.SetButton(Resources.GetString(Resource.String.buttonok), (c, ev) =>
                    {
                    }
            );
                    alertAboutUs.Show();
                    break;
                case Resource.Id.nav_menu_share:
                    // Sharing is offered only when GetLocation returns false, meaning no fresh
                    // fetch was started, and cached weather exists. The message joins the cached
                    // country, region and location name.
                    if (!GetLocation())
                    {
                        var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
                        var weatherBuffer = prefs.GetString("weather_Temp", "null");
                        if (weatherBuffer != "null")
                        {
                            var weatherModelTemp = JsonConvert.DeserializeObject<WeatherModel>(weatherBuffer);
                            var builderAboutShare = new AlertDialog.Builder(this, Resource.Style.AlertDialogCustom);
                            using (AlertDialog alertAboutShare = builderAboutShare.Create())
                            {
                                alertAboutShare.SetTitle(Resources.GetString(Resource.String.share_with_friend));
                                alertAboutShare.SetMessage(Resources.GetString(Resource.String.share_title) + " " + weatherModelTemp.location.country + ", " + weatherModelTemp.location.region + ", " + weatherModelTemp.location.name);
                                alertAboutShare.SetIcon(Resource.Drawable.ic_share_2017);
                                alertAboutShare.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;
                                alertAboutShare.Window.SetBackgroundDrawableResource(Resource.Drawable.ic_location);
                                alertAboutShare.SetButton(Resources.GetString(Resource.String.buttonok), (c, ev) =>
                                {
                                    try
                                    {
                                        // Arabic layouts place the drawer on the right, so it is
                                        // closed from that side; any failure to close is ignored.
                                        if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ar")
                                            DrawerLayout.CloseDrawer((int)GravityFlags.Right);
                                        else
                                            DrawerLayout.CloseDrawer((int)GravityFlags.Left);
                                    }
                                    catch
                                    {
                                    }
                                    // The cache is re-read at click time, so weather saved after
                                    // the dialog opened is the version rendered.
                                    weatherBuffer = prefs.GetString("weather_Temp", "null");
                                    if (weatherBuffer != "null")
                                    {
                                        SetWeatherBuffer(weatherBuffer);
                                    }
                                }
                );
                                alertAboutShare.Show();
                            }
                        }
                        
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Shows the interstitial on a back press whenever one is loaded. A second press within
        /// 2000 ms runs the base handler and then JavaSystem.Exit(0), which ends the whole process.
        /// A first press sets the flag, shows a toast, and posts a reset after 2000 ms.
        /// </summary>
        public override void OnBackPressed()
        {

            if (MInterstitialAd.IsLoaded)
            {
                MInterstitialAd.Show();
            }
            if (_doubleBackToExitPressedOnce)
            {
                base.OnBackPressed();
                Java.Lang.JavaSystem.Exit(0);
            }
            else
            {
                _doubleBackToExitPressedOnce = true;
                Toast.MakeText(this, Resources.GetString(Resource.String.press_again), ToastLength.Short).Show();
                new Handler().PostDelayed(() => _doubleBackToExitPressedOnce = false, 2000);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            var navView = FindViewById<NavigationView>(Resource.Id.nav_view);
            // A null tint list keeps the menu icons in their own colors instead of the theme tint.
            navView.ItemIconTintList = null;
            navView.NavigationItemSelected += NavView_NavigationItemSelected;
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Runs in two phases. First, if the app sent the user to settings, it re-checks the
        /// provider: still disabled wakes LocationWorker, while enabled stops it and reads a
        /// last-known fix. An exception in that phase calls StartAfterBack. The second phase calls
        /// StartAfterBack again and subscribes to location updates.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                if (_appAskForGps)
                {
                    LocationManager = (LocationManager)GetSystemService(Context.LocationService);
                    _provider = LocationManager.GetBestProvider(new Criteria() { Accuracy = Accuracy.Coarse }, false);
                    if (!LocationManager.IsProviderEnabled(_provider))
                    {
                        _userHasNotRunGps = true;
                    }
                    else
                    {
                        _runLocationSearch = false;
                        _appAskForGps = false;

                        try
                        {
                            // Each non-null result overwrites the previous one, so passive beats
                            // network and network beats GPS. The block is entered only when the
                            // network provider is enabled.
                            if (LocationManager.IsProviderEnabled(LocationManager.NetworkProvider))
                            {
                                Location location = null;
                                if (LocationManager != null)
                                {
                                    var gpsLocation = LocationManager.GetLastKnownLocation(LocationManager.GpsProvider);
                                    if (gpsLocation != null)
                                    {
                                        location = gpsLocation;
                                    }
                                    var networkLocation = LocationManager.GetLastKnownLocation(LocationManager.NetworkProvider);
                                    if (networkLocation != null)
                                    {
                                        location = networkLocation;
                                    }
                                    var passiveLocation = LocationManager.GetLastKnownLocation(LocationManager.PassiveProvider);
                                    if (passiveLocation != null)
                                    {
                                        location = passiveLocation;
                                    }


                                }
                                var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
                                if(location!=null)
                                {
                                    prefs.Edit().PutString("last_location_Latitude", location.Latitude.ToString(CultureInfo.InvariantCulture)).Commit();
                                    prefs.Edit().PutString("last_location_Longitude", location.Longitude.ToString(CultureInfo.InvariantCulture)).Commit();
                                    var getweather = new GetWeather(this, location.Latitude.ToString("0.0000", CultureInfo.InvariantCulture), location.Longitude.ToString("0.0000", CultureInfo.InvariantCulture), false);
                                    getweather.Execute("");
                                }
                                
                            }
                        }
                        catch { }
                    }
                }
            }
            catch
            {
                StartAfterBack();
            }



            try
            {
                StartAfterBack();//update_weather_data
                RunOnUiThread(() =>
                {
                    LocationManager = (LocationManager)GetSystemService(Context.LocationService);
                    // This uses fine accuracy, where the other provider lookups use coarse. A
                    // minimum time and distance of 0 asks for every update, and OnLocationChanged
                    // unsubscribes once accuracy drops below 200 m.
                    _provider = LocationManager.GetBestProvider(new Criteria() { Accuracy = Accuracy.Fine }, false);
                    if (LocationManager.IsProviderEnabled(_provider))
                    {
                        LocationManager.RequestLocationUpdates(_provider, 0, 0, this);
                    }
                });
            }
            catch
            {
            }


        }

        /// <summary>
        /// Refreshes only when more than two hours have passed since _LastViewTime. Paused at 10:00
        /// and resumed at 12:30 gives 2.5 hours and a refresh; resumed at 11:59 gives none.
        /// Offline, it shows the cached JSON and the internet dialog; online with stored
        /// coordinates, it starts GetWeather and shows a toast.
        /// </summary>
        private void StartAfterBack()
        {
            RunOnUiThread(async () =>
            {
                if ((DateTime.Now - _LastViewTime).TotalHours > 2)
                {
                    string weatherTemp;
                    using (var prefs = PreferenceManager.GetDefaultSharedPreferences(this))
                    {
                        weatherTemp = prefs.GetString("weather_Temp", "null");
                        _lastLocationLatitude = prefs.GetString("last_location_Latitude", "null");
                        _lastLocationLongitude = prefs.GetString("last_location_Longitude", "null");
                    }
                    _connectivityManager = (ConnectivityManager)GetSystemService(Context.ConnectivityService);
                    _networkInfo = _connectivityManager.ActiveNetworkInfo;
                    if (_networkInfo == null || !_networkInfo.IsConnected)
                    {
                        if (weatherTemp != "null")
                            SetWeatherBuffer(weatherTemp);
                        Show_Dialog_Internet();
                    }
                    else
                    {
                        if (_lastLocationLatitude != "null" && _lastLocationLongitude != "null")
                        {
                            var getweather = new GetWeather(this, _lastLocationLatitude, _lastLocationLongitude, false);
                            getweather.Execute("");
                            Toast.MakeText(this, Resources.GetString(Resource.String.update_weather_data), ToastLength.Long).Show();

                        }
                    }
                }
            });
        }


        /// <summary>
        /// An IllegalStateException thrown by the base teardown is swallowed, so destruction
        /// continues quietly.
        /// </summary>
        protected override void OnDestroy()
        {
            try
            {
                base.OnDestroy();
            }
            catch (Java.Lang.IllegalStateException)
            {
            }
        }

        /// <summary>
        /// Stamps the time that StartAfterBack compares against, then stops location updates.
        /// Exceptions are ignored, for instance when LocationManager was never assigned.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            try
            {
                _LastViewTime = DateTime.Now;

                LocationManager.RemoveUpdates(this);

            }
            catch { }

        }

        /// <summary>
        /// Saves each fix and decides whether to fetch weather for it and whether to keep
        /// listening. A fix qualifies when its accuracy is under 200 m or it lies more than 600 m
        /// from the stored coordinates. It then fetches unless LastLocation...GetWeather is set and
        /// the fix is within 1000 m of that point. Updates stop once a qualifying fix has accuracy
        /// under 200 m.
        /// </summary>
        public void OnLocationChanged(Location location)
        {
            // The "en" culture parses the '.' decimal separator that the invariant-culture writes
            // produced.
            CultureInfo ci = new CultureInfo("en");
            // With no stored coordinates the comparison point stays at (0,0). A fix at 31.77,
            // 35.21 is then thousands of kilometres away and passes the 600 m test.
            GeoCoordinate lastLocation = new GeoCoordinate(0, 0);
            var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            _lastLocationLatitude = prefs.GetString("last_location_Latitude", "null");
            _lastLocationLongitude = prefs.GetString("last_location_Longitude", "null");
            if (_lastLocationLatitude != "null" && _lastLocationLongitude != "null")
            {
                lastLocation = new GeoCoordinate(Convert.ToDouble(_lastLocationLatitude, ci), Convert.ToDouble(_lastLocationLongitude, ci));
            }

            GeoCoordinate pin = new GeoCoordinate(location.Latitude, location.Longitude);
            // The fix is saved before the network check, so stored coordinates update even while
            // offline.
            prefs.Edit().PutString("last_location_Latitude", location.Latitude.ToString(CultureInfo.InvariantCulture)).Commit();
            prefs.Edit().PutString("last_location_Longitude", location.Longitude.ToString(CultureInfo.InvariantCulture)).Commit();
            _connectivityManager = (ConnectivityManager)GetSystemService(Context.ConnectivityService);
            _networkInfo = _connectivityManager.ActiveNetworkInfo;
            if (_networkInfo == null || !_networkInfo.IsConnected)
            {
                // Once the latch has been cleared, offline fixes fall through to the fetch logic
                // below.
                if (OneTimeInternetDialog)
                {
                    Show_Dialog_Internet();
                    return;
                }
            }

            // For example, accuracy 350 m and a move of 800 m enters this branch, but updates stay
            // on because 350 is not under 200. Accuracy 150 m qualifies regardless of distance.
            if (location.Accuracy < 200 || (lastLocation.GetDistanceTo(pin) > 600))
            {
                if (LastLocationLatitudeGetWeather != null && LastLocationLongitudeGetWeather != null)
                {
                    var oldLocation = new GeoCoordinate(Convert.ToDouble(LastLocationLatitudeGetWeather, ci), Convert.ToDouble(LastLocationLongitudeGetWeather, ci));
                    // GetDistanceTo returns metres, so the threshold is 1 km.
                    if (oldLocation.GetDistanceTo(pin) > 1000)
                    {
                        var getweather = new GetWeather(this, location.Latitude.ToString("0.0000", CultureInfo.InvariantCulture), location.Longitude.ToString("0.0000", CultureInfo.InvariantCulture), false);
                        getweather.Execute("");
                    }
                    if (location.Accuracy < 200)
                    {
                        LocationManager.RemoveUpdates(this);
                        return;
                    }
                }
                else
                {
                    var getweather = new GetWeather(this, location.Latitude.ToString("0.0000", CultureInfo.InvariantCulture), location.Longitude.ToString("0.0000", CultureInfo.InvariantCulture), false);
                    getweather.Execute("");
                    if (location.Accuracy < 200)
                    {
                        LocationManager.RemoveUpdates(this);
                        return;
                    }
                }
            }
            else
            {
                if (location.Accuracy < 200)
                {
                    LocationManager.RemoveUpdates(this);
                }
            }

        }

        /// <summary>
        /// The empty provider and status callbacks exist only to satisfy ILocationListener.
        /// </summary>
        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
        }
        /// <summary>
        /// Keeps a reference to the activity so that a loaded ad can open the support dialog when
        /// HasShowAds is true; closing the ad does nothing.
        /// </summary>
        private class AdListener : Android.Gms.Ads.AdListener
        {
            private readonly MainActivity _activity;
            public AdListener(MainActivity activity)
            {
                _activity = activity;
            }
            public override void OnAdLoaded()
            {
                if (_activity.HasShowAds)
                {
                    _activity.User_help_pay();
                }
            }
            public override void OnAdClosed()
            {
                
            }
        }
    }
}
