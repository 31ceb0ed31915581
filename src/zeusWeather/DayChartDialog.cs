/*
 * Shows a dialog with six line charts for one forecast day: temperature, wind, visibility, snow
 * chance, rain chance and precipitation. The constructor keeps the day and reads preferences.
 * OnCreateView samples every second hourly record into parallel Entry arrays, choosing units, time
 * format and colours from the user's settings. Each array feeds one LineChart set on a ChartView
 * in the inflated layout. Some rows are hidden when no sampled hour flags rain or snow.
 * ColorTemperature and ColorWind map integer values to hex colour strings by band.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Microcharts;
using Microcharts.Droid;
using Newtonsoft.Json;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using APIXULib;
using Android.Preferences;
using zeusWeather.Additional_Activity;

namespace zeusWeather
{
    /// <summary>
    /// Receives its activity and forecast day through the constructor, not through fragment
    /// arguments.
    /// </summary>
    internal class DayChartDialog : DialogFragment
    {
        private readonly MainActivity _mContextActivity;
        private readonly ISharedPreferences _prefs;
        private readonly Forecastday _forecastDay;

        /// <summary>
        /// Names from the saved custom location list, filled once in the constructor; the list
        /// stays empty when nothing is saved.
        /// </summary>
        public readonly List<string> LocationNameList = new List<string>();

        /// <summary>
        /// Static label size shared by every chart and every instance; it is 25 until a constructor
        /// recalculates it from screen density.
        /// </summary>
        public static int TextSizeChart = 25;

        public DayChartDialog(MainActivity activity, Forecastday forecastday)
        {
            _mContextActivity = activity;
            _forecastDay = forecastday;

            // Kept for the unit and clock settings read when the view is created.
            _prefs = PreferenceManager.GetDefaultSharedPreferences(_mContextActivity);

            // The list is stored as JSON of LocationInfo, and the text "null" marks that none was
            // saved.
            var locationList = _prefs.GetString("location_custom_list", "null");
            if (locationList != "null")
            {
                var localLocationList = JsonConvert.DeserializeObject<List<LocationInfo>>(locationList);

                foreach (var locationInfo in localLocationList)
                {
                    LocationNameList.Add(locationInfo.LocationName);
                }
            }

            // Converts 15 density-independent units to pixels, e.g. a density of 2.0 gives 30.
            TextSizeChart = (int)(15 * activity.Resources.DisplayMetrics.Density);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var v = inflater.Inflate(Resource.Layout.dailyDataDialog, container, false);

            var cancel = v.FindViewById<Button>(Resource.Id.cancel);

            cancel.Click += CancelButton_Click;

            using (var textDate = v.FindViewById<TextView>(Resource.Id.textDate))
            {
                // Appends the weekday and day number to the label's layout text, e.g. "Monday,
                // 07".
                DateTime forecastDate = DateTime.ParseExact(_forecastDay.date, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                textDate.Text = textDate.Text + forecastDate.ToString("dddd", CultureInfo.CurrentCulture) + ", " + forecastDate.ToString("dd", CultureInfo.CurrentCulture);
            }

            // All three default to true when unset, whereas the widget reads T24Clock_Settings
            // with a default of false.
            var tempC = _prefs.GetBoolean("celsius_Settings", true);
            var windKph = _prefs.GetBoolean("kilometers_Settings", true);
            var t24Clock = _prefs.GetBoolean("T24Clock_Settings", true);
            var localeCulture = CultureInfo.CurrentCulture;

            bool isRainExist = false, isSnowExist = false;
            int countLength = 0, entryIndex = 0;
            // Counts the even indices sampled below, ceil(Count / 2): e.g. 24 hourly records give
            // 12 entries, at hours 0, 2, ..., 22. Each iteration of the second loop fills one slot
            // in all six arrays, so their length must match this count exactly.
            for (int i = 0; i < _forecastDay.hour.Count; i += 2)
            {
                countLength += 1;
            }

            var windText = v.FindViewById<TextView>(Resource.Id.windText);
            var visibilityText = v.FindViewById<TextView>(Resource.Id.visibilityText);
            // The unit suffixes on the two headings match the values charted below.
            if (windKph)
            {
                windText.Text = windText.Text + " " + _mContextActivity.Resources.GetString(Resource.String.velocity_kph);
                visibilityText.Text = visibilityText.Text + " " + _mContextActivity.Resources.GetString(Resource.String.distance_km);
            }
            else
            {
                windText.Text = windText.Text + " " + _mContextActivity.Resources.GetString(Resource.String.velocity_mile);
                visibilityText.Text = visibilityText.Text + " " + _mContextActivity.Resources.GetString(Resource.String.distance_mile);
            }

            var entriesTemp = new Entry[countLength];
            var entriesRain = new Entry[countLength];
            var entriesSnow = new Entry[countLength];
            var entriesPrecip = new Entry[countLength];
            var entriesWindKph = new Entry[countLength];
            var entriesVisKm = new Entry[countLength];

            for (int i = 0; i < _forecastDay.hour.Count; i += 2)
            {
                // Hour times arrive in the form yyyy-MM-dd HH:mm.
                DateTime hourD = DateTime.ParseExact(_forecastDay.hour[i].time, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

                // For an Arabic UI the labels are formatted with en-US instead of the device
                // culture; once switched, localeCulture stays en-US for the remaining hours.
                if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ar")
                {
                    hourD = DateTime.ParseExact(_forecastDay.hour[i].time, "yyyy-MM-dd HH:mm", new CultureInfo("en-US", false));
                    localeCulture = new CultureInfo("en-US", false);
                }

                // E.g. 14:00 becomes "14:00" with the 24-hour setting and "2 PM" without it.
                string timeS = hourD.ToString(t24Clock ? "H:mm" : "h tt", localeCulture);

                if (windKph)
                {
                    Entry entryWindKph = new Entry(Convert.ToInt32(_forecastDay.hour[i].wind_kph))
                    {
                        Label = timeS,
                        ValueLabel = Convert.ToInt32(_forecastDay.hour[i].wind_kph).ToString(),
                        Color = SKColor.Parse(ColorWind(Convert.ToInt32(_forecastDay.hour[i].wind_kph)))
                    };
                    entriesWindKph[entryIndex] = entryWindKph;

                    Entry entryVisKm = new Entry(Convert.ToInt32(_forecastDay.hour[i].vis_km))
                    {
                        Label = timeS,
                        ValueLabel = Convert.ToInt32(_forecastDay.hour[i].vis_km).ToString(),
                        Color = SKColor.Parse("#ffffff")
                    };
                    entriesVisKm[entryIndex] = entryVisKm;
                }
                else
                {
                    // Values and labels switch to mph, but the colour still comes from the kph
                    // value, so the colour bands are the same in both units.
                    Entry entryWindKph = new Entry(Convert.ToInt32(_forecastDay.hour[i].wind_mph))
                    {
                        Label = timeS,
                        ValueLabel = Convert.ToInt32(_forecastDay.hour[i].wind_mph).ToString(),
                        Color = SKColor.Parse(ColorWind(Convert.ToInt32(_forecastDay.hour[i].wind_kph)))
                    };
                    entriesWindKph[entryIndex] = entryWindKph;

                    Entry entryVisKm = new Entry(Convert.ToInt32(_forecastDay.hour[i].vis_miles))
                    {
                        Label = timeS,
                        ValueLabel = Convert.ToInt32(_forecastDay.hour[i].vis_miles).ToString(),
                        Color = SKColor.Parse("#ffffff")
                    };
                    entriesVisKm[entryIndex] = entryVisKm;
                }

                if (tempC)
                {
                    var tempVal = Convert.ToInt32(_forecastDay.hour[i].temp_c);

                    Entry entryTemp = new Entry(Convert.ToInt32(_forecastDay.hour[i].temp_c))
                    {
                        Label = timeS,
                        ValueLabel = tempVal + "°",
                        Color = SKColor.Parse(ColorTemperature(Convert.ToInt32(_forecastDay.hour[i].temp_c)))
                    };
                    entriesTemp[entryIndex] = entryTemp;
                }
                else
                {
                    // The colour uses a Celsius value from integer arithmetic that truncates: 77°F
                    // gives (45 * 5) / 9 = 25, which falls in the 20 to 30 band.
                    var tempVal = Convert.ToInt32(_forecastDay.hour[i].temp_f);

                    Entry entryTemp = new Entry(Convert.ToInt32(_forecastDay.hour[i].temp_f))
                    {
                        Label = timeS,
                        ValueLabel = tempVal + "℉",
                        Color = SKColor.Parse(ColorTemperature((tempVal - 32) * 5 / 9))
                    };
                    entriesTemp[entryIndex] = entryTemp;
                }

                // A flag on any one sampled hour is enough to set isRainExist; odd hours are never
                // checked.
                if (_forecastDay.hour[i].will_it_rain == 1)
                {
                    isRainExist = true;
                }
                // The chance of rain is charted as a percentage for every sampled hour, whether or
                // not it is flagged.
                var entryRain = new Entry(_forecastDay.hour[i].chance_of_rain)
                {
                    Label = timeS,
                    ValueLabel = _forecastDay.hour[i].chance_of_rain + " %",
                    Color = SKColor.Parse("#BBEEEE")
                };
                entriesRain[entryIndex] = entryRain;

                // Snow points turn white only for hours flagged will_it_snow; the rest keep the
                // rain colour.
                var colorSnow = "#BBEEEE";
                if (_forecastDay.hour[i].will_it_snow == 1)
                {
                    isSnowExist = true;
                    colorSnow = "#ffffff";
                }
                var entrySnow = new Entry(_forecastDay.hour[i].chance_of_snow)
                {
                    Label = timeS,
                    ValueLabel = _forecastDay.hour[i].chance_of_snow + " %",
                    Color = SKColor.Parse(colorSnow)
                };
                entriesSnow[entryIndex] = entrySnow;

                // Precipitation stays fractional, and the invariant label always uses a dot, e.g.
                // "0.3".
                var entryPrecip = new Entry((float)_forecastDay.hour[i].precip_mm)
                {
                    Label = timeS,
                    ValueLabel = ((float)_forecastDay.hour[i].precip_mm).ToString(CultureInfo.InvariantCulture),
                    Color = SKColor.Parse("#bfc9d3")
                };
                entriesPrecip[entryIndex] = entryPrecip;

                // One slot per sampled hour keeps all six arrays aligned by time.
                entryIndex += 1;
            }

            // All six charts share label size, orientation, a transparent background and straight
            // lines; rain and precipitation labels take their series colour, and the others are
            // white.
            var chartTemp = new LineChart()
            {
                Entries = entriesTemp,
                LabelTextSize = TextSizeChart,
                LabelColor = SKColor.Parse("#ffffff"),
                LabelOrientation = Microcharts.Orientation.Horizontal,
                ValueLabelOrientation = Microcharts.Orientation.Horizontal,
                BackgroundColor = SKColors.Transparent,
                LineMode = LineMode.Straight
            };
            var chartView = v.FindViewById<ChartView>(Resource.Id.chartTemp);
            chartView.Chart = chartTemp;

            var chartWindKph = new LineChart()
            {
                Entries = entriesWindKph,
                LabelTextSize = TextSizeChart,
                LabelColor = SKColor.Parse("#ffffff"),
                LabelOrientation = Microcharts.Orientation.Horizontal,
                ValueLabelOrientation = Microcharts.Orientation.Horizontal,
                BackgroundColor = SKColors.Transparent,
                LineMode = LineMode.Straight
            };
            var chartViewWindKph = v.FindViewById<ChartView>(Resource.Id.chartWindKph);
            chartViewWindKph.Chart = chartWindKph;

            var chartVisKm = new LineChart()
            {
                Entries = entriesVisKm,
                LabelTextSize = TextSizeChart,
                LabelColor = SKColor.Parse("#ffffff"),
                LabelOrientation = Microcharts.Orientation.Horizontal,
                ValueLabelOrientation = Microcharts.Orientation.Horizontal,
                BackgroundColor = SKColors.Transparent,
                LineMode = LineMode.Straight
            };
            var chartViewVisKm = v.FindViewById<ChartView>(Resource.Id.chartVisKm);
            chartViewVisKm.Chart = chartVisKm;

            var chartSnow = new LineChart()
            {
                Entries = entriesSnow,
                LabelTextSize = TextSizeChart,
                LabelColor = SKColor.Parse("#ffffff"),
                LabelOrientation = Microcharts.Orientation.Horizontal,
                ValueLabelOrientation = Microcharts.Orientation.Horizontal,
                BackgroundColor = SKColors.Transparent,
                LineMode = LineMode.Straight
            };
            var chartViewSnow = v.FindViewById<ChartView>(Resource.Id.chartSnow);
            chartViewSnow.Chart = chartSnow;

            var chartRain = new LineChart()
            {
                Entries = entriesRain,
                LabelTextSize = TextSizeChart,
                LabelColor = SKColor.Parse("#BBEEEE"),
                LabelOrientation = Microcharts.Orientation.Horizontal,
                ValueLabelOrientation = Microcharts.Orientation.Horizontal,
                BackgroundColor = SKColors.Transparent,
                LineMode = LineMode.Straight
            };
            var chartViewRain = v.FindViewById<ChartView>(Resource.Id.chartRain);
            chartViewRain.Chart = chartRain;

            var chartPrecip = new LineChart()
            {
                Entries = entriesPrecip,
                LabelTextSize = TextSizeChart,
                LabelColor = SKColor.Parse("#bfc9d3"),
                LabelOrientation = Microcharts.Orientation.Horizontal,
                ValueLabelOrientation = Microcharts.Orientation.Horizontal,
                BackgroundColor = SKColors.Transparent,
                LineMode = LineMode.Straight
            };
            var chartViewPrecip = v.FindViewById<ChartView>(Resource.Id.chartPrecip);
            chartViewPrecip.Chart = chartPrecip;

            var lineVisKm = v.FindViewById<LinearLayout>(Resource.Id.lineVisKm);
            var lineWindKph = v.FindViewById<LinearLayout>(Resource.Id.lineWindKph);
            var linePrecip = v.FindViewById<LinearLayout>(Resource.Id.linePrecip);

            // With no snow flag the lineVisKm row is hidden, and with no rain flag the lineWindKph
            // and linePrecip rows are hidden.
            if (!isSnowExist)
            {
                lineVisKm.Visibility = ViewStates.Gone;
            }

            if (!isRainExist)
            {
                lineWindKph.Visibility = ViewStates.Gone;
                linePrecip.Visibility = ViewStates.Gone;
            }

            return v;
        }

        /// <summary>
        /// Maps whole degrees Celsius to a colour by band: up to 0, then up to 10, 20, 30 and 40,
        /// then above 40. E.g. 25 gives "#FFBF86", and exactly 10 stays in the lower band.
        /// </summary>
        public string ColorTemperature(int celsius)
        {
            if (celsius <= 0)
            {
                return "#5a5a8b";
            }
            else if (celsius > 0 && celsius <= 10)
            {
                return "#6666ff"; //'Blue';
            }
            else if (celsius > 10 && celsius <= 20)
            {
                return "#65D5DD"; //'LightBlue';
            }
            else if (celsius > 20 && celsius <= 30)
            {
                return "#FFBF86"; //'#FFBF86';
            }
            else if (celsius > 30 && celsius <= 40)
            {
                return "#E52B50"; //'Amaranth';
            }
            else if (celsius > 40)
            {
                return "#FF0000"; //'Red';
            }
            else
            {
                return "#006CA9"; //Window_Frame
            }
        }

        /// <summary>
        /// The bands are 1–20, 21–30, 31–50, 51–80 and above 80; zero or a negative value falls
        /// through to "#006CA9", e.g. a calm hour at 0.
        /// </summary>
        public string ColorWind(int wind)
        {
            if (wind > 0 && wind <= 20)
            {
                return "#6666ff"; //'Blue';
            }
            else if (wind > 20 && wind <= 30)
            {
                return "#65D5DD"; //'LightBlue';
            }
            else if (wind > 30 && wind <= 50)
            {
                return "#FFBF86"; //'#FFBF86';
            }
            else if (wind > 50 && wind <= 80)
            {
                return "#E52B50"; //'Amaranth';
            }
            else if (wind > 80)
            {
                return "#FF0000"; //'Red';
            }
            else
            {
                return "#006CA9"; //Window_Frame
            }
        }

        /// <summary>
        /// Wired to the cancel button in OnCreateView; it closes the dialog.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            Dismiss();
        }

        /// <summary>
        /// RequestFeature must come before base.OnActivityCreated, which attaches the dialog's
        /// content, because Android rejects feature requests made after content is added.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            base.OnActivityCreated(savedInstanceState);
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;
            Dialog.Window.SetBackgroundDrawableResource(Resource.Drawable.custom_dialog_bg);
        }
    }
}
