/*
 * Builds a swipeable forecast screen: a fragment hosts a ViewPager with one page per forecast day,
 * where page 0 shows current conditions and later pages show daily summaries. The constructor
 * turns the weather model into tab labels, a location string and a chart text size based on screen
 * size. OnViewCreated attaches the pager adapter and a page-selection handler. The adapter
 * inflates each page and fills its text, colour bands, hourly list rows and line charts. It also
 * stores donut-chart tasks in two lists held by MainActivity, indexed by page position. The
 * selection handler starts the stored tasks for the page being shown, so those charts are drawn
 * when a page comes into view rather than when it is built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Gms.Ads;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using APIXULib;
using Java.Lang;
using Math = System.Math;
using Object = Java.Lang.Object;
using Uri = System.Uri;
using zeusWeather.Openweathe;
using zeusWeather.Adapters;
using zeusWeather.Additional_Activity;
using zeusWeather.Tabs;

namespace zeusWeather
{
	/// <summary>
	/// Fragment whose whole page set comes from the WeatherModel given to its constructor; the
	/// labels, location and chart text size are computed there once and reused when the view is
	/// created.
	/// </summary>
	public class SlidingTabsFragment : Android.Support.V4.App.Fragment
	{
		private SlidingTabScrollView _mSlidingTabScrollView;
		private ViewPager _mViewPager;
		/// <summary>
		/// Read in OnViewCreated, which hands its forecast days, current conditions and air quality
		/// to the pager adapter.
		/// </summary>
		public WeatherModel GlobaleWeatherModel;

		/// <summary>
		/// One label per pager page. The adapter's Count is this list's size, so label i belongs to
		/// page i and to forecast day i.
		/// </summary>
		public List<string> GlobleItems = new List<string>();
		/// <summary>
		/// Static, so every fragment and every adapter shares one value. Each constructor
		/// overwrites it from the screen size; it stays 25 only until the first constructor runs.
		/// </summary>
		public static int TextSizeChart = 25;
		/// <summary>
		/// Stays null when the model has no location; the adapter then shows a null city text.
		/// </summary>
		public string Location;

		private readonly MainActivity _mainActivity;

		/// <summary>
		/// Fills the labels, location and chart text size. The caller's activity must already have
		/// its Resources available, because the labels and density are read from it here.
		/// </summary>
		public SlidingTabsFragment(MainActivity mainActivity, WeatherModel model)
		{
			_mainActivity = mainActivity;
			GlobaleWeatherModel = model;
			GlobleItems.Add(_mainActivity.Resources.GetString(Resource.String.today));

			if (GlobaleWeatherModel.forecast != null)
			{
				// Starts at 1 because index 0 already holds the "today" label, which keeps label i
				// aligned with forecastday[i].
				for (var i = 1; i < GlobaleWeatherModel.forecast.forecastday.Count; i++)
				{
					// The date must be exactly yyyy-MM-dd, or ParseExact throws and the fragment
					// is never built. The label is then the weekday name, a comma, and the
					// two-digit day of month in the current culture.
					var datetime = DateTime.ParseExact(GlobaleWeatherModel.forecast.forecastday[i].date,
					                                   "yyyy-MM-dd", CultureInfo.InvariantCulture);
					GlobleItems.Add(datetime.ToString("dddd", CultureInfo.CurrentCulture) + ", " +
					                datetime.ToString("dd", CultureInfo.CurrentCulture));
				}
			}

			if (GlobaleWeatherModel.location != null)
			{
				// Joined from largest to smallest place, for example "country, region, name".
				Location = GlobaleWeatherModel.location.country + ", " + GlobaleWeatherModel.location.region +
					       ", "+ GlobaleWeatherModel.location.name;
			}

			// Only the screen-size bits are compared. Each case scales a base size by display
			// density and truncates it to an int; for example, a large screen at density 1.5 gives
			// 19 * 1.5 = 28.5, stored as 28.
			switch (_mainActivity.Resources.Configuration.ScreenLayout & ScreenLayout.SizeMask)
			{
				case ScreenLayout.SizeXlarge:
					{
						const int textSize = 22;
						TextSizeChart = (int)(textSize * _mainActivity.Resources.DisplayMetrics.Density);
					}

					break;

				case ScreenLayout.SizeLarge:
					{
						const int textSize = 19;
						TextSizeChart = (int)(textSize * _mainActivity.Resources.DisplayMetrics.Density);
					}

					break;

				case ScreenLayout.SizeNormal:
					{
						const int textSize = 14;
						TextSizeChart = (int)(textSize * _mainActivity.Resources.DisplayMetrics.Density);
					}

					break;

				case ScreenLayout.SizeSmall:
					{
						const int textSize = 10;
						TextSizeChart = (int)(textSize * _mainActivity.Resources.DisplayMetrics.Density);
					}

					break;

				// Matches only when every size bit is set; it uses the same base size as a normal
				// screen.
				case ScreenLayout.SizeMask:
					{
						const int textSize = 14;
						TextSizeChart = (int)(textSize * _mainActivity.Resources.DisplayMetrics.Density);
					}

					break;

				// Any other size value, including an undefined size, makes the constructor throw.
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Not attached to the container here, so the fragment manager can attach the returned
			// view itself.
			return inflater.Inflate(Resource.Layout.fragment_sliding_tabs, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			_mSlidingTabScrollView = view.FindViewById<SlidingTabScrollView>(Resource.Id.sliding_tabs);
			_mViewPager = view.FindViewById<ViewPager>(Resource.Id.viewpager);
			// The transformer tilts pages as they slide; the true argument makes pages draw in
			// reverse order.
			_mViewPager.SetPageTransformer(true, new FadeTransformer());

			if (GlobleItems.Any())
			{
				// The adapter receives the whole forecastday list, so each page position indexes
				// the same day as its label.
				_mViewPager.Adapter = new SamplePagerAdapter(_mainActivity, GlobleItems, GlobaleWeatherModel.forecast.forecastday, GlobaleWeatherModel.current, GlobaleWeatherModel.AirQuality, Location);
			}

			// The page index reaches MainActivity's task lists, whose entries InstantiateItem
			// fills in for each page.
			_mViewPager.PageSelected += (vpsender, ee) =>
			  _mainActivity.RunOnUiThread(async () =>
			  {
				  // Waits briefly after the page change before starting the chart tasks, so the
				  // charts animate after the swipe has begun to settle.
				  await Task.Delay(300);
				  // A task that has already completed is not started again, so each page's donut
				  // charts are drawn once while its stored task stays in place.
				  if (!_mainActivity.animationTaskListHumAir[_mViewPager.CurrentItem].IsCompleted)
				  {
					  _mainActivity.animationTaskListHumAir[_mViewPager.CurrentItem].Start();
				  }
				  if (!_mainActivity.animationTaskListRain[_mViewPager.CurrentItem].IsCompleted)
				  {
					  _mainActivity.animationTaskListRain[_mViewPager.CurrentItem].Start();
				  }
			  });

			_mSlidingTabScrollView.ViewPager = _mViewPager;
		}

		/// <summary>
		/// Fades a page by its distance from the centre while keeping a floor of MinAlpha. At
		/// position 0 the alpha is 1; at 0.5 it is 0.01 + 0.99 * 0.5 = 0.505; at -1 it is 0.01.
		/// </summary>
		public class FadeTransformer1 : Object, ViewPager.IPageTransformer
		{
			float MinAlpha = 0.01f;

			public void TransformPage(View view, float position)
			{
				// Only the page exactly one step to the right becomes fully transparent. The page
				// one step to the left still gets the 0.01 floor from the formula below.
				if (position == 1)
				{
					view.Alpha = 0;
				}
				else
				{
					float alpha = 1 - Math.Abs(position);
					float degree = MinAlpha + ((1 - MinAlpha) * alpha);
					view.Alpha = degree;
				}
			}
		}

		/// <summary>
		/// Gives a shallow 3D turn as pages slide. Pages fully off screen are hidden, and visible
		/// pages rotate about their vertical centre line.
		/// </summary>
		public class FadeTransformer : Object, ViewPager.IPageTransformer
		{
			private const float MaxAngle = 10f;

			public void TransformPage(View view, float position)
			{
				// Positions beyond -1 or 1 are pages that are not visible at all.
				if (position < -1 || position > 1)
				{
					view.Alpha = 0;
					return;
				}
				// Restores full opacity, because a recycled page may have been hidden while it was
				// off screen.
				view.Alpha = 1;
				view.PivotY = view.Height / 2;
				// The pivot is the edge facing the centre page: the right edge for a page leaving
				// to the left, the left edge for a page on the right.
				if (position < 0)
				{
					view.PivotX = view.Width;
				}
				else
				{
					view.PivotX = 0;
				}
				// Rotation grows linearly with position; at -0.5 the page turns -5 degrees, and at
				// the edges ±10.
				view.RotationY = MaxAngle * position;
			}
		}

		/// <summary>
		/// Builds one forecast page per label. Position 0 uses current conditions; every other
		/// position uses the matching forecast day, sampled every two hours.
		/// </summary>
		public class SamplePagerAdapter : PagerAdapter
		{
			private readonly List<string> _items;
			private readonly List<Forecastday> _forecast;
			private readonly string _locationName;
			/// <summary>
			/// The same activity also serves as _activityV4 for fragment transactions, and it owns
			/// the two animation task lists shared with the fragment's page-selection handler.
			/// </summary>
			private readonly MainActivity _context;
			private readonly Current _currentWeather;
			private readonly AirQuality _airQuality;
			/// <summary>
			/// Unit and clock choices are read once, when the adapter is built. A settings change
			/// shows only on pages created by a new adapter, except in the chart builders, which
			/// read settings again each time.
			/// </summary>
			private readonly bool _celsius;
			private readonly bool _kilometers;
			private readonly FragmentActivity _activityV4;
			public SamplePagerAdapter(MainActivity mainActivity, List<string> items, List<Forecastday> forecast, Current current, AirQuality airQuality, string locationName)
			{
				_context = mainActivity;
				_activityV4 = mainActivity;
				_items = items;
				_forecast = forecast;
				_locationName = locationName;
				_currentWeather = current;
				_airQuality = airQuality;
				var prefs = PreferenceManager.GetDefaultSharedPreferences(_context);
				_celsius = prefs.GetBoolean("celsius_Settings", true);
				_kilometers = prefs.GetBoolean("kilometers_Settings", true);
				// True means 24-hour labels; the default is 24-hour when the setting is missing.
				TimeFormat = prefs.GetBoolean("T24Clock_Settings", true);
			}

			/// <summary>
			/// The number of pages equals the number of labels, one more than the forecast days
			/// after today. With a full forecast list, this equals the forecastday count.
			/// </summary>
			public override int Count => _items.Count;
			public bool TimeFormat { get; }

			/// <summary>
			/// InstantiateItem returns the page view itself as the key, so identity comparison is
			/// enough.
			/// </summary>
			public override bool IsViewFromObject(View view, Object obj)
			{
				return view == obj;
			}

			/// <summary>
			/// Builds the full page for one position. It wires the floating buttons, queues line
			/// charts on the UI thread, and registers the donut-chart tasks in MainActivity's
			/// lists. It then fills texts and colour bands from either current conditions or one
			/// forecast day, and finally binds the hourly rows to the list.
			/// </summary>
			public override Object InstantiateItem(ViewGroup container, int position)
			{
				// Inflated unattached and then added by hand, because the pager expects
				// InstantiateItem to add the view to the container itself.
				var v = LayoutInflater.From(container.Context).Inflate(Resource.Layout.linear_Forecastday, container, false);
				//add the view we are creating to the container
				container.AddView(v);
				// A placeholder colour; SetBackground later in this method replaces it in both
				// branches.
				v.SetBackgroundColor(Android.Graphics.Color.Blue);

				// Language
				var androidLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

				//FloatingButton
				var fabAirballoon = v.FindViewById<FloatingActionButton>(Resource.Id.fabAirballoon);
				var fabCake = v.FindViewById<FloatingActionButton>(Resource.Id.fabCake);
				var fabMain = v.FindViewById<FloatingActionButton>(Resource.Id.fabMain);

				// Captured by the three click handlers below, so each page keeps its own open or
				// closed menu state.
				var isFabOpen = false;

				// The main button toggles the two smaller buttons, turning 135 degrees when open
				// and back to 0 when closed.
				fabMain.Click += (o, e) =>
				 {
					 if (!isFabOpen)
					 {
						 isFabOpen = true;
						 fabAirballoon.Visibility = ViewStates.Visible;
						 fabCake.Visibility = ViewStates.Visible;
						 fabMain.Animate().Rotation(135f);

						 // On Kitkat and older, the buttons move up by larger fixed amounts; on
						 // newer systems, the offsets are divided by 10.
						 if (Build.VERSION.SdkInt <= BuildVersionCodes.Kitkat)
						 {
							 fabAirballoon.Animate().TranslationY(-140f).Rotation(0f);
							 fabCake.Animate().TranslationY(-70f).Rotation(0f);
						 }
						 else
						 {
							 fabAirballoon.Animate().TranslationY(140f / 10).Rotation(0f);
							 fabCake.Animate().TranslationY(70f / 10).Rotation(0f);
						 }
						 //Firebase analytics
						 var eventParams = new Bundle();
						 // The timestamp uses the invariant culture, so logged ids keep one format
						 // whatever the device language.
						 eventParams.PutString("item_id",DateTime.Now.ToString("dd-MM-yyyy H:mm:ss", CultureInfo.InvariantCulture));
						 eventParams.PutString("item_name", "FloatingButton-open-" + position);
						 eventParams.PutString("content_type", "FloatingButton-open");
						 _context.FirebaseAnalytics.LogEvent("FloatingButton-open", eventParams);

					 }
					 else
					 {
						 isFabOpen = false;
						 fabMain.Animate().Rotation(0f);
						 fabAirballoon.Animate().Rotation(90f);
						 fabCake.Animate().Rotation(90f);
						 fabAirballoon.Visibility = ViewStates.Invisible;
						 fabCake.Visibility = ViewStates.Invisible;
					 }
				 };

				// Closes the menu the same way as the main button does, then opens the sign-up
				// dialog in the page's language.
				fabCake.Click += (o, e) =>
				{
					isFabOpen = false;
					fabMain.Animate().Rotation(0f);
					fabAirballoon.Animate().TranslationY(-140f).Rotation(90f);
					fabCake.Animate().TranslationY(-70f).Rotation(90f);
					fabAirballoon.Visibility = ViewStates.Invisible;
					fabCake.Visibility = ViewStates.Invisible;

					if (_context != null)
					{
						var ft = _activityV4.SupportFragmentManager.BeginTransaction();
						var dialogFrag = new DialogSignUp(_context, androidLanguage);
						dialogFrag.Show(ft, "dialog fragment");
					}

					//Firebase analytics
					var eventParams = new Bundle();
					eventParams.PutString("item_id", DateTime.Now.ToString("dd-MM-yyyy H:mm:ss", CultureInfo.InvariantCulture));
					eventParams.PutString("item_name", "FloatingButton-Serch-" + position);
					eventParams.PutString("content_type", "FloatingButton-Search");
					_context?.FirebaseAnalytics.LogEvent("FloatingButton-Search", eventParams);
				};

				// Closes the menu and opens the day chart for this page's forecast day.
				fabAirballoon.Click += (o, e) =>
				{
					isFabOpen = false;
					fabMain.Animate().Rotation(0f);
					fabAirballoon.Animate().TranslationY(-140f).Rotation(90f);
					fabCake.Animate().TranslationY(-70f).Rotation(90f);
					fabAirballoon.Visibility = ViewStates.Invisible;
					fabCake.Visibility = ViewStates.Invisible;

					var ft = _activityV4.SupportFragmentManager.BeginTransaction();
					// Uses the same position as the page, so page 0 charts today's forecast day.
					var dialogFrag = new DayChartDialog(_context, _forecast[position]);

					dialogFrag.Show(ft, "dialog fragment");

					//Firebase analytics
					var eventParams = new Bundle();
					eventParams.PutString("item_id",DateTime.Now.ToString("dd-MM-yyyy H:mm:ss", CultureInfo.InvariantCulture));
					eventParams.PutString("item_name", "FloatingButton-Chart-" + position);
					eventParams.PutString("content_type", "FloatingButton-Chart");
					_context.FirebaseAnalytics.LogEvent("FloatingButton-Chart", eventParams);

				};

				// The slider label keeps the layout's own text and gains a unit suffix.
				var prefsc = PreferenceManager.GetDefaultSharedPreferences(_context);
				var kilometers = prefsc.GetBoolean("kilometers_Settings", true);

				using (var sliderVal = v.FindViewById<TextView>(Resource.Id.sliderVal))
				{
					if (kilometers)
					{
						sliderVal.Text = sliderVal.Text + " " + _context.Resources.GetString(Resource.String.Kilometers);
					}
					else
					{
						sliderVal.Text = sliderVal.Text + " " + _context.Resources.GetString(Resource.String.Miles);
					}
				}


				// Each line chart is built inside a UI-thread callback and assigned straight to
				// its chart view. The chart builders run in the order queued here.
				_context.RunOnUiThread(async () =>
				{
					// Page 0 passes firstDay as true, so today's charts plot every hour and the
					// other days plot every second hour.
					var chartTempView = new Microcharts.LineChart
					{
						Entries = await SetTempChart(_forecast[position], position == 0),
						LabelTextSize = TextSizeChart,
						LabelColor = SkiaSharp.SKColor.Parse("#ffffff"),
						LabelOrientation = Microcharts.Orientation.Default,
						ValueLabelOrientation = Microcharts.Orientation.Default,
						BackgroundColor = SkiaSharp.SKColors.Transparent,
						LineMode = Microcharts.LineMode.Straight
					};

					v.FindViewById<Microcharts.Droid.ChartView>(Resource.Id.chart_view_temp).Chart = chartTempView;

				});


				_context.RunOnUiThread(async () =>
				{
					var chartWindView = new Microcharts.LineChart
					{
						Entries = await SetWindChart(_forecast[position], position == 0),
						LabelTextSize = TextSizeChart,
						LabelColor = SkiaSharp.SKColor.Parse("#ffffff"),
						LabelOrientation = Microcharts.Orientation.Default,
						ValueLabelOrientation = Microcharts.Orientation.Default,
						BackgroundColor = SkiaSharp.SKColors.Transparent,
						LineMode = Microcharts.LineMode.Straight
					};

					v.FindViewById<Microcharts.Droid.ChartView>(Resource.Id.chart_view_wind).Chart = chartWindView;

				});


				_context.RunOnUiThread(async () =>
				{

					var chartSnowChanceView = new Microcharts.LineChart
					{
						Entries = await SetSnowChanceChart(_forecast[position], position == 0),
						LabelTextSize = TextSizeChart,
						LabelColor = SkiaSharp.SKColor.Parse("#ffffff"),
						LabelOrientation = Microcharts.Orientation.Default,
						ValueLabelOrientation = Microcharts.Orientation.Default,
						BackgroundColor = SkiaSharp.SKColors.Transparent,
						LineMode = Microcharts.LineMode.Straight,
					};

					v.FindViewById<Microcharts.Droid.ChartView>(Resource.Id.chart_view_snow_chance).Chart = chartSnowChanceView;


					using (var sliderSnowChanceView = v.FindViewById<LinearLayout>(Resource.Id.sliderSnowChance))
					{
						// The snow slider is hidden unless some hour still ahead of the device
						// clock is flagged for snow. This compares with DateTime.Now, while the
						// charts compare with the last update time.
						if (!_forecast[position].hour.Any(p => p.will_it_snow == 1 && (DateTime.ParseExact(p.time, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) - DateTime.Now).TotalHours > 0))
						{
							sliderSnowChanceView.Visibility = ViewStates.Gone;
						}
					}
				});



				_context.RunOnUiThread(async () =>
				{

					var chartRainView = new Microcharts.LineChart
					{
						Entries = await SetRainChart(_forecast[position], position == 0),
						LabelTextSize = TextSizeChart,
						LabelColor = SkiaSharp.SKColor.Parse("#BBEEEE"),
						LabelOrientation = Microcharts.Orientation.Horizontal,
						ValueLabelOrientation = Microcharts.Orientation.Default,
						BackgroundColor = SkiaSharp.SKColors.Transparent,
						LineMode = Microcharts.LineMode.Straight

					};

					v.FindViewById<Microcharts.Droid.ChartView>(Resource.Id.chart_view_rain).Chart = chartRainView;
					// This using statement has no braces, so it covers only the following if
					// statement.
					using (var sliderRainView = v.FindViewById<LinearLayout>(Resource.Id.sliderRain))

						if (!_forecast[position].hour.Any(p => p.will_it_rain == 1 && (DateTime.ParseExact(p.time, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) - DateTime.Now).TotalHours > 0))
						{
							sliderRainView.Visibility = ViewStates.Gone;
						}
				});

				_context.RunOnUiThread(async () =>
				{

					var chartRainChanceView = new Microcharts.LineChart
					{
						Entries = await SetprecipitationChanceChart(_forecast[position], position == 0),
						LabelTextSize = TextSizeChart,
						LabelColor = SkiaSharp.SKColor.Parse("#BBEEEE"),
						LabelOrientation = Microcharts.Orientation.Default,
						ValueLabelOrientation = Microcharts.Orientation.Default,
						BackgroundColor = SkiaSharp.SKColors.Transparent,
						LineMode = Microcharts.LineMode.Straight
					};

					v.FindViewById<Microcharts.Droid.ChartView>(Resource.Id.chart_view_rain_chance).Chart = chartRainChanceView;
				});

				// The rain donut task is created but not started; the fragment's PageSelected
				// handler starts it once this page becomes current. The task's body only posts the
				// chart work to the UI thread.
				_context.animationTaskListRain[position] = new Task(() =>
				{
					_context.RunOnUiThread(async () =>
										  {

											  var chartRainRadionsView = new Microcharts.DonutChart
											  {
												  Entries = SetRainRadionsChart(_forecast[position].hour),
												  LabelTextSize = TextSizeChart,
												  LabelColor = SkiaSharp.SKColor.Parse("#ffffff"),
												  BackgroundColor = SkiaSharp.SKColors.Transparent,
												  HoleRadius = 0.85f,
												  AnimationDuration = TimeSpan.FromSeconds(3)
											  };
											  var myview = v.FindViewById<Microcharts.Droid.ChartView>(Resource.Id.radial_chart_view_rain);
											  myview.Chart = chartRainRadionsView;
											  myview.Rotation = 180;
										  });
				});

				//Slider RainRadion
				using (var sliderRain = v.FindViewById<RelativeLayout>(Resource.Id.rainRadion))
				{

					// Hides the rain donut section under the same rule as the rain slider: no
					// future hour flagged for rain means nothing to show.
					if (!_forecast[position].hour.Any(p => p.will_it_rain == 1 && (DateTime.ParseExact(p.time, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) - DateTime.Now).TotalHours > 0))
					{
						if (sliderRain != null)
						{
							sliderRain.Visibility = ViewStates.Gone;
						}
					}
				}

				var friends = new List<Friend>();

				try
				{
					// Any error while finding or loading the ad view is swallowed, so the rest of
					// the page is still built.
					using (var mAdView = v.FindViewById<AdView>(Resource.Id.adView))
					{
						var adRequest = new AdRequest.Builder().Build();
						mAdView.LoadAd(adRequest);
					}
				}
				catch (System.Exception)
				{
					// ignored
				}



				// All text views are looked up before branching, because both branches fill the
				// same set.
				var forecastday = v.FindViewById<TextView>(Resource.Id.forecastday10);
				var maxtemp = v.FindViewById<TextView>(Resource.Id.maxtemp_c);
				var mintemp = v.FindViewById<TextView>(Resource.Id.mintemp_c);
				var maxwind = v.FindViewById<TextView>(Resource.Id.maxwind_kph);
				var humidity = v.FindViewById<TextView>(Resource.Id.humidity);
				var windDir = v.FindViewById<TextView>(Resource.Id.wind_dir);
				var text = v.FindViewById<TextView>(Resource.Id.text);
				var uv = v.FindViewById<TextView>(Resource.Id.uv);
				var uv2 = v.FindViewById<TextView>(Resource.Id.uv2);
				var rainPrecetionPossibl = v.FindViewById<TextView>(Resource.Id.RainPrecetionPossibl);
				var city = v.FindViewById<TextView>(Resource.Id.city);
				var thumbnail = v.FindViewById<ImageView>(Resource.Id.thumbnail);

				var airVal = v.FindViewById<TextView>(Resource.Id.airVal);

				// Page 0 mixes current conditions with today's forecast day; the else branch uses
				// only the forecast day for this position.
				if (position == 0)
				{
					SetBackground(v, _currentWeather.condition.code.ToString());
					//first day only 
					text.Text = _currentWeather.condition.text;

					// The drawable name comes from the icon path. Splitting "//a/b/c/d/e.png" on
					// '/' gives "", "", "a", "b", "c", "d", "e.png", so strs[5] is "d". A path
					// with fewer than six pieces throws IndexOutOfRangeException.
					var strs = _currentWeather.condition.icon.Split('/');

					var drawableName = strs[5].Trim();

					// When the icon string parses as a file URI, its file name without extension
					// is appended: in the same example, "d" plus "e" gives "de".
					var uri = new Uri(_currentWeather.condition.icon);

					if (uri.IsFile)
					{
						drawableName += Path.GetFileNameWithoutExtension(uri.LocalPath);
					}

					// Looks up the drawable id by field name on Resource.Drawable. If no field has
					// that name, GetField returns null and the GetValue call throws.
					var resID = (int)(typeof(Resource.Drawable).GetField(drawableName).GetValue(null));

					thumbnail.SetImageResource(resID);

					// Shows the mean chance of rain over hours above 50 percent; see
					// GetRainPossibility.
					rainPrecetionPossibl.Text = GetRainPossibility(_forecast[position]) + " %";
					// The last update time is the cut-off for the hourly rows built below; only
					// hours after it are listed.
					var datetime = DateTime.ParseExact(_currentWeather.last_updated, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

					// Values of 45 or more skip the UV texts and colours. The three UV helpers use
					// bands of 0–3, 4–6, 7–8, 9–11 and above 11.
					if (Convert.ToInt32(_forecast[position].day.uv) < 45)
					{
						uv.Text = UV_Level(Convert.ToInt32(_forecast[position].day.uv));
						uv2.Text = uv2.Text + " " + _forecast[position].day.uv;
						uv.SetTextColor(Android.Graphics.Color.ParseColor(ColorUvlight(Convert.ToInt32(_forecast[position].day.uv))));
						uv2.SetTextColor(Android.Graphics.Color.ParseColor(ColorUvdark(Convert.ToInt32(_forecast[position].day.uv))));
						using (var sliderUv = v.FindViewById<LinearLayout>(Resource.Id.sliderUv))
						{
							sliderUv.Background = ColorUvlightLayout(Convert.ToInt32(_forecast[position].day.uv));
						}
					}

					city.Text = _locationName;

					// The temperature shown follows the unit preference read in the constructor;
					// the feels-like value uses the same unit.
					if (_celsius)
					{
						forecastday.Text = Convert.ToInt32(_currentWeather.temp_c) + "°";
						maxtemp.Text = _context.Resources.GetString(Resource.String.feelslike) + Convert.ToInt32(_currentWeather.feelslike_c) + "°";
					}
					else
					{
						forecastday.Text = Convert.ToInt32(_currentWeather.temp_f) + "℉";
						maxtemp.Text = _context.Resources.GetString(Resource.String.feelslike) + Convert.ToInt32(_currentWeather.feelslike_f) + "℉";
					}

					humidity.Text = _currentWeather.humidity + " %";


					// This task draws the humidity donut and, when air-quality data exists, the
					// air donut. Like the rain task, it is stored per position for the
					// page-selection handler to start.
					_context.animationTaskListHumAir[position] = new Task(async () =>
														  {

															  if (_context != null)
															  {
																  _context.RunOnUiThread(async () =>
																  {

																	  var polarChartHumidityView = new Microcharts.DonutChart
																	  {
																		  Entries = await SetHumidityChart(_currentWeather.humidity),
																		  LabelTextSize = TextSizeChart,
																		  LabelColor = SkiaSharp.SKColor.Parse("#ffffff"),
																		  BackgroundColor = SkiaSharp.SKColors.Transparent,
																		  HoleRadius = 0.85f,
																		  AnimationDuration = TimeSpan.FromSeconds(3),
																		  IsAnimated = true
																	  };

																	  var myview = v.FindViewById<Microcharts.Droid.ChartView>(Resource.Id.radial_chart_view);
																	  myview.Chart = polarChartHumidityView;
																	  myview.Rotation = 180;

																  });

																  _context.RunOnUiThread(async () =>
																  {
																	  // Without air-quality data, this callback does
																	  // nothing, and the air donut and its value text stay
																	  // as in the layout.
																	  if (_airQuality != null)
																	  {
																		  var airImage = v.FindViewById<ImageView>(Resource.Id.AirImage);

																		  airVal.Text = _airQuality.data.aqi.ToString();


																		  var polarChartAirView = new Microcharts.DonutChart
																		  {
																			  Entries = await SetAirChart(_airQuality.data.aqi, airImage),
																			  LabelTextSize = TextSizeChart,
																			  LabelColor = SkiaSharp.SKColor.Parse("#ffffff"),
																			  BackgroundColor = SkiaSharp.SKColors.Transparent,
																			  HoleRadius = 0.85f,
																			  AnimationDuration = TimeSpan.FromSeconds(3),
																			  IsAnimated = true
																		  };

																		  var myview = v.FindViewById<Microcharts.Droid.ChartView>(Resource.Id.radial_chart_view_Air);
																		  myview.Chart = polarChartAirView;
																		  myview.Rotation = 180;
																	  }
																  });

															  }
														  });


				// While slot 1 is still empty, page 0's humidity and air charts are drawn at once,
				// without waiting for a page change. Running the task now also leaves it
				// completed, so the selection handler will not start it again.
				if (_context.animationTaskListHumAir[1] == null)
				{
					_context.animationTaskListHumAir[position].RunSynchronously();
				}

				// Page 0 shows the current wind speed in the chosen unit. The colour and band
				// below always use km/h, so they stay the same whichever unit is shown.
				if (_kilometers)
				{
					maxwind.Text = Convert.ToInt32(_currentWeather.wind_kph) + _context.Resources.GetString(Resource.String.Kilometers);
				}
				else
				{
					maxwind.Text = Convert.ToInt32(_currentWeather.wind_mph) + _context.Resources.GetString(Resource.String.Miles);
				}

				maxwind.SetTextColor(Android.Graphics.Color.ParseColor(ColorWind(Convert.ToInt32(_currentWeather.wind_kph))));

				// The band drawable is set only if the layout has a wind slider.
				using (var sliderWind = v.FindViewById<LinearLayout>(Resource.Id.sliderWind))
				{
					if (sliderWind != null)
					{
						sliderWind.Background = ColorWindLayout(Convert.ToInt32(_currentWeather.wind_kph));
					}
				}



				windDir.Text = _currentWeather.wind_dir;

				// Each flag lets one sunrise row and one sunset row be inserted at most. This also
				// bounds the i-- repeats in the loop below.
				var showSunrise = true;
				var showSunset = true;

				// Page 0 lists today's hours one by one, skipping any at or before the last
				// update.
				if (_forecast[0].hour != null)
				{
					for (int i = 0; i < _forecast[0].hour.Count; i++)
					{

						var friend = new Friend();
						var hourdatetime = DateTime.ParseExact(_forecast[0].hour[i].time, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
						// Only hours strictly after the last update time are listed. If the update
						// time is 14:15, the 14:00 hour is skipped and 15:00 is the first row.
						if (DateTime.Compare(datetime, hourdatetime) < 0)
						{
							// Only the time of day is used below, so the date that ParseExact
							// attaches to sunrise and sunset does not matter.
							var sunrise = DateTime.ParseExact(_forecast[position].astro.sunrise,
																		  "HH:mm tt",
																		  CultureInfo.InvariantCulture);
							var sunset = DateTime.ParseExact(_forecast[position].astro.sunset, "hh:mm tt",
															 CultureInfo.InvariantCulture);

							// Minutes from the event to this hour: for an hour of 07:00 and a
							// sunrise at 06:20, this gives 40, which falls inside the 60-minute
							// window.
							var minutesAfterSunrise = (hourdatetime.TimeOfDay - sunrise.TimeOfDay).TotalMinutes;
							var minutesAfterSunset = (hourdatetime.TimeOfDay - sunset.TimeOfDay).TotalMinutes;

							// Sunset is checked first. The row is inserted before the first listed
							// hour that falls within an hour after the event.
							if (minutesAfterSunset > 0 && minutesAfterSunset < 60 && showSunset)
							{

								showSunset = false;
								if (TimeFormat)
								{
									friend.Tempretur = sunset.ToString("HH:mm");
								}
								else
								{
									friend.Tempretur = sunset.ToString("h:mm tt");
								}

								friend.WindSpeed = _context.Resources.GetString(Resource.String.sunsetTime);

								friend.Icon = "/v/v/v/v/n/sunset";
								friend.Time = "";
								friend.ChanceOfRain = "";

								friends.Add(friend);
								// Stepping back makes the same hour run again. Because the flag is
								// now false, it gets its normal row right after the sunset row.
								i--;
							}
							else if (minutesAfterSunrise > 0 && minutesAfterSunrise < 60 && showSunrise)
							{
								// Handled the same way as sunset: one row, then the same hour
								// repeats as a normal row.
								showSunrise = false;
								if (TimeFormat)
								{
									friend.Tempretur = sunrise.ToString("HH:mm");
								}
								else
								{
									friend.Tempretur = sunrise.ToString("h:mm tt");
								}
								friend.WindSpeed = _context.Resources.GetString(Resource.String.sunriseTime);

								friend.Icon = "/v/v/v/v/n/sunrise";
								friend.Time = "";
								friend.ChanceOfRain = "";

								friends.Add(friend);
								i--;
							}
							else
							{
								// Normal hour rows show time, temperature, wind and an icon in the
								// chosen units and clock format.
								if (TimeFormat)
								{
									friend.Time = hourdatetime.ToString("HH:mm");
								}
								else
								{
									// The 12-hour format drops minutes, so 15:00 shows as "3 PM".
									friend.Time = hourdatetime.ToString("h tt");
								}

								if (_celsius)
								{
									friend.Tempretur = Convert.ToInt32(_forecast[0].hour[i].temp_c) + "°"; //first day only 
								}
								else
								{
									friend.Tempretur = Convert.ToInt32(_forecast[0].hour[i].temp_f) + "℉"; //first day only 
								}

								if (_kilometers)
								{
									friend.WindSpeed = Convert.ToInt32(_forecast[0].hour[i].wind_kph) + _context.Resources.GetString(Resource.String.Kilometers);//first day only 
								}
								else
								{
									friend.WindSpeed = Convert.ToInt32(_forecast[0].hour[i].wind_mph) + _context.Resources.GetString(Resource.String.Miles);//first day only 
								}
								friend.Icon = _forecast[0].hour[i].condition.icon; //first day only 
								// The rain text defaults to the drop sign with the chance of rain;
								// the two checks below may replace it.
								friend.ChanceOfRain = "💧"; //first day only 
								friend.ChanceOfRain += _forecast[0].hour[i].chance_of_rain + " %"; //first day only 

								// Later checks overwrite earlier ones, so snow wins over rain, and
								// rain wins over the plain drop.
								if (_forecast[0].hour[i].will_it_rain == 1) //first day only 
								{
									friend.ChanceOfRain = "☔";
									friend.ChanceOfRain += _forecast[0].hour[i].chance_of_rain + " %"; //first day only 
								}

								if (_forecast[0].hour[i].will_it_snow == 1) //first day only 

								{
									friend.ChanceOfRain = "❄";
									friend.ChanceOfRain += _forecast[0].hour[i].chance_of_snow + " %"; //first day only 
								}

								friends.Add(friend);

							}
						}
					}
				}
				}
				else
				{
					// Other pages build their background, icon and texts from the forecast day at
					// this position.
					SetBackground(v, _forecast[position].day.condition.code.ToString());

					text.Text = _forecast[position].day.condition.text;

					var strs = _forecast[position].day.condition.icon.Split('/');

					var drawableName = strs[5].Trim();

					var uri = new Uri(_forecast[position].day.condition.icon);

					if (uri.IsFile)
					{
						drawableName += Path.GetFileNameWithoutExtension(uri.LocalPath);
					}

					var resID = (int)typeof(Resource.Drawable).GetField(drawableName).GetValue(null);

					thumbnail.SetImageResource(resID);

					// The air-quality section appears only on page 0; other days hide it.
					using (var sliderAir = v.FindViewById<RelativeLayout>(Resource.Id.airRadion))
					{
						sliderAir.Visibility = ViewStates.Gone;
					}

					if (Convert.ToInt32(_forecast[position].day.uv) < 45)
					{
						uv.Text = UV_Level(Convert.ToInt32(_forecast[position].day.uv));
						uv2.Text = uv2.Text + " " + _forecast[position].day.uv;
						uv.SetTextColor(Android.Graphics.Color.ParseColor(ColorUvlight(Convert.ToInt32(_forecast[position].day.uv))));
						uv2.SetTextColor(Android.Graphics.Color.ParseColor(ColorUvdark(Convert.ToInt32(_forecast[position].day.uv))));

						using (var sliderUv = v.FindViewById<LinearLayout>(Resource.Id.sliderUv))
						{
							sliderUv.Background = ColorUvlightLayout(Convert.ToInt32(_forecast[position].day.uv));
						}
					}
					else
					{
						// Unlike page 0, a UV value of 45 or more hides the UV slider here.
						using (var sliderUv = v.FindViewById<LinearLayout>(Resource.Id.sliderUv))
						{
							sliderUv.Visibility = ViewStates.Gone;
						}
					}

					// Average hourly humidity, truncated. Hours of 70, 75 and 80 give 75; an empty
					// hour list gives 0 instead of throwing.
					humidity.Text = (int)_forecast[position].hour.Select(x => x.humidity).DefaultIfEmpty(0).Average(x => x) + " %";

					// The humidity donut for other days waits in the task list until the page is
					// selected. It uses the same averaged humidity as the text.
					_context.animationTaskListHumAir[position] = new Task(() =>
																		  {
																			  _context.RunOnUiThread(async () =>
																			  {

																				  var polarChartHumidityView = new Microcharts.DonutChart
																				  {
																					  Entries =
																	   await SetHumidityChart((int)_forecast[position].hour.Select(
																	x => x.humidity).DefaultIfEmpty(0).Average(x => x)),
																					  LabelTextSize = TextSizeChart,
																					  LabelColor = SkiaSharp.SKColor.Parse("#ffffff"),
																					  BackgroundColor = SkiaSharp.SKColors.Transparent,
																					  HoleRadius = 0.85f,
																					  AnimationDuration = TimeSpan.FromSeconds(3)
																				  };

																				  var myview = v.FindViewById<Microcharts.Droid.ChartView>(Resource.Id.radial_chart_view);
																				  myview.Chart = polarChartHumidityView;
																				  myview.Rotation = 180;

																			  });
																		  });
					city.Text = _locationName;

					// Daily pages show no wind direction.
					windDir.Text = "";
					if (_celsius)
					{
						maxtemp.Text = _context.Resources.GetString(Resource.String.maxt) + Convert.ToInt32(_forecast[position].day.maxtemp_c) + "°";
						mintemp.Text = _context.Resources.GetString(Resource.String.mint) + Convert.ToInt32(_forecast[position].day.mintemp_c) + "°";
						forecastday.Text = Convert.ToInt32(_forecast[position].day.avgtemp_c) + "°";
					}
					else
					{
						maxtemp.Text = _context.Resources.GetString(Resource.String.maxt) + Convert.ToInt32(_forecast[position].day.maxtemp_f) + "℉";
						mintemp.Text = _context.Resources.GetString(Resource.String.mint) + Convert.ToInt32(_forecast[position].day.mintemp_f) + "℉";
						forecastday.Text = Convert.ToInt32(_forecast[position].day.avgtemp_f) + "℉";
					}

					if (_kilometers)
					{
						// Daily pages show the day's maximum wind, coloured by its km/h value
						// whatever unit is shown.
						maxwind.Text = Convert.ToInt32(_forecast[position].day.maxwind_kph) + _context.Resources.GetString(Resource.String.Kilometers);
					}
					else
					{
						maxwind.Text = Convert.ToInt32(_forecast[position].day.maxwind_mph) + _context.Resources.GetString(Resource.String.Miles);
					}

					maxwind.SetTextColor(Android.Graphics.Color.ParseColor(ColorWind(Convert.ToInt32(_forecast[position].day.maxwind_kph))));

					using (var sliderWind = v.FindViewById<LinearLayout>(Resource.Id.sliderWind))
					{
						if (sliderWind != null)
						{
							sliderWind.Background = ColorWindLayout(Convert.ToInt32(_forecast[position].day.maxwind_kph));
						}
					}
					rainPrecetionPossibl.Text = GetRainPossibility(_forecast[position]) + " %";

					windDir.Text = "";

					// Parsed once here, since every row of this day compares against the same
					// sunrise and sunset.
					var sunrise = DateTime.ParseExact(_forecast[position].astro.sunrise,
																"HH:mm tt",
																CultureInfo.InvariantCulture);
					var sunset = DateTime.ParseExact(_forecast[position].astro.sunset, "hh:mm tt",
													 CultureInfo.InvariantCulture);

					var showSunrise = true;
					var showSunset = true;

					if (_forecast[position].hour != null)
					{
						// Samples every second hour, so a 24-hour day gives 12 normal rows plus up
						// to two sun rows.
						for (int i = 0; i < _forecast[position].hour.Count; i += 2)
						{
							var friend = new Friend();

							var hourdatetime = DateTime.ParseExact(_forecast[position].hour[i].time, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

							// The window is 120 minutes to match the two-hour step; an event can
							// fall between two sampled hours and still be caught.
							var minutesAfterSunrise = (hourdatetime.TimeOfDay - sunrise.TimeOfDay).TotalMinutes;
							var minutesAfterSunset = (hourdatetime.TimeOfDay - sunset.TimeOfDay).TotalMinutes;

							// Sunset first, then sunrise, each inserted at most once thanks to the
							// flags.
							if (minutesAfterSunset > 0 && minutesAfterSunset < 120 && showSunset)
							{

								showSunset = false;
								if (TimeFormat)
								{
									friend.Tempretur = sunset.ToString("HH:mm");
								}
								else
								{
									friend.Tempretur = sunset.ToString("h:mm tt");
								}
								friend.WindSpeed = _context.Resources.GetString(Resource.String.sunsetTime);
								friend.Icon = "/v/v/v/v/n/sunset";
								friend.Time = "";
								friend.ChanceOfRain = "";

								friends.Add(friend);
								// With a step of 2, stepping back shifts sampling to the other
								// parity. If sunset is 17:10 and i is 18 (50 minutes after), the
								// sun row is added, i goes to 17 and then 19. The 18:00 row is not
								// shown, and later rows are 19:00, 21:00 and 23:00.
								i--;
							}
							else
							if (minutesAfterSunrise > 0 && minutesAfterSunrise < 120 && showSunrise)
							{

								showSunrise = false;
								if (TimeFormat)
								{
									friend.Tempretur = sunrise.ToString("HH:mm");
								}
								else
								{
									friend.Tempretur = sunrise.ToString("h:mm tt");
								}
								friend.WindSpeed = _context.Resources.GetString(Resource.String.sunriseTime);
								friend.Icon = "/v/v/v/v/n/sunrise";
								friend.Time = "";
								friend.ChanceOfRain = "";

								friends.Add(friend);
								// Same parity shift as after the sunset row: from then on,
								// sampling moves to odd or even hours.
								i--;


							}
							else
							{
								// Normal rows are built the same way as on page 0, but from this
								// position's forecast day.
								if (TimeFormat)
								{
									friend.Time = hourdatetime.ToString("HH:mm");
								}
								else
								{
									friend.Time = hourdatetime.ToString("h tt");
								}

								if (_celsius)
								{
									friend.Tempretur = Convert.ToInt32(_forecast[position].hour[i].temp_c) + "°";
								}
								else
								{
									friend.Tempretur = Convert.ToInt32(_forecast[position].hour[i].temp_f) + "℉";
								}


								if (_kilometers)
								{
									friend.WindSpeed = Convert.ToInt32(_forecast[position].hour[i].wind_kph) + _context.Resources.GetString(Resource.String.Kilometers);
								}
								else
								{
									friend.WindSpeed = Convert.ToInt32(_forecast[position].hour[i].wind_mph) + _context.Resources.GetString(Resource.String.Miles);
								}

								friend.Icon = _forecast[position].hour[i].condition.icon;
								friend.ChanceOfRain = "💧";
								friend.ChanceOfRain += _forecast[position].hour[i].chance_of_rain + " %";

								if (_forecast[position].hour[i].will_it_rain == 1)
								{

									friend.ChanceOfRain = "☔";
									friend.ChanceOfRain += _forecast[position].hour[i].chance_of_rain + " %";
								}

								// Snow is checked last, so its text replaces any rain text for the
								// same hour.
								if (_forecast[position].hour[i].will_it_snow == 1)
								{
									friend.ChanceOfRain = "❄";
									friend.ChanceOfRain += _forecast[position].hour[i].chance_of_snow + " %";
								}
								friends.Add(friend);

							}
						}
					}
				}

				// Rows collected above, including any sun rows, become the list's items in the
				// order they were added.
				using (var listView1 = v.FindViewById<ListView>(Resource.Id.listView1))
				{
					var friendsAdapter = new FriendsAdapter(_context, Resource.Layout.liner_listrow_Forecastday, friends);
					listView1.Adapter = friendsAdapter;
				}

				return v;
			}

			/// <summary>
			/// Averages only the hours with a rain chance above 50 percent. Hours of 60, 80 and 40
			/// give (60 + 80) / 2 = 70 with integer division. One matching hour returns its own
			/// value, and none returns 0.
			/// </summary>
			public int GetRainPossibility(Forecastday forecast)
			{

				var getrain = 0;
				var countrain = 0;
				if (forecast.hour != null)
				{
					for (var i = 0; i < forecast.hour.Count; i++)
					{
						if (forecast.hour != null && forecast.hour[i].chance_of_rain > 50)
						{
							getrain += forecast.hour[i].chance_of_rain;
							countrain++;
						}
					}
				}

				// With a single match, the sum is already that hour's value, so the division is
				// skipped.
				if (countrain > 1)
				{
					return getrain / countrain;
				}

				return getrain;

			}

			/// <summary>
			/// Maps a condition code string to a page background. Sunny and partly cloudy codes
			/// pick one of three variants at random each time a page is built; unknown codes get
			/// the plain background.
			/// </summary>
			public void SetBackground(View view, string code)
			{
				try
				{
					switch (code)
					{
						case "1000":

							// Next's upper bound is exclusive, so this yields 1, 2 or 3.
							var sunny = new Random().Next(1, 4);

							switch (sunny)
							{
								case 1:
									view.SetBackgroundResource(Resource.Drawable.sunny1);
									break;
								case 2:
									view.SetBackgroundResource(Resource.Drawable.sunny2);
									break;
								case 3:
									view.SetBackgroundResource(Resource.Drawable.sunny3);
									break;
								default:
									view.SetBackgroundResource(Resource.Drawable.sunny);
									break;
							}

							break;

						case "1003":

							var cloudy = new Random().Next(1, 4);
							switch (cloudy)
							{
								case 1:
									view.SetBackgroundResource(Resource.Drawable.partlycloudy1);
									break;
								case 2:
									view.SetBackgroundResource(Resource.Drawable.partlycloudy2);
									break;
								case 3:
									view.SetBackgroundResource(Resource.Drawable.partlycloudy3);
									break;
								default:
									view.SetBackgroundResource(Resource.Drawable.partlycloudy);
									break;
							}

							break;

						case "1006":
							view.SetBackgroundResource(Resource.Drawable.cloudy);
							break;
						case "1009":
							view.SetBackgroundResource(Resource.Drawable.clouedy2);
							break;
						case "1030":
							view.SetBackgroundResource(Resource.Drawable.mist);
							break;
						case "1135":
							view.SetBackgroundResource(Resource.Drawable.fog);
							break;
						case "1282":
						case "1279":
							view.SetBackgroundResource(Resource.Drawable.thunder);
							break;
						case "1258":
						case "1225":
							view.SetBackgroundResource(Resource.Drawable.snowy);
							break;
						case "1195":
						case "1192":
							view.SetBackgroundResource(Resource.Drawable.heavyrain);
							break;
						case "1276":
						case "1273":
							view.SetBackgroundResource(Resource.Drawable.thundershowers);
							break;
						case "1063":
						case "1180":
						case "1183":
							view.SetBackgroundResource(Resource.Drawable.lightrain);
							break;
						case "1186":
						case "1189":
							view.SetBackgroundResource(Resource.Drawable.moderaterain);
							break;
						case "1240":
						case "1243":
						case "1246":
							view.SetBackgroundResource(Resource.Drawable.mildrain);
							break;
						default:
							view.SetBackgroundResource(Resource.Drawable.background);
							break;
					}
				}
				catch (System.Exception)
				{
					// On any failure, a full collection runs and the same call is retried. Each
					// further failure repeats this, recursing once more each time.
					System.GC.Collect();
					SetBackground(view, code);
				}
			}

			/// <summary>
			/// Picks a slider background for a UV value: 0–3, 4–6, 7–8, 9–11 and above 11 each map
			/// to their own drawable. Negative values return null.
			/// </summary>
			public Android.Graphics.Drawables.Drawable ColorUvlightLayout(int uv)
			{
				// Only this first band also checks for a context. The other bands call GetDrawable
				// directly.
				if (uv >= 0 && uv <= 3 && _context != null)
				{
					return _context.GetDrawable(Resource.Drawable.backgourdUvImportant2);
				}

				if (uv > 3 && uv <= 6)
				{
					return _context.GetDrawable(Resource.Drawable.backgourdUvModerate2);
				}

				if (uv > 6 && uv <= 8)
				{
					return _context.GetDrawable(Resource.Drawable.backgourdUvHigh2);
				}

				if (uv > 8 && uv <= 11)
				{
					return _context.GetDrawable(Resource.Drawable.backgourdUvVeryHigh2);
				}

				if (uv > 11)
				{
					return _context.GetDrawable(Resource.Drawable.backgourdUvExtreme2);
				}
				return null;

			}

			/// <summary>
			/// Returns the light text colour for a UV value, using the same bands as the slider
			/// background. Negative values fall through to black.
			/// </summary>
			public string ColorUvlight(int uv)
			{
				if (uv >= 0 && uv <= 3)
				{
					return _context.Resources.GetString(Resource.Color.UvLight_Owal);
				}

				if (uv > 3 && uv <= 6)
				{
					return _context.Resources.GetString(Resource.Color.UvLight_ModerateL);
				}

				if (uv > 6 && uv <= 8)
				{
					return _context.Resources.GetString(Resource.Color.UvLight_highL);
				}

				if (uv > 8 && uv <= 11)
				{
					return _context.Resources.GetString(Resource.Color.UvLight_Veryhigh);
				}

				if (uv > 11)
				{
					return _context.Resources.GetString(Resource.Color.Uvexteme);
				}
				return "#000000";
			}

			/// <summary>
			/// Returns the dark text colour counterpart for the same UV bands, also falling back to
			/// black for negative values.
			/// </summary>
			public string ColorUvdark(int uv)
			{
				if (uv >= 0 && uv <= 3)
				{
					return _context.Resources.GetString(Resource.Color.UvDark_Important);
				}

				if (uv > 3 && uv <= 6)
				{
					return _context.Resources.GetString(Resource.Color.UvDark_Moderate);
				}

				if (uv > 6 && uv <= 8)
				{
					return _context.Resources.GetString(Resource.Color.Uvhigh);
				}

				if (uv > 8 && uv <= 11)
				{
					return _context.Resources.GetString(Resource.Color.UvDark_Veryhigh);
				}

				if (uv > 11)
				{
					return _context.Resources.GetString(Resource.Color.UvDark_exteme);
				}
				return "#000000";
			}

			/// <summary>
			/// Returns the localised UV level label for the same bands, or an empty string for a
			/// negative value.
			/// </summary>
			public string UV_Level(int uv)
			{
				if (uv >= 0 && uv <= 3)
				{
					return _context.Resources.GetString(Resource.String.impotant);
				}

				if (uv > 3 && uv <= 6)
				{
					return _context.Resources.GetString(Resource.String.moderate);
				}

				if (uv > 6 && uv <= 8)
				{
					return _context.Resources.GetString(Resource.String.high);
				}

				if (uv > 8 && uv <= 11)
				{
					return _context.Resources.GetString(Resource.String.veryHigh);
				}

				if (uv > 11)
				{
					return _context.Resources.GetString(Resource.String.extreme);
				}
				return "";
			}

			/// <summary>
			/// Colour band for a whole-degree Celsius value: at or below 0, then 1–10, 11–20,
			/// 21–30, 31–40 and above 40. Every integer falls in one of these bands.
			/// </summary>
			public string ColorTemperature(int celsius)
			{
				if (celsius <= 0)
				{
					return "#5a5a8b";
				}

				if (celsius > 0 && celsius <= 10)
				{
					return "#d3d3ff";
				}

				if (celsius > 10 && celsius <= 20)
				{
					return "#65D5DD";
				}

				if (celsius > 20 && celsius <= 30)
				{
					return "#FFBF86";
				}

				if (celsius > 30 && celsius <= 40)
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
			/// Colour for a wind speed in km/h, reusing the UV colour resources. The bands are
			/// 0–20, 21–30, 31–50, 51–80 and above 80; negative speeds fall back to the last
			/// colour.
			/// </summary>
			public string ColorWind(int wind)
			{
				if (wind >= 0 && wind <= 20)
				{
					return _context.Resources.GetString(Resource.Color.UvDark_Important);
				}

				if (wind > 20 && wind <= 30)
				{
					return _context.Resources.GetString(Resource.Color.UvDark_Moderate);
				}

				if (wind > 30 && wind <= 50)
				{
					return _context.Resources.GetString(Resource.Color.Uvhigh);
				}

				if (wind > 50 && wind <= 80)
				{
					return _context.Resources.GetString(Resource.Color.UvDark_Veryhigh);
				}

				if (wind > 80)
				{
					return _context.Resources.GetString(Resource.Color.UvDark_exteme);
				}

				return "#006CA9";
			}

			/// <summary>
			/// Slider background for the same wind bands, reusing the UV drawables. A negative
			/// speed returns null.
			/// </summary>
			public Android.Graphics.Drawables.Drawable ColorWindLayout(int wind)
			{
				if (wind >= 0 && wind <= 20)
				{
					return _context.GetDrawable(Resource.Drawable.backgourdUvImportant2);
				}

				if (wind > 20 && wind <= 30)
				{
					return _context.GetDrawable(Resource.Drawable.backgourdUvModerate2);
				}

				if (wind > 30 && wind <= 50)
				{
					return _context.GetDrawable(Resource.Drawable.backgourdUvHigh2);
				}

				if (wind > 50 && wind <= 80)
				{
					return _context.GetDrawable(Resource.Drawable.backgourdUvVeryHigh2);
				}

				if (wind > 80)
				{
					return _context.GetDrawable(Resource.Drawable.backgourdUvExtreme2);
				}
				return null;

			}

			/// <summary>
			/// Returns the tab label for a page position; it throws for positions outside the label
			/// list.
			/// </summary>
			public string GetHeaderTitle(int position)
			{
				return _items[position];
			}

			/// <summary>
			/// Frees a page the pager no longer holds. The background callback is cleared before
			/// the view is removed.
			/// </summary>
			public override void DestroyItem(ViewGroup container, int position, Object obj)
			{
				UnbindDrawables((View)obj);
				container.RemoveView((View)obj);

				// A full collection is forced only when the destroyed page's position is a
				// multiple of 4: 0, 4, 8 and so on.
				if ((position % 4) == 0)
				{
					System.GC.Collect();
				}
			}

			/// <summary>
			/// Clearing the callback unhooks the background drawable from the view.
			/// </summary>
			public static void UnbindDrawables(View view)
			{
				if (view.Background != null)
				{
					view.Background.SetCallback(null);
				}
			}

			/// <summary>
			/// Builds temperature points for the hours after the last update. Each point is
			/// labelled with its hour and coloured by its Celsius band; the step is 1 for today and
			/// 2 for other days.
			/// </summary>
			private async Task<Microcharts.Entry[]> SetTempChart(Forecastday forecast, bool firstDay)
			{
				var entries = new List<Microcharts.Entry>();

				bool celsius;
				bool TimeFormat;

				// The preferences are read again here rather than taken from the adapter's fields,
				// so the chart uses the settings current at the time it is built.
				using (var prefs = PreferenceManager.GetDefaultSharedPreferences(_context))
				{
					celsius = prefs.GetBoolean("celsius_Settings", true);
					TimeFormat = prefs.GetBoolean("T24Clock_Settings", true);
				}


				var currentCulture = CultureInfo.CurrentCulture;
				// The loop has no increment clause; the step at its end chooses 1 or 2.
				for (var i = 0; i < forecast.hour.Count;)
				{
					var date = DateTime.ParseExact(forecast.hour[i].time, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
					// With an Arabic UI, hours are formatted with en-US. From then on, the labels
					// use en-US for the rest of the loop.
					if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ar")
					{
						date = DateTime.ParseExact(forecast.hour[i].time, "yyyy-MM-dd HH:mm", new CultureInfo("en-US", false));
						currentCulture = new CultureInfo("en-US", false);
					}
					var hourText = date.ToString(TimeFormat ? "H:mm" : "h tt", currentCulture);

					// Keeps only hours strictly after the last update time, the same cut-off as
					// the hourly rows on page 0.
					if (DateTime.Compare(DateTime.ParseExact(_currentWeather.last_updated, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), date) < 0)
					{

						if (celsius)
						{
							var valueLabel = Convert.ToInt32(forecast.hour[i].temp_c);
							var myEn = new Microcharts.Entry(Convert.ToInt32(forecast.hour[i].temp_c))
							{
								Label = hourText,
								ValueLabel = valueLabel + "°",
								Color = SkiaSharp.SKColor.Parse(ColorTemperature(Convert.ToInt32(forecast.hour[i].temp_c)))
							};
							entries.Add(myEn);
						}

						else
						{
							var valueLabel = Convert.ToInt32(forecast.hour[i].temp_f);
							// The Fahrenheit colour is converted back to Celsius with integer
							// math: 77 gives (77 - 32) * 5 / 9 = 225 / 9 = 25, which is in the
							// 21–30 band.
							var myEn = new Microcharts.Entry(Convert.ToInt32(forecast.hour[i].temp_f))
							{
								Label = hourText,
								ValueLabel = valueLabel + "℉",
								Color = SkiaSharp.SKColor.Parse(ColorTemperature((valueLabel - 32) * 5 / 9))
							};
							entries.Add(myEn);
						}
					}
					if (firstDay)
					{
						i += 1;
					}
					else
					{
						i += 2;
					}
				}
				return entries.ToArray();
			}

			/// <summary>
			/// Builds wind points after the last update, with the same hour labels and step rule as
			/// the temperature chart.
			/// </summary>
			private async Task<Microcharts.Entry[]> SetWindChart(Forecastday forecast, bool firstDay)
			{
				var entries = new List<Microcharts.Entry>();

				bool kilometers;
				bool TimeFormat;

				using (var prefs = PreferenceManager.GetDefaultSharedPreferences(_context))
				{
					kilometers = prefs.GetBoolean("kilometers_Settings", true);
					TimeFormat = prefs.GetBoolean("T24Clock_Settings", true);
				}


				var currentCulture = CultureInfo.CurrentCulture;
				for (var i = 0; i < forecast.hour.Count;)
				{
					var date = DateTime.ParseExact(forecast.hour[i].time, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
					if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ar")
					{
						date = DateTime.ParseExact(forecast.hour[i].time, "yyyy-MM-dd HH:mm", new CultureInfo("en-US", false));
						currentCulture = new CultureInfo("en-US", false);
					}
					var hourText = date.ToString(TimeFormat ? "H:mm" : "h tt", currentCulture);

					if (DateTime.Compare(DateTime.ParseExact(_currentWeather.last_updated, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), date) < 0)
					{
						if (kilometers)
						{
							var myEn = new Microcharts.Entry(Convert.ToInt32(forecast.hour[i].wind_kph))
							{
								Label = hourText,
								ValueLabel = Convert.ToInt32(forecast.hour[i].wind_kph).ToString(),
								Color = SkiaSharp.SKColor.Parse(ColorWind(Convert.ToInt32(forecast.hour[i].wind_kph)))
							};
							entries.Add(myEn);
						}

						else
						{
							// Values and labels follow the mph setting, but the colour is always
							// taken from km/h, so a point's colour does not depend on the unit.
							var myEn = new Microcharts.Entry(Convert.ToInt32(forecast.hour[i].wind_mph))
							{
								Label = hourText,
								ValueLabel = Convert.ToInt32(forecast.hour[i].wind_mph).ToString(),
								Color = SkiaSharp.SKColor.Parse(ColorWind(Convert.ToInt32(forecast.hour[i].wind_kph)))
							};
							entries.Add(myEn);
						}
					}
					if (firstDay)
					{
						i += 1;
					}
					else
					{
						i += 2;
					}
				}

				return entries.ToArray();
			}

			/// <summary>
			/// Builds rain-chance points after the last update, with a blank label and a tinted
			/// colour for hours flagged for rain.
			/// </summary>
			private async Task<Microcharts.Entry[]> SetRainChart(Forecastday forecast, bool firstDay)
			{
				var entries = new List<Microcharts.Entry>();

				for (var i = 0; i < forecast.hour.Count;)
				{
					var date = DateTime.ParseExact(forecast.hour[i].time, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
					if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ar")
					{
						date = DateTime.ParseExact(forecast.hour[i].time, "yyyy-MM-dd HH:mm", new CultureInfo("en-US", false));
					}

					if (DateTime.Compare(DateTime.ParseExact(_currentWeather.last_updated, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), date) < 0)
					{
						var color = "#BBEEEE";
						if (forecast.hour[i].will_it_rain == 1)
						{
							color = "#b2b2ff";
						}

						// The point value is the percentage chance; the text label shows it with a
						// percent sign.
						var myEn = new Microcharts.Entry(forecast.hour[i].chance_of_rain)
						{
							Label = " ",
							ValueLabel = forecast.hour[i].chance_of_rain + " %",

							Color = SkiaSharp.SKColor.Parse(color)
						};
						entries.Add(myEn);
					}
					if (firstDay)
					{
						i += 1;
					}
					else
					{
						i += 2;
					}
				}

				return entries.ToArray();
			}

			/// <summary>
			/// Builds precipitation-amount points after the last update; hours flagged for rain get
			/// the second colour.
			/// </summary>
			private async Task<Microcharts.Entry[]> SetprecipitationChanceChart(Forecastday forecast, bool firstDay)
			{
				var entries = new List<Microcharts.Entry>();

				bool TimeFormat;
				using (var prefs = PreferenceManager.GetDefaultSharedPreferences(_context))
				{
					TimeFormat = prefs.GetBoolean("T24Clock_Settings", true);
				}

				var currentCulture = CultureInfo.CurrentCulture;
				for (var i = 0; i < forecast.hour.Count;)
				{
					var hourdatetime = DateTime.ParseExact(forecast.hour[i].time, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
					if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ar")
					{
						hourdatetime = DateTime.ParseExact(forecast.hour[i].time, "yyyy-MM-dd HH:mm", new CultureInfo("en-US", false));
						currentCulture = new CultureInfo("en-US", false);
					}

					var dat = DateTime.Compare(DateTime.ParseExact(_currentWeather.last_updated, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), hourdatetime);


					var time = hourdatetime.ToString(TimeFormat ? "H:mm" : "h tt", currentCulture);
					if (dat < 0)
					{
						var color = "#BBEEEE";
						if (forecast.hour[i].will_it_rain == 1)
						{
							color = "#b2b2ff";
						}

						// The value and label come from the same float, and the label uses the
						// invariant culture, so its decimal point does not depend on the locale.
						var myEn = new Microcharts.Entry((float)forecast.hour[i].precip_mm)
						{
							Label = time,
							ValueLabel = ((float)forecast.hour[i].precip_mm).ToString(CultureInfo.InvariantCulture),
							Color = SkiaSharp.SKColor.Parse(color)
						};
						entries.Add(myEn);
					}
					if (firstDay)
					{
						i += 1;
					}
					else
					{
						i += 2;
					}
				}

				return entries.ToArray();
			}

			/// <summary>
			/// Builds snow-chance points after the last update; hours flagged for snow get a
			/// different colour.
			/// </summary>
			private async Task<Microcharts.Entry[]> SetSnowChanceChart(Forecastday forecast, bool firstDay)
			{
				var entries = new List<Microcharts.Entry>();

				bool TimeFormat;

				using (var prefs = PreferenceManager.GetDefaultSharedPreferences(_context))
				{
					TimeFormat = prefs.GetBoolean("T24Clock_Settings", true);
				}

				var currentCulture = CultureInfo.CurrentCulture;
				for (var i = 0; i < forecast.hour.Count;)
				{
					var hourdatetime = DateTime.ParseExact(forecast.hour[i].time, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
					if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ar")
					{
						hourdatetime = DateTime.ParseExact(forecast.hour[i].time, "yyyy-MM-dd HH:mm", new CultureInfo("en-US", false));
						currentCulture = new CultureInfo("en-US", false);
					}

					var dat = DateTime.Compare(DateTime.ParseExact(_currentWeather.last_updated, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), hourdatetime);


					var time = hourdatetime.ToString(TimeFormat ? "H:mm" : "h tt", currentCulture);
					if (dat < 0)
					{
						var color = "#BBEEEE";
						if (forecast.hour[i].will_it_snow == 1)
						{
							color = "#ffffff";
						}

						var myEn = new Microcharts.Entry(forecast.hour[i].chance_of_snow)
						{
							Label = time,
							ValueLabel = forecast.hour[i].chance_of_snow + " %",
							Color = SkiaSharp.SKColor.Parse(color)
						};
						entries.Add(myEn);
					}
					if (firstDay)
					{
						i += 1;
					}
					else
					{
						i += 2;
					}
				}

				return entries.ToArray();
			}

			/// <summary>
			/// Two donut slices that always add up to 100: humidity 70 gives slices of 70 and 30.
			/// </summary>
			private async Task<Microcharts.Entry[]> SetHumidityChart(int humidity)
			{
				var polarColor = _context.Resources.GetString(Resource.Color.UvLight_Moderate);

				// The colour bands are 35 or less for the default, 36–59 for the second colour,
				// and 60 or more for the fixed colour below.
				if (humidity > 35 && humidity < 60)
				{
					polarColor = _context.Resources.GetString(Resource.Color.UvLight_Owal);
				}

				if (humidity >= 60)
				{
					polarColor = "#B3B2CCEE";
				}

				return new[]
				{
					new Microcharts.Entry(humidity)
					{
						Color = SkiaSharp.SKColor.Parse(polarColor)
					},
					new Microcharts.Entry(100 - humidity)
					{
						Color = SkiaSharp.SKColor.Parse("#40ededed")
					}

				};
			}


			/// <summary>
			/// A two-slice donut of the average rain chance over rain-flagged hours from now on,
			/// plus its remainder to 100.
			/// </summary>
			private Microcharts.Entry[] SetRainRadionsChart(List<Hour> hours)
			{
				// Counts hours at or after now (>= 0), while the slider checks use > 0. An empty
				// match gives 0, which yields slices of 0 and 100.
				var chancesofRain = (int)hours.Where(p => p.will_it_rain == 1 && (DateTime.ParseExact(p.time, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) - DateTime.Now).TotalHours >= 0).Select(p => p.chance_of_rain).DefaultIfEmpty(0).Average(x => x);

				return new[]
				{
					new Microcharts.Entry(chancesofRain)
					{
						Color = SkiaSharp.SKColor.Parse("#B3c1c1ff")
					},
					new Microcharts.Entry(100-chancesofRain)
					{
						Color = SkiaSharp.SKColor.Parse("#40ededed")
					}

				};
			}

			/// <summary>
			/// Sets the air image and the slice colour from the AQI bands, then returns the index
			/// slice and a remainder slice.
			/// </summary>
			private async Task<Microcharts.Entry[]> SetAirChart(int airIndex, ImageView airPic)
			{
				var polarColor = _context.Resources.GetString(Resource.Color.UvLight_Owal);
				airPic.SetImageResource(Resource.Drawable.cloudy_Air);

				//Aqi: 0-50 => Good
				//Aqi: 51-100 => Moderate
				//Aqi: 101-150 => UnHealthy for senstive Groups
				//Aqi: 151-200 => Unhealthy
				//Aqi: 201-300 => Very Unhealthy
				//Aqi: 301-500 => Hazardous

				if (airIndex > 50 && airIndex <= 100)
				{
					airPic.SetImageResource(Resource.Drawable.mist_Air);
					polarColor = _context.Resources.GetString(Resource.Color.UvLight_ModerateL);
				}

				// Everything above 100 gets the third image and colour.
				if ((airIndex > 100 && airIndex < 150) || airIndex >= 150)
				{
					airPic.SetImageResource(Resource.Drawable.background_Air);
					polarColor = "#B3FFBF86";
				}

				// At 150 and above, the colour is replaced again while the image stays.
				if (airIndex >= 150)
				{
					polarColor = "#B3E52B50";
				}

				// The remainder fills up to 250 and is clamped at 0: an index of 80 gives slices
				// of 80 and 170, and an index of 300 gives 300 and 0.
				return new[]
				{
					new Microcharts.Entry(airIndex)
					{
						Color = SkiaSharp.SKColor.Parse(polarColor)
					},
					new Microcharts.Entry(Math.Max(0, 250-airIndex))
					{
						Color = SkiaSharp.SKColor.Parse("#40ededed")
					}

				};
			}

		}
	}
}
