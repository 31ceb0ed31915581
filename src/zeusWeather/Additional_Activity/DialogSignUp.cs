/*
 * Lets the user pick a saved place or search for a new one, then shows its weather. Saved places
 * live in the default preferences as a JSON list under location_custom_list, and the list view is
 * built from them once, when the view is created. A search asks OpenWeatherService.SearchByName,
 * takes the first result and saves it if its name is new. Then, as with a tap on a saved row, the
 * search hands the coordinates to GetWeather and closes the dialog.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using zeusWeather.Openweathe;

namespace zeusWeather.Additional_Activity
{
    public class DialogSignUp : Android.Support.V4.App.DialogFragment
    {
        private readonly MainActivity _activity;
        private readonly string _androidLanguage;

        public DialogSignUp(MainActivity activity, string androidLanguage)
        {
            _activity = activity;
            _androidLanguage = androidLanguage;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.DialogSignUp, container, false);

            var prefs = PreferenceManager.GetDefaultSharedPreferences(_activity);
            // The default is the text null, which DeserializeObject turns into null, so a missing
            // key gives an empty list.
            var locations = JsonConvert.DeserializeObject<List<LocationInfo>>(prefs.GetString("location_custom_list", "null")) ?? new List<LocationInfo>();

            var listView = view.FindViewById<ListView>(Resource.Id.listViewLocations);
            listView.Adapter = new ArrayAdapter<string>(_activity, Android.Resource.Layout.SimpleListItem1, locations.Select(p => p.LocationName).ToList());
            // The names were taken from locations in the same order, so the tapped position
            // indexes the matching entry.
            listView.ItemClick += (sender, e) => ShowWeather(locations[e.Position]);

            var editText = view.FindViewById<EditText>(Resource.Id.editTextLocation);
            view.FindViewById<Button>(Resource.Id.buttonSearch).Click += async (sender, e) =>
            {
                var name = editText.Text.Trim();
                // Trim makes an entry of only spaces count as empty.
                if (name == "")
                {
                    Toast.MakeText(_activity, _activity.Resources.GetString(Resource.String.enter_location_name), ToastLength.Long).Show();
                    return;
                }

                // Only the first match is used; no match or a failed request leaves result null.
                var result = (await new OpenWeatherService(_activity).SearchByName(name, _androidLanguage))?.FirstOrDefault();
                if (result == null)
                {
                    Toast.MakeText(_activity, _activity.Resources.GetString(Resource.String.location_not_found), ToastLength.Long).Show();
                    return;
                }

                // Coordinates are kept as invariant text, so 51.5 stays "51.5" and not "51,5"
                // under a comma locale.
                var location = new LocationInfo
                {
                    LocationName = result.name + ", " + result.region + ", " + result.country,
                    Latitude = result.lat.ToString(CultureInfo.InvariantCulture),
                    Longitude = result.lon.ToString(CultureInfo.InvariantCulture)
                };
                // A place counts as known by its composed name. A repeat is not saved again but is
                // still shown, and the stored entry keeps its first coordinates.
                if (locations.All(p => p.LocationName != location.LocationName))
                {
                    locations.Add(location);
                    prefs.Edit().PutString("location_custom_list", JsonConvert.SerializeObject(locations)).Commit();
                }

                ShowWeather(location);
            };

            view.FindViewById<Button>(Resource.Id.CancelButton).Click += (sender, e) => Dismiss();

            return view;
        }

        private void ShowWeather(LocationInfo location)
        {
            new GetWeather(_activity, location.Latitude, location.Longitude, true).Execute("");
            Dismiss();
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // RequestFeature has to come before base.OnActivityCreated, where DialogFragment sets
            // the dialog's content; Android rejects a feature request made after that.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            base.OnActivityCreated(savedInstanceState);

            // set the animation
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Resources.GetColor(Resource.Color.grayTrans)));
        }
    }
}
