/*
 * Builds a two-page swipeable screen from one WeatherModel. The fragment inflates a layout holding
 * a tab strip and a ViewPager, then hands the model and two page titles to a nested PagerAdapter.
 * The constructor picks the titles from the forecast length. It also sets the static chart text
 * size from the screen size class and density, so it must run before any chart page is built. The
 * first page swaps a SlidingTabsFragment into a frame through a transaction opened when the
 * adapter is created. The second page fills six Microcharts line charts, an optional weekly row
 * and Arabic text rows from the forecast days, reading unit choices from default shared
 * preferences; pulling to refresh there runs a BackgroundWorker that reloads weather for the last
 * saved coordinates and then stops the spinner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Content.Res;
using Android.Gms.Ads;
using Android.OS;
using Android.Preferences;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using APIXULib;
using Microcharts;
using Microcharts.Droid;
using SkiaSharp;
using zeusWeather.Additional_Activity;
using zeusWeather.Tabs;
using Entry = Microcharts.Entry;

namespace zeusWeather
{
    /// <summary>
    /// Hosts the tab strip and the pager. All data comes in through the constructor, and the views
    /// are wired only in OnViewCreated, after OnCreateView has inflated HomeLayout.
    /// </summary>
    public class GeneralSlidingTabsFragment : Fragment
    {
        private GeneralSlidingTabScrollView _mSlidingTabScrollView;
        private ViewPager _mViewPager;
        /// <summary>
        /// Page titles, one per pager page. The constructor adds two entries, and the adapter keeps
        /// a reference to this same list, so its count is the page count.
        /// </summary>
        public List<string> GlobleItems = new List<string> { };
        public WeatherModel GlobaleWeatherModel;
        /// <summary>
        /// Static, so one value is shared by every instance and by the nested adapter. Each
        /// constructor call overwrites it with a pixel size, and 25 holds only until the first
        /// construction.
        /// </summary>
        public static int TextSizeChart = 25;
        /// <summary>
        /// Set only when the model has a location; otherwise it stays null.
        /// </summary>
        public string Location;
        private readonly MainActivity _mainActivity;

        /// <summary>
        /// Expects model.forecast and its forecastday list to be non-null, since Count is read
        /// without a check.
        /// </summary>
        public GeneralSlidingTabsFragment(MainActivity mainActivity, WeatherModel model)
        {
            _mainActivity = mainActivity;
            GlobaleWeatherModel = model;

            string first = "";
            string second = "";
            // The two comparisons split on ten days. Ten or fewer uses the Chart_and_Forecasts and
            // Chart_and_Forecasts1 formats; more uses the 2 and 3 formats. Each gets the day count
            // as its argument, so 14 days picks the second pair.
            if (model.forecast.forecastday.Count <= 10)
            {
                first = string.Format(mainActivity.Resources.GetString(Resource.String.Chart_and_Forecasts),
                    model.forecast.forecastday.Count);
                second = string.Format(mainActivity.Resources.GetString(Resource.String.Chart_and_Forecasts1),
                    model.forecast.forecastday.Count);
            }
            if (model.forecast.forecastday.Count > 10)
            {
                first = string.Format(mainActivity.Resources.GetString(Resource.String.Chart_and_Forecasts2),
                    model.forecast.forecastday.Count);
                second = string.Format(mainActivity.Resources.GetString(Resource.String.Chart_and_Forecasts3),
                    model.forecast.forecastday.Count);
            }
            // The first title belongs to page 0 and the second to page 1, following list order.
            GlobleItems.Add(first);
            GlobleItems.Add(second);

            // Joined as country, region, name, so a model with country A, region B and name C
            // gives "A, B, C".
            if (GlobaleWeatherModel.location != null)
            {
                Location = GlobaleWeatherModel.location.country + ", " + GlobaleWeatherModel.location.region + ", " +
                           GlobaleWeatherModel.location.name;
            }

            //Adjust text size in Chart
            ScreenLayout screenLayout = mainActivity.Resources.Configuration.ScreenLayout & ScreenLayout.SizeMask;
            // Masking with SizeMask keeps only the size class bits of the configuration. Each size
            // class sets a base size in dp times density, truncated to int; a normal screen at
            // density 2.0 gives 14 * 2.0 = 28. Any other size value, including an undefined one,
            // throws ArgumentOutOfRangeException out of the constructor.
            switch (screenLayout)
            {
                case ScreenLayout.SizeXlarge:
                    TextSizeChart = (int)(22 * _mainActivity.Resources.DisplayMetrics.Density);
                    break;
                case ScreenLayout.SizeLarge:
                    TextSizeChart = (int)(19 * _mainActivity.Resources.DisplayMetrics.Density);
                    break;
                case ScreenLayout.SizeNormal:
                    TextSizeChart = (int)(14 * _mainActivity.Resources.DisplayMetrics.Density);
                    break;
                case ScreenLayout.SizeSmall:
                    TextSizeChart = (int)(10 * _mainActivity.Resources.DisplayMetrics.Density);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Inflates without attaching (false), so the fragment manager adds the returned view to
        /// the container itself.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.HomeLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // Both ids are looked up in the HomeLayout view that OnCreateView inflated.
            _mSlidingTabScrollView = view.FindViewById<GeneralSlidingTabScrollView>(Resource.Id.sliding_tabs);
            _mViewPager = view.FindViewById<ViewPager>(Resource.Id.viewPager);
            // The adapter is set only when there are titles. The constructor adds two, so in
            // practice it is always set.
            if (GlobleItems.Any())
            {
                _mViewPager.Adapter = new WeatherSamplePagerAdapter(_mainActivity, GlobaleWeatherModel, GlobleItems);
            }

            // Linked after the adapter assignment, so the pager already has its adapter when the
            // tab strip receives it.
            _mSlidingTabScrollView.ViewPager = _mViewPager;
        }

        /// <summary>
        /// Builds the pager's pages on demand in InstantiateItem. Page 0 hosts a child fragment and
        /// page 1 is a chart table; each page's root view also serves as its key object.
        /// </summary>
        public class WeatherSamplePagerAdapter : PagerAdapter
        {
            private readonly List<string> _items;
            /// <summary>
            /// The same activity as _activityV4, kept typed as MainActivity for resources,
            /// preferences and UI-thread calls.
            /// </summary>
            public MainActivity Context;
            private readonly FragmentActivity _activityV4;
            private readonly WeatherModel _weather;
            /// <summary>
            /// Opened once in the constructor and committed when page 0 is instantiated.
            /// </summary>
            private readonly FragmentTransaction _transaction;
            /// <summary>
            /// Set when page 1 is built. The refresh handlers use it, so they can run only after
            /// that page exists.
            /// </summary>
            private SwipeRefreshLayout _mSwipeRefreshLayout;
            /// <summary>
            /// Written by the background refresh from shared preferences. The string "null" is the
            /// default that marks a missing coordinate.
            /// </summary>
            private string _lastLocationLatitude;
            private string _lastLocationLongitude;

            /// <summary>
            /// Keeps the caller's title list, not a copy, so Count follows any later change to that
            /// list.
            /// </summary>
            public WeatherSamplePagerAdapter(MainActivity mainActivity, WeatherModel weather, List<string> globleItems)
            {
                Context = mainActivity;
                _activityV4 = mainActivity;
                _weather = weather;
                _items = globleItems;


                //Fragment transaction
                _transaction = _activityV4.SupportFragmentManager.BeginTransaction();
            }

            /// <summary>
            /// One page per title.
            /// </summary>
            public override int Count =>
                _items.Count;

            /// <summary>
            /// InstantiateItem returns the page view itself, so a page matches its key only by
            /// reference equality.
            /// </summary>
            public override bool IsViewFromObject(View view, Java.Lang.Object obj)
            {
                return view == obj;
            }

            /// <summary>
            /// Averages only the hourly chances above 50 and ignores hours at or below 50. For
            /// hours 20, 60 and 80 it returns (60 + 80) / 2 = 70, using integer division. With no
            /// hourly list, or no hour above 50, total stays 0 and 0 is returned.
            /// </summary>
            public int GetRainPossibility(Forecastday forecast)
            {
                int total = 0;
                int size = 0;
                if (forecast.hour != null)
                    foreach (Hour hour in forecast.hour)
                    {
                        if (forecast.hour != null && hour.chance_of_rain > 50)
                        {
                            total += hour.chance_of_rain;
                            size++;
                        }
                    }
                // Guards the division. When size is 0, total is also 0, so returning total gives
                // 0.
                if (size > 0 && total > 0)
                    return total / size;
                return total;
            }

            /// <summary>
            /// Runs on each pull-to-refresh. The work goes to a new BackgroundWorker so the UI
            /// thread stays free, and the completed handler stops the spinner.
            /// </summary>
            private void MSwipeRefreshLayout_Refresh(object sender, EventArgs e)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += Worker_DoWork;
                worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                worker.RunWorkerAsync();
            }

            /// <summary>
            /// Posts back to the UI thread to clear the refreshing flag, because the spinner is a
            /// view.
            /// </summary>
            private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                Context.RunOnUiThread(() =>
                {
                    _mSwipeRefreshLayout.Refreshing = false;
                });

            }

            /// <summary>
            /// Runs on the worker thread. It reads the last saved coordinates and starts GetWeather
            /// for them only when both exist; toasts from here must go through RunOnUiThread.
            /// </summary>
            private void Worker_DoWork(object sender, DoWorkEventArgs e)
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Context);
                _lastLocationLatitude = prefs.GetString("last_location_Latitude", "null");
                _lastLocationLongitude = prefs.GetString("last_location_Longitude", "null");
                // Both keys must hold something other than the default "null". Otherwise no
                // request is made and only the pause below runs.
                if (_lastLocationLatitude != "null" && _lastLocationLongitude != "null")
                {
                    var getWeather = new GetWeather(Context, _lastLocationLatitude, _lastLocationLongitude, false).Execute("");
                    Context.RunOnUiThread(() =>
                        Toast.MakeText(Context, Context.Resources.GetString(Resource.String.Refreshing), ToastLength.Long)
                            .Show());
                    // The second toast is shown only when GetResult returns something other than
                    // the string "null".
                    if (getWeather.GetResult() != "null")
                    Context.RunOnUiThread(() =>
                        Toast.MakeText(Context, Context.Resources.GetString(Resource.String.Refreshed), ToastLength.Long).Show());
                }
                // Every run, with or without a request, takes at least one second before the
                // completed handler clears the spinner.
                Thread.Sleep(1000);
            }

            /// <summary>
            /// Inflates SingleDay for every position, adds it to the container and returns
            /// whichever view ends up there; position 1 swaps it for TableForecast. Unit choices
            /// are read fresh from preferences each time a page is built, so a rebuilt page shows
            /// the current settings.
            /// </summary>
            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                View view = LayoutInflater.From(container.Context).Inflate(Resource.Layout.SingleDay, container, false);
                container.AddView(view);

                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Context);
                bool prefTemperatureC = prefs.GetBoolean("celsius_Settings", true); // 0=°C | 1=°F
                bool prefScaleKm = prefs.GetBoolean("kilometers_Settings", true); // 0=Km | 1=Miles

                //Slide 1 -- Display Location and Weather --
                if (position == 0)
                {
                    // Page 0 binds nothing into its own view. The child fragment replaces whatever
                    // is in the frame id, using the adapter's single transaction.
                    // CommitAllowingStateLoss lets the commit go through even after the activity
                    // has saved its state.
                    var slidingTabsFragment = new SlidingTabsFragment(Context, _weather);
                    _transaction.Replace(Resource.Id.frame, slidingTabsFragment);
                    _transaction.CommitAllowingStateLoss();
                }


                if (position == 1)
                {
                    // The SingleDay view added above is removed first, so the container holds only
                    // the TableForecast view for this page.
                    container.RemoveView(view);
                    view = LayoutInflater.From(container.Context).Inflate(Resource.Layout.TableForecast, container, false);
                    container.AddView(view);

                    _mSwipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipe_container);
                    _mSwipeRefreshLayout.SetColorScheme(Android.Resource.Color.HoloRedDark,
                        Android.Resource.Color.HoloBlueDark,
                        Android.Resource.Color.HoloGreenDark);

                    //Button for SignUp
                    Button but = view.FindViewById<Button>(Resource.Id.SignUpBut);

                    // Get locale
                    string androidLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                    // The language code is captured when the page is built, so the dialog gets
                    // that code even if the locale changes later.
                    but.Click += (c, e) =>
                    {
                        //Fragment DialogSignUp
                        Android.Support.V4.App.FragmentTransaction ft = _activityV4.SupportFragmentManager
                            .BeginTransaction();
                        DialogSignUp newFragment = new DialogSignUp(Context, androidLanguage);
                        newFragment.Show(ft, "dialog fragment");
                    };

                    // Wired after _mSwipeRefreshLayout is assigned, because the refresh handlers
                    // read that field.
                    _mSwipeRefreshLayout.Refresh += MSwipeRefreshLayout_Refresh;
                    TextView titleWindSpeed = view.FindViewById<TextView>(Resource.Id.ChartTitleWindSpeed);
                    TextView titleVisibility =
                        view.FindViewById<TextView>(Resource.Id.ChartTitleVisibility);
                    // One slot per forecast day, filled by index in the loop below.
                    Entry[] entriesTemperature = new Entry[_weather.forecast.forecastday.Count];
                    Entry[] entriesRainPossibility = new Entry[_weather.forecast.forecastday.Count];
                    Entry[] entriesPrecipMm = new Entry[_weather.forecast.forecastday.Count];
                    Entry[] entriesWindSpeed = new Entry[_weather.forecast.forecastday.Count];
                    Entry[] entriesVisibility = new Entry[_weather.forecast.forecastday.Count];
                    var hasRainPossibility = false;

                    //check how many of low UV index           
                    var countLow = 0;
                    // Counts days whose UV, rounded by Convert.ToInt32, is below 45. Only those
                    // days get a UV entry, and the UV array is sized by this count.
                    foreach (
                        var unused in
                            _weather.forecast.forecastday.Where(_ => Convert.ToInt32(_.day.uv) < 45))
                    {
                        countLow++;
                    }
                    var entriesUv = new Entry[countLow];
                    var arabicUvLevels = new List<string>();
                    var arabicDayNames = new List<string>();


                    // Unit suffixes are appended to the titles' existing layout text. A title with
                    // text T becomes "T " followed by the Km_h string.
                    if (prefScaleKm)
                    {
                        titleWindSpeed.Text = titleWindSpeed.Text + " " + Context.Resources.GetString(Resource.String.Km_h);
                        titleVisibility.Text = titleVisibility.Text + " " +
                                               Context.Resources.GetString(Resource.String.Kilometers);
                    }
                    else
                    {
                        titleWindSpeed.Text = titleWindSpeed.Text + " " +
                                              Context.Resources.GetString(Resource.String.Miles_h);
                        titleVisibility.Text = titleVisibility.Text + " " +
                                               Context.Resources.GetString(Resource.String.Miles);
                    }

                    // One pass per forecast day builds the matching entry for each chart. Dates
                    // must be in yyyy-MM-dd form, or ParseExact throws FormatException.
                    for (int i = 0; i < _weather.forecast.forecastday.Count; i++)
                    {
                        CultureInfo provider = CultureInfo.CurrentCulture;
                        DateTime dt = DateTime.ParseExact(_weather.forecast.forecastday[i].date, "yyyy-MM-dd",
                            CultureInfo.InvariantCulture);
                        // The full weekday name in the current culture becomes the chart label.
                        String dayOfTheWeek = dt.ToString("dddd", provider);
                        // For Arabic UI, the names go into a separate list for the text rows
                        // below, and the chart label becomes a dot.
                        if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ar")
                        {
                            arabicDayNames.Add(dt.ToString("dddd", provider));
                            dayOfTheWeek = ".";
                        }


                        //get UV Index Color and Entries
                        var uv = Convert.ToInt32(_weather.forecast.forecastday[i].day.uv);
                        // Convert.ToInt32 on a double rounds halves to even, so 2.5 becomes 2 and
                        // 3.5 becomes 4. That rounded value picks the colour and level text, while
                        // the chart point keeps the unrounded UV.
                        if (Convert.ToInt32(_weather.forecast.forecastday[i].day.uv) < 45)
                        {
                            var valueUv = UV_Level(uv);
                            // Under Arabic UI, the level text is kept for its text row and the
                            // point shows a dot instead.
                            if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ar")
                            {
                                arabicUvLevels.Add(valueUv);
                                valueUv = ".";
                            }
                            var entry = new Entry((float) _weather.forecast.forecastday[i].day.uv)
                            {
                                Label = dayOfTheWeek,
                                ValueLabel = valueUv,
                                Color = SKColor.Parse(ColorUv(uv))
                            };
                            entriesUv[i] = entry;
                        }
                        //get temperate Index Color and Entries
                        if (prefTemperatureC)
                        {
                            // Temperatures are rounded before charting, so point height and label
                            // agree; the colour uses the same Celsius value.
                            var cels = Convert.ToInt32(_weather.forecast.forecastday[i].day.avgtemp_c);
                            var entry = new Entry(Convert.ToInt32(_weather.forecast.forecastday[i].day.avgtemp_c))
                            {
                                Label = dayOfTheWeek,
                                ValueLabel = cels + "°",
                                Color = SKColor.Parse(ColorTemperature(cels))
                            };
                            entriesTemperature[i] = entry;
                        }
                        else
                        {
                            // Fahrenheit is converted back to Celsius in integer math only to pick
                            // a colour. 77 gives (77 - 32) * 5 / 9 = 25, in the 21 to 30 band; 50
                            // gives 10, in the 1 to 10 band.
                            var fahrenheit = Convert.ToInt32(_weather.forecast.forecastday[i].day.avgtemp_f);
                            var entry = new Entry(Convert.ToInt32(_weather.forecast.forecastday[i].day.avgtemp_f))
                            {
                                Label = dayOfTheWeek,
                                ValueLabel = fahrenheit + "℉",
                                Color = SKColor.Parse(ColorTemperature((fahrenheit - 32) * 5 / 9))
                            };
                            entriesTemperature[i] = entry;
                        }

                        // The distance preference picks kph and km, or mph and miles, for both
                        // wind and visibility. Wind points reuse the ColorTemperature bands on the
                        // rounded speed.
                        if (prefScaleKm)
                        {
                            var entry =
                                new Entry(Convert.ToInt32(_weather.forecast.forecastday[i].day.maxwind_kph))
                                {
                                    Label = dayOfTheWeek,
                                    ValueLabel =
                                        Convert.ToInt32(_weather.forecast.forecastday[i].day.maxwind_kph) +
                                        Context.Resources.GetString(Resource.String.Km_h),
                                    Color =
                                        SKColor.Parse(
                                            ColorTemperature(
                                                Convert.ToInt32(_weather.forecast.forecastday[i].day.maxwind_kph)))
                                };
                            entriesWindSpeed[i] = entry;

                            // Visibility points all use one fixed colour and show the rounded
                            // value without a unit.
                            var entryVisibility =
                                new Entry(
                                    Convert.ToInt32(_weather.forecast.forecastday[i].day.avgvis_km))
                                {
                                    Label = dayOfTheWeek,
                                    ValueLabel =
                                        Convert.ToInt32(_weather.forecast.forecastday[i].day.avgvis_km).ToString(),
                                    Color = SKColor.Parse("#2A6061")
                                };
                            entriesVisibility[i] = entryVisibility;
                        }
                        else
                        {
                            var entry =
                                new Entry(Convert.ToInt32(_weather.forecast.forecastday[i].day.maxwind_mph))
                                {
                                    Label = dayOfTheWeek,
                                    ValueLabel =
                                        Convert.ToInt32(_weather.forecast.forecastday[i].day.maxwind_mph) +
                                        Context.Resources.GetString(Resource.String.Miles_h),
                                    Color =
                                        SKColor.Parse(
                                            ColorTemperature(
                                                Convert.ToInt32(_weather.forecast.forecastday[i].day.maxwind_kph)))
                                };
                            entriesWindSpeed[i] = entry;

                            var entryVisibility =
                                new Entry(
                                    Convert.ToInt32(_weather.forecast.forecastday[i].day.avgvis_miles))
                                {
                                    Label = dayOfTheWeek,
                                    ValueLabel =
                                        Convert.ToInt32(_weather.forecast.forecastday[i].day.avgvis_miles).ToString(),
                                    Color = SKColor.Parse("#2A6061")
                                };
                            entriesVisibility[i] = entryVisibility;
                        }
                        // GetRainPossibility is called twice with the same day, once for the point
                        // and once for its label, and both calls give the same value.
                        var entryRainPossibility = new Entry(GetRainPossibility(_weather.forecast.forecastday[i]))
                        {
                            Label = dayOfTheWeek,
                            ValueLabel = GetRainPossibility(_weather.forecast.forecastday[i]) + " %",
                            Color = SKColor.Parse("#006CA9")
                        };
                        entriesRainPossibility[i] = entryRainPossibility;
                        // Any day with a nonzero average marks the rain chart titles as worth
                        // showing.
                        if (Math.Abs(entryRainPossibility.Value) > 0)
                            hasRainPossibility = true;

                        // Precipitation keeps its fraction. The label uses invariant culture, so
                        // the decimal separator is a dot in every locale.
                        var entryPrecipMm = new Entry((float) _weather.forecast.forecastday[i].day.totalprecip_mm)
                        {
                            Label = dayOfTheWeek,
                            ValueLabel =
                                ((float) _weather.forecast.forecastday[i].day.totalprecip_mm).ToString(
                                    CultureInfo.InvariantCulture),
                            Color = SKColor.Parse("#006CA9")
                        };
                        entriesPrecipMm[i] = entryPrecipMm;
                    }

                    TextView dayUvIndexText = view.FindViewById<TextView>(Resource.Id.textViewDayUvIndex);
                    TextView dayUvIndex2Text = view.FindViewById<TextView>(Resource.Id.textViewDayUvIndex2);
                    TextView dayUvIndex3Text = view.FindViewById<TextView>(Resource.Id.textViewDayUvIndex3);
                    TextView dayUvIndex1Text = view.FindViewById<TextView>(Resource.Id.textViewDayUvIndex1);
                    TextView dayCloudTemperatureText = view.FindViewById<TextView>(Resource.Id.textViewDayCloudTemperature);
                    TextView dayUvTemperatureText = view.FindViewById<TextView>(Resource.Id.textViewDayUvTemperature);
                    TextView dayCloudIndexText = view.FindViewById<TextView>(Resource.Id.textViewDayCloudIndex);

                    // The seven extra text rows are used only when Arabic day names were
                    // collected; otherwise all are hidden.
                    if (arabicDayNames.Count == 0)
                    {
                        dayUvIndexText.Visibility = ViewStates.Gone;
                        dayUvIndex3Text.Visibility = ViewStates.Gone;
                        dayUvIndex2Text.Visibility = ViewStates.Gone;
                        dayUvIndex1Text.Visibility = ViewStates.Gone;
                        dayCloudTemperatureText.Visibility = ViewStates.Gone;
                        dayUvTemperatureText.Visibility = ViewStates.Gone;
                        dayCloudIndexText.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        // Sets the gap between names in spaces, from the width in dp scaled by 5 /
                        // 384 in integer math, with density truncated before dividing. For 1080 px
                        // at density 3: 1080 / 3 = 360, 360 * 5 = 1800, and 1800 / 384 = 4 spaces.
                        int space = Context.Resources.DisplayMetrics.WidthPixels / (int) Context.Resources.DisplayMetrics.Density * 5 / 384;
                        String spaceS = "";
                        for (int i = 0; i < space; i++)
                        {
                            spaceS = spaceS + " ";
                        }

                        // Appends names from the last day to the first, so each row lists the days
                        // in reverse order after the row's existing text.
                        for (int i = arabicDayNames.Count - 1; i >= 0; i--)
                        {
                            dayUvIndexText.Text = dayUvIndexText.Text + arabicDayNames[i] + spaceS;
                            dayUvIndex3Text.Text = dayUvIndex3Text.Text + arabicDayNames[i] + spaceS;
                            dayUvIndex1Text.Text = dayUvIndex1Text.Text + arabicDayNames[i] + spaceS;
                            dayUvIndex2Text.Text = dayUvIndex2Text.Text + arabicDayNames[i] + spaceS;
                            dayCloudIndexText.Text = dayCloudIndexText.Text + arabicDayNames[i] + spaceS;
                        }

                        // The temperature and UV rows get four gaps between items and run over the
                        // UV level list, last first.
                        for (int i = arabicUvLevels.Count - 1; i >= 0; i--)
                        {
                            dayCloudTemperatureText.Text = dayCloudTemperatureText.Text + arabicDayNames[i] + spaceS + spaceS + spaceS + spaceS;
                            dayUvTemperatureText.Text = dayUvTemperatureText.Text + arabicUvLevels[i] + spaceS + spaceS + spaceS + spaceS;
                        }
                    }

                    //gen precipitation
                    LineChart chartPrecipMm = new LineChart
                    {
                        Entries = entriesPrecipMm,
                        LabelTextSize = TextSizeChart,
                        LabelOrientation = Microcharts.Orientation.Horizontal,
                        ValueLabelOrientation = Microcharts.Orientation.Horizontal,
                        LineMode = LineMode.Straight
                    };
                    // Each chart uses the shared TextSizeChart from the constructor, horizontal
                    // labels and straight lines. chartView5 gets precipitation.
                    ChartView chartViewPrecipMm = view.FindViewById<ChartView>(Resource.Id.chartView5);
                    chartViewPrecipMm.Chart = chartPrecipMm;

                    //gen temp
                    LineChart chartTemp = new LineChart
                    {
                        Entries = entriesTemperature,
                        LabelTextSize = TextSizeChart,
                        LabelOrientation = Microcharts.Orientation.Horizontal,
                        ValueLabelOrientation = Microcharts.Orientation.Horizontal,
                        LineMode = LineMode.Straight
                    };
                    ChartView chartViewTemp = view.FindViewById<ChartView>(Resource.Id.chartView3);
                    chartViewTemp.Chart = chartTemp;

                    //gen uv
                    LineChart chartU = new LineChart
                    {
                        Entries = entriesUv,
                        LabelTextSize = TextSizeChart,
                        LabelOrientation = Microcharts.Orientation.Horizontal,
                        ValueLabelOrientation = Microcharts.Orientation.Horizontal,
                        LineMode = LineMode.Straight
                    };
                    // The UV chart gets only the entries built for days under the threshold.
                    ChartView chartViewU = view.FindViewById<ChartView>(Resource.Id.chartView6);
                    chartViewU.Chart = chartU;

                    //gen rain
                    LineChart chartRP = new LineChart
                    {
                        Entries = entriesRainPossibility,
                        LabelTextSize = TextSizeChart,
                        LabelOrientation = Microcharts.Orientation.Horizontal,
                        ValueLabelOrientation = Microcharts.Orientation.Horizontal,
                        LineMode = LineMode.Straight
                    };
                    ChartView chartViewRainPossibility = view.FindViewById<ChartView>(Resource.Id.chartView1);
                    chartViewRainPossibility.Chart = chartRP;

                    //gen wind
                    LineChart chartW = new LineChart
                    {
                        Entries = entriesWindSpeed,
                        LabelTextSize = TextSizeChart,
                        LabelOrientation = Microcharts.Orientation.Horizontal,
                        ValueLabelOrientation = Microcharts.Orientation.Horizontal,
                        LineMode = LineMode.Straight
                    };
                    ChartView chartViewWindSpeed = view.FindViewById<ChartView>(Resource.Id.chartView4);
                    chartViewWindSpeed.Chart = chartW;

                    //gen Visibility
                    LineChart chartVis = new LineChart
                    {
                        Entries = entriesVisibility,
                        LabelTextSize = TextSizeChart,
                        LabelOrientation = Microcharts.Orientation.Horizontal,
                        ValueLabelOrientation = Microcharts.Orientation.Horizontal,
                        LineMode = LineMode.Straight
                    };
                    ChartView chartViewVisibility = view.FindViewById<ChartView>(Resource.Id.chartView2);
                    chartViewVisibility.Chart = chartVis;

                    LinearLayout titleRainPossibilityLinear = view.FindViewById<LinearLayout>(Resource.Id.titleRp);
                    LinearLayout titleLinear = view.FindViewById<LinearLayout>(Resource.Id.titleVI);

                    // When every day's rain average is 0, both title blocks are hidden; the charts
                    // themselves stay.
                    if (!hasRainPossibility)
                    {
                        titleRainPossibilityLinear.Visibility = ViewStates.Gone;
                        titleLinear.Visibility = ViewStates.Gone;
                    }

                    // Page 1 needs _weather.location to be set, because it is read here directly.
                    but.Text = _weather.location.country + ", " +
                               _weather.location.region + ", " + _weather.location.name;
                    // The weekly row is filled only when there are more than seven forecast days.
                    // It reads days 1 through 7, so day 0 is not part of it and at least eight
                    // days must exist.
                    if (_weather.forecast.forecastday.Count > 7)
                    {
                        TextView textW = view.FindViewById<TextView>(Resource.Id.textView);
                        TextView textTu = view.FindViewById<TextView>(Resource.Id.textView4);
                        TextView textWe = view.FindViewById<TextView>(Resource.Id.textView6);
                        TextView textTh = view.FindViewById<TextView>(Resource.Id.textView8);
                        TextView textF = view.FindViewById<TextView>(Resource.Id.textView10);
                        TextView textSa = view.FindViewById<TextView>(Resource.Id.textView12);
                        TextView textSu = view.FindViewById<TextView>(Resource.Id.textView14);
                        // Min and max are rounded and shown as "min° / max°", or with ℉ for
                        // Fahrenheit, matching the preference.
                        if (prefTemperatureC)
                        {
                            textW.Text = Convert.ToInt32(_weather.forecast.forecastday[1].day.mintemp_c) + "° / " +
                                         Convert.ToInt32(_weather.forecast.forecastday[1].day.maxtemp_c) + "°";

                            textTu.Text = Convert.ToInt32(_weather.forecast.forecastday[2].day.mintemp_c) + "° / " +
                                          Convert.ToInt32(_weather.forecast.forecastday[2].day.maxtemp_c) + "°";

                            textWe.Text = Convert.ToInt32(_weather.forecast.forecastday[3].day.mintemp_c) + "° / " +
                                          Convert.ToInt32(_weather.forecast.forecastday[3].day.maxtemp_c) + "°";
                            textTh.Text = Convert.ToInt32(_weather.forecast.forecastday[4].day.mintemp_c) + "° / " +
                                          Convert.ToInt32(_weather.forecast.forecastday[4].day.maxtemp_c) + "°";
                            textF.Text = Convert.ToInt32(_weather.forecast.forecastday[5].day.mintemp_c) + "° / " +
                                         Convert.ToInt32(_weather.forecast.forecastday[5].day.maxtemp_c) + "°";
                            textSa.Text = Convert.ToInt32(_weather.forecast.forecastday[6].day.mintemp_c) + "° / " +
                                          Convert.ToInt32(_weather.forecast.forecastday[6].day.maxtemp_c) + "°";
                            if (_weather.forecast.forecastday.Count > 7)
                                textSu.Text = Convert.ToInt32(_weather.forecast.forecastday[7].day.mintemp_c) + "° / " +
                                              Convert.ToInt32(_weather.forecast.forecastday[7].day.maxtemp_c) + "°";
                        }
                        else
                        {
                            textW.Text = Convert.ToInt32(_weather.forecast.forecastday[1].day.mintemp_f) + "℉ / " +
                                         Convert.ToInt32(_weather.forecast.forecastday[1].day.maxtemp_f) + "℉";

                            textTu.Text = Convert.ToInt32(_weather.forecast.forecastday[2].day.mintemp_f) + "℉ / " +
                                          Convert.ToInt32(_weather.forecast.forecastday[2].day.maxtemp_f) + "℉";

                            textWe.Text = Convert.ToInt32(_weather.forecast.forecastday[3].day.mintemp_f) + "℉ / " +
                                          Convert.ToInt32(_weather.forecast.forecastday[3].day.maxtemp_f) + "℉";
                            textTh.Text = Convert.ToInt32(_weather.forecast.forecastday[4].day.mintemp_f) + "℉ / " +
                                          Convert.ToInt32(_weather.forecast.forecastday[4].day.maxtemp_f) + "℉";
                            textF.Text = Convert.ToInt32(_weather.forecast.forecastday[5].day.mintemp_f) + "℉ / " +
                                         Convert.ToInt32(_weather.forecast.forecastday[5].day.maxtemp_f) + "℉";
                            textSa.Text = Convert.ToInt32(_weather.forecast.forecastday[6].day.mintemp_f) + "℉ / " +
                                          Convert.ToInt32(_weather.forecast.forecastday[6].day.maxtemp_f) + "℉";
                            if (_weather.forecast.forecastday.Count > 7)
                                textSu.Text = Convert.ToInt32(_weather.forecast.forecastday[7].day.mintemp_f) + "℉ / " +
                                              Convert.ToInt32(_weather.forecast.forecastday[7].day.maxtemp_f) + "℉";
                        }
                        TextView textwd = view.FindViewById<TextView>(Resource.Id.textView1);
                        TextView texttud = view.FindViewById<TextView>(Resource.Id.textView3);
                        TextView textwed = view.FindViewById<TextView>(Resource.Id.textView5);
                        TextView textthd = view.FindViewById<TextView>(Resource.Id.textView7);
                        TextView textfd = view.FindViewById<TextView>(Resource.Id.textView9);
                        TextView textsad = view.FindViewById<TextView>(Resource.Id.textView11);
                        TextView textsud = view.FindViewById<TextView>(Resource.Id.textView13);
                        // Short weekday names in the current culture, parsed the same way as the
                        // chart labels.
                        textwd.Text = DateTime.ParseExact(_weather.forecast.forecastday[1].date, "yyyy-MM-dd",
                            CultureInfo.InvariantCulture).ToString("ddd", CultureInfo.CurrentCulture);
                        texttud.Text = DateTime.ParseExact(_weather.forecast.forecastday[2].date, "yyyy-MM-dd",
                            CultureInfo.InvariantCulture).ToString("ddd", CultureInfo.CurrentCulture);
                        textwed.Text = DateTime.ParseExact(_weather.forecast.forecastday[3].date, "yyyy-MM-dd",
                            CultureInfo.InvariantCulture).ToString("ddd", CultureInfo.CurrentCulture);
                        textthd.Text = DateTime.ParseExact(_weather.forecast.forecastday[4].date, "yyyy-MM-dd",
                            CultureInfo.InvariantCulture).ToString("ddd", CultureInfo.CurrentCulture);
                        textfd.Text = DateTime.ParseExact(_weather.forecast.forecastday[5].date, "yyyy-MM-dd",
                            CultureInfo.InvariantCulture).ToString("ddd", CultureInfo.CurrentCulture);
                        textsad.Text = DateTime.ParseExact(_weather.forecast.forecastday[6].date, "yyyy-MM-dd",
                            CultureInfo.InvariantCulture).ToString("ddd", CultureInfo.CurrentCulture);
                        if (_weather.forecast.forecastday.Count > 7)
                            textsud.Text = DateTime.ParseExact(_weather.forecast.forecastday[7].date, "yyyy-MM-dd",
                                CultureInfo.InvariantCulture).ToString("ddd", CultureInfo.CurrentCulture);

                        ImageView weatherW = view.FindViewById<ImageView>(Resource.Id.weatherW);
                        ImageView weatherTu = view.FindViewById<ImageView>(Resource.Id.weatherTu);
                        ImageView weatherWe = view.FindViewById<ImageView>(Resource.Id.weatherWe);
                        ImageView weatherTh = view.FindViewById<ImageView>(Resource.Id.weatherTh);
                        ImageView weatherF = view.FindViewById<ImageView>(Resource.Id.weatherF);
                        ImageView weatherSa = view.FindViewById<ImageView>(Resource.Id.weatherSa);
                        ImageView weatherSu = view.FindViewById<ImageView>(Resource.Id.weatherSu);

                        // Each icon path is mapped to a drawable id by GetResourceId.
                        weatherW.SetImageResource(GetResourceId(_weather.forecast.forecastday[1].day.condition.icon));
                        weatherTu.SetImageResource(GetResourceId(_weather.forecast.forecastday[2].day.condition.icon));
                        weatherWe.SetImageResource(GetResourceId(_weather.forecast.forecastday[3].day.condition.icon));
                        weatherTh.SetImageResource(GetResourceId(_weather.forecast.forecastday[4].day.condition.icon));
                        weatherF.SetImageResource(GetResourceId(_weather.forecast.forecastday[5].day.condition.icon));
                        weatherSa.SetImageResource(GetResourceId(_weather.forecast.forecastday[6].day.condition.icon));
                        if (_weather.forecast.forecastday.Count > 7)
                            weatherSu.SetImageResource(
                                GetResourceId(_weather.forecast.forecastday[7].day.condition.icon));
                    }

                    //Add Adv to the fragment
                    try
                    {
                        // Any exception while finding the ad view or requesting an ad is
                        // swallowed, so the page is still returned, without an ad.
                        AdView mAdView = view.FindViewById<AdView>(Resource.Id.adView);
                        AdRequest adRequest = new AdRequest.Builder().Build();
                        mAdView.LoadAd(adRequest);
                    }
                    catch
                    {
                        /*ignored*/
                    }
                }

                // For position 0 this is the SingleDay view and for position 1 the TableForecast
                // view. Any other position gets a SingleDay view with nothing bound.
                return view;
            }

            /// <summary>
            /// Maps a Celsius value to a colour in ten-degree bands with inclusive upper bounds: 0
            /// and below, 1 to 10, 11 to 20, 21 to 30, 31 to 40, and above 40. So 20 gives the
            /// third band's colour and 21 the fourth. Wind speeds above are also coloured through
            /// this method.
            /// </summary>
            public string ColorTemperature(int celsius)
            {
                if (celsius <= 0)
                {
                    return "#000099";
                }
                if (celsius > 0 & celsius <= 10)
                {
                    return "#0000FF";
                }
                if (celsius > 10 & celsius <= 20)
                {
                    return "#65D5DD";
                }
                if (celsius > 20 & celsius <= 30)
                {
                    return "#FFBF86";
                }
                if (celsius > 30 & celsius <= 40)
                {
                    return "#E52B50";
                }
                if (celsius > 40)
                {
                    return "#FF0000";
                }
                return "#006CA9";
            }

            /// <summary>
            /// UV colour bands with inclusive upper bounds: 0 to 3, 4 to 6, 7 to 8, 9 to 11, and
            /// above 11. A negative UV falls through to black.
            /// </summary>
            public string ColorUv(int uv)
            {
                if (uv >= 0 & uv <= 3)
                {
                    return "#007F00";
                }
                if (uv > 3 & uv <= 6)
                {
                    return "#E5E500";
                }
                if (uv > 6 & uv <= 8)
                {
                    return "#ffa500";
                }
                if (uv > 8 & uv <= 11)
                {
                    return "#ff0000";
                }
                if (uv > 11)
                {
                    return "#ee1aee";
                }
                return "#000000";
            }

            /// <summary>
            /// Uses the same bands as ColorUv but returns the localized level name. A negative UV
            /// returns an empty string.
            /// </summary>
            public string UV_Level(int uv)
            {
                if (uv >= 0 & uv <= 3)
                {
                    return Context.Resources.GetString(Resource.String.low);
                }
                if (uv > 3 & uv <= 6)
                {
                    return Context.Resources.GetString(Resource.String.medium);
                }
                if (uv > 6 & uv <= 8)
                {
                    return Context.Resources.GetString(Resource.String.high);
                }
                if (uv > 8 & uv <= 11)
                {
                    return Context.Resources.GetString(Resource.String.very_high);
                }
                if (uv > 11)
                {
                    return Context.Resources.GetString(Resource.String.extreme);
                }
                return "";
            }

            public int GetResourceId(string fileName)
            {
                String folder = fileName.Split('/')[5].Trim();

                //strip off the extension from the icon
                var fi = new Uri(fileName);
                if (fi.IsFile)
                {
                    folder = folder + Path.GetFileNameWithoutExtension(fi.LocalPath);
                }

                return (int) typeof (Resource.Drawable).GetField(folder).GetValue(null);
            }

            /// <summary>
            /// Returns the title for a page from the same list as Count. Positions outside 0 to
            /// Count - 1 throw.
            /// </summary>
            public string GetHeaderTitle(int position)
            {
                return _items[position];
            }

            /// <summary>
            /// Removes exactly the view returned by InstantiateItem. Page 0's child fragment is not
            /// touched here.
            /// </summary>
            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object obj)
            {
                // Remove the view at "position".
                container.RemoveView((View) obj);
            }
        }
    }
}
