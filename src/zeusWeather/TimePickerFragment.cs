/*
 * Shows a TimePickerDialog that starts at the hour and minute given to the constructor, and the
 * listener receives the chosen time. The 24-hour clock is used unless the preference
 * T24Clock_Settings is set to false.
 */
using Android.App;
using Android.OS;
using Android.Preferences;

namespace zeusWeather
{
    public class TimePickerFragment : Android.Support.V4.App.DialogFragment
    {
        private readonly MainActivity _activity;
        private readonly int _hour;
        private readonly int _minute;
        private readonly TimePickerDialog.IOnTimeSetListener _listener;

        public TimePickerFragment(MainActivity activity, int hour, int minute, TimePickerDialog.IOnTimeSetListener listener)
        {
            _activity = activity;
            _hour = hour;
            _minute = minute;
            _listener = listener;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(_activity);
            return new TimePickerDialog(_activity, _listener, _hour, _minute, prefs.GetBoolean("T24Clock_Settings", true));
        }
    }
}
