/*
 * Defines two dialog fragments that edit values in the default SharedPreferences, committing each
 * change as soon as the user touches a control. NotificationDialog sets alert thresholds for high
 * temperature, low temperature and wind speed, plus snow, vibrate and enable flags, and a
 * notification time chosen through TimePickerFragment. SettingsDialog sets three pairs of unit
 * flags: Celsius or Fahrenheit, kilometres or miles, and 24-hour or 12-hour clock. The thresholds
 * are always stored as Celsius and km/h; the unit flags only change how NotificationDialog labels
 * them.
 */
using System;
using System.Globalization;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Android.Graphics.Drawables;
using Android.Preferences;
using Android.App;
using Android.Content;
using Android.Graphics;
using Microcharts;
using Microcharts.Droid;
using SkiaSharp;
using System.Linq;
using APIXULib;
using Android.Content.Res;
using Debug = System.Diagnostics.Debug;
using Firebase.Analytics;
using Java.Lang;

namespace zeusWeather
{
    /// <summary>
    /// Implements IOnTimeSetListener so that it can pass itself to TimePickerFragment as the
    /// receiver of the chosen hour and minute.
    /// </summary>
    internal class NotificationDialog : Android.Support.V4.App.DialogFragment, TimePickerDialog.IOnTimeSetListener
    {
        /// <summary>
        /// This casts the host on every access, so it works only while the fragment is attached to
        /// a MainActivity; any other host makes the cast throw.
        /// </summary>
        private MainActivity _mContextActivity => (MainActivity)Activity;
        private ISharedPreferences _prefs;
        /// <summary>
        /// The inflated view is kept so that OnTimeSet can find the time button later.
        /// </summary>
        private View _view;

        public NotificationDialog()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _prefs = PreferenceManager.GetDefaultSharedPreferences(_mContextActivity);

           

            base.OnCreateView(inflater, container, savedInstanceState);
            _view = inflater.Inflate(Resource.Layout.NotificationDialog, container, false);

            var cancelButton = _view.FindViewById<Button>(Resource.Id.CancelButton);
            cancelButton.Click += CancelButton_Click;

            var seekBarTempH = _view.FindViewById<SeekBar>(Resource.Id.notificationHTempSeekBar);
            var textTempH = _view.FindViewById<TextView>(Resource.Id.notificationHTempTxt);

            var seekBarTempMin = _view.FindViewById<SeekBar>(Resource.Id.notificationLTempSeekBar);
            var textTempMin = _view.FindViewById<TextView>(Resource.Id.notificationLTempTxt);

            // The unit flags are read once here and captured by the handlers below, so a unit
            // change made while this dialog is open does not alter its labels.
            var celsius = _prefs.GetBoolean("celsius_Settings", true);
            var kilometers = _prefs.GetBoolean("kilometers_Settings", true);

            var seekBarWindPower = _view.FindViewById<SeekBar>(Resource.Id.notificationWindPowerSeekBar);
            var textWindPower = _view.FindViewById<TextView>(Resource.Id.notificationWindPowerTxt);

            if (celsius)
            {
                textTempH.Text = _prefs.GetInt("notification_H_Tempr", 35) + "°";
                textTempMin.Text = _prefs.GetInt("notification_L_Tempr", -1) + "°";
            }
            else
            {
                // This is integer arithmetic that truncates toward zero. The default 35 gives
                // 35*9/5+32 = 95, and -1 gives -9/5 = -1, then 31.
                textTempH.Text = (_prefs.GetInt("notification_H_Tempr", 35) * 9 / 5 + 32) + "℉";
                textTempMin.Text = (_prefs.GetInt("notification_L_Tempr", -1) * 9 / 5 + 32) + "℉";
            }

            if (kilometers)
            {
                textWindPower.Text = _prefs.GetInt("notification_Wind_Speed", 80).ToString() + _mContextActivity.Resources.GetString(Resource.String.kilometers_hour);
            }
            else
            {
                // Miles per hour come from km/h times 0.62, rounded to the nearest integer, so the
                // default 80 shows 49.6 rounded to 50.
                textWindPower.Text = Convert.ToInt32((_prefs.GetInt("notification_Wind_Speed", 80) * 0.62)).ToString() + _mContextActivity.Resources.GetString(Resource.String.miles_hour);
            }
            //get from the settings
            seekBarTempH.Progress = _prefs.GetInt("notification_H_Tempr", 35);
            // The low-temperature bar is offset by 40, so progress 0 means -40 and the default -1
            // sits at 39. The handler below subtracts the same 40.
            seekBarTempMin.Progress = _prefs.GetInt("notification_L_Tempr", -1) + 40;
            seekBarWindPower.Progress = _prefs.GetInt("notification_Wind_Speed", 80);

            seekBarTempH.ProgressChanged += delegate (object sender, SeekBar.ProgressChangedEventArgs e)
            {
                // FromUser filters out the progress values set programmatically above, so opening
                // the dialog writes nothing back.
                if (e.FromUser)
                {
                    if (celsius)
                    {
                        textTempH.Text = e.Progress + "°";
                    }
                    else
                    {
                        textTempH.Text = (e.Progress * 9 / 5 + 32) + "℉";

                    }

                    // The raw progress is stored as Celsius whichever unit is displayed.
                    _prefs.Edit().PutInt("notification_H_Tempr", e.Progress).Commit();
                }
            };


            seekBarTempMin.ProgressChanged += delegate (object sender, SeekBar.ProgressChangedEventArgs e)
            {
                if (e.FromUser)
                {
                    if (celsius)
                    {
                        textTempMin.Text = (e.Progress - 40) + "°";
                    }
                    else
                    {
                        textTempMin.Text = ((e.Progress - 40) * 9 / 5 + 32) + "℉";

                    }

                    // This removes the offset again, so for example progress 45 is stored as 5.
                    _prefs.Edit().PutInt("notification_L_Tempr", e.Progress - 40).Commit();
                }
            };

            seekBarWindPower.ProgressChanged += delegate (object sender, SeekBar.ProgressChangedEventArgs e)
            {
                if (e.FromUser)
                {
                    if (kilometers)
                    {
                        textWindPower.Text = e.Progress + _mContextActivity.Resources.GetString(Resource.String.kilometers_hour);
                    }
                    else
                    {
                        textWindPower.Text = Convert.ToInt32(e.Progress * 0.62) + _mContextActivity.Resources.GetString(Resource.String.miles_hour);
                    }

                    // Wind is stored in km/h even when miles are shown, for example progress 100
                    // shows 62 mph but stores 100.
                    _prefs.Edit().PutInt("notification_Wind_Speed", e.Progress).Commit();
                }
            };

            var snowNotification = _view.FindViewById<CheckBox>(Resource.Id.NotificationSnowCheckBox);
            snowNotification.Checked = _prefs.GetBoolean("notification_Snow_State", true);
            // Click fires after the box has toggled, so Checked already holds the new state that
            // gets stored.
            snowNotification.Click += delegate
            {
                if (snowNotification.Checked)
                {
                    _prefs.Edit().PutBoolean("notification_Snow_State", true).Commit();
                }
                else
                {
                    _prefs.Edit().PutBoolean("notification_Snow_State", false).Commit();
                }
            };

            var notifyVibrate = _view.FindViewById<CheckBox>(Resource.Id.NotificationVibrateCheckBox);
            notifyVibrate.Checked = _prefs.GetBoolean("Notify_Vibrate", false);
            notifyVibrate.Click += delegate
            {
                if (notifyVibrate.Checked)
                {
                    _prefs.Edit().PutBoolean("Notify_Vibrate", true).Commit();
                }
                else
                {
                    _prefs.Edit().PutBoolean("Notify_Vibrate", false).Commit();
                }
            };

            var checkbox = _view.FindViewById<CheckBox>(Resource.Id.NotificationEnablecheckBox);
            // Notifications start enabled when no value has been saved yet, while vibration starts
            // off.
            checkbox.Checked = _prefs.GetBoolean("notification_Time_State", true);
            checkbox.Click += delegate
            {
                if (checkbox.Checked)
                {
                    _prefs.Edit().PutBoolean("notification_Time_State", true).Commit();
                }
                else
                {
                    _prefs.Edit().PutBoolean("notification_Time_State", false).Commit();
                }
            };

            var timeView = _view.FindViewById<Button>(Resource.Id.TimerPickerbutton);
            timeView.Click += (c, e) =>
            {
                ShowTimePickerDialog();
            };

            //get from the settings
            var timeDateNotification = DateTime.ParseExact(_prefs.GetString("notification_Time", "8:00"), "H:m", CultureInfo.InvariantCulture);

            // The 24-hour form shows HH:mm, for example 08:00, and the 12-hour form appends an
            // AM/PM designator. The H:m parse accepts both the default "8:00" and the unpadded
            // form written by OnTimeSet.
            timeView.Text = timeDateNotification.ToString(_prefs.GetBoolean("T24Clock_Settings", true)
                ? "HH:mm"
                : "hh:mm tt");

           return _view;
        }

        /// <summary>
        /// Every change has already been committed, so dismissing has nothing to undo.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            Dismiss();
        }

        private void ShowTimePickerDialog()
        {
          
            // Re-reading the preference here picks up any time chosen since the view was created.
            var timeDateNotification = DateTime.ParseExact(
                PreferenceManager.GetDefaultSharedPreferences(_mContextActivity)
                    .GetString("notification_Time", "8:00"), "H:m",
                CultureInfo.InvariantCulture);
          
            // The hour is taken through the "HH" format, giving 0–23, and the minute through "mm".
            // Passing this dialog makes it the time-set listener.
            var fragment = new TimePickerFragment(
                _mContextActivity,
                Convert.ToInt32(timeDateNotification.ToString("HH")),
                Convert.ToInt32(timeDateNotification.ToString("mm")), this);

            fragment.Show(FragmentManager, null);
        }


        public void OnTimeSet(TimePicker view, int hourOfDay, int minute)
        {
            // The hour and minute form unpadded text, for example 7 and 5 become "7:5". That text
            // is parsed and saved in the same H:m form.
            var timeNotifyDate = DateTime.ParseExact(hourOfDay + ":" + minute,
                "H:m", CultureInfo.InvariantCulture);

            var pref = PreferenceManager.GetDefaultSharedPreferences(_mContextActivity);

            pref.Edit().PutString("notification_Time", timeNotifyDate.ToString("H:m")).Commit();

            var timeView = _view.FindViewById<Button>(Resource.Id.TimerPickerbutton);
            timeView.Text = timeNotifyDate.ToString(pref.GetBoolean("T24Clock_Settings", true)
                ? "HH:mm"
                : "hh:mm tt");
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // RequestFeature has to run before base.OnActivityCreated, because that call sets the
            // dialog's content view and Android rejects window features requested afterwards.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            base.OnActivityCreated(savedInstanceState);

            // set the animation
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;
            // A semi-transparent gray color resource replaces the default dialog background.
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Resources.GetColor(Resource.Color.grayTrans)));
        }

    }

    /// <summary>
    /// Each unit choice is stored as two complementary booleans, and every radio handler writes
    /// both of them with two separate commits so the pair agrees. The defaults (Celsius, kilometres
    /// and a 24-hour clock set true, their partners false) decide what is checked on first use.
    /// </summary>
    internal class SettingsDialog : Android.Support.V4.App.DialogFragment
    {
        private MainActivity _mContextActivity => (MainActivity)Activity;
        private ISharedPreferences _prefs;

        public SettingsDialog()
        {
        }

        private View _view;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _prefs = PreferenceManager.GetDefaultSharedPreferences(_mContextActivity);

            base.OnCreateView(inflater, container, savedInstanceState);
            _view = inflater.Inflate(Resource.Layout.MySettingsDialog, container, false);

            var buttonOk = _view.FindViewById<Button>(Resource.Id.buttonOk);
            // The OK button only dismisses the dialog, because every selection was committed when
            // it was clicked.
            buttonOk.Click += CancelButton_Click;

            //Celsius - Fahrenheit buttons
            var radioCelsius = _view.FindViewById<RadioButton>(Resource.Id.radioCelsius);
            radioCelsius.Checked = _prefs.GetBoolean("celsius_Settings", true);

            // A handler acts only when its own button ends up checked, so clicking an
            // already-selected option rewrites the same values.
            radioCelsius.Click += delegate
            {
                if (radioCelsius.Checked)
                {
                    _prefs.Edit().PutBoolean("celsius_Settings", true).Commit();
                    _prefs.Edit().PutBoolean("fahrenheit_Settings", false).Commit();

                    return;
                }
            };

            var radioFahrenheit = _view.FindViewById<RadioButton>(Resource.Id.radioFahrenheit);
            radioFahrenheit.Checked = _prefs.GetBoolean("fahrenheit_Settings", false);

            radioFahrenheit.Click += delegate
            {
                if (radioFahrenheit.Checked)
                {
                    _prefs.Edit().PutBoolean("celsius_Settings", false).Commit();
                    _prefs.Edit().PutBoolean("fahrenheit_Settings", true).Commit();
                }
            };

            //Kilometers - Miles buttons
            var radioKilometers = _view.FindViewById<RadioButton>(Resource.Id.radioKilometers);
            radioKilometers.Checked = _prefs.GetBoolean("kilometers_Settings", true);

            radioKilometers.Click += delegate
            {
                if (radioKilometers.Checked)
                {
                    _prefs.Edit().PutBoolean("kilometers_Settings", true).Commit();
                    _prefs.Edit().PutBoolean("miles_Settings", false).Commit();


                }
            };

            var radioMiles = _view.FindViewById<RadioButton>(Resource.Id.radioMiles);
            radioMiles.Checked = _prefs.GetBoolean("miles_Settings", false);

            radioMiles.Click += delegate
            {
                if (radioMiles.Checked)
                {
                    _prefs.Edit().PutBoolean("kilometers_Settings", false).Commit();
                    _prefs.Edit().PutBoolean("miles_Settings", true).Commit();


                }
            };


            //24h - 12h clock buttons
            var radioT24Clock = _view.FindViewById<RadioButton>(Resource.Id.radioT24Clock);
            radioT24Clock.Checked = _prefs.GetBoolean("T24Clock_Settings", true);

            radioT24Clock.Click += delegate
            {
                if (radioT24Clock.Checked)
                {
                    _prefs.Edit().PutBoolean("T24Clock_Settings", true).Commit();
                    _prefs.Edit().PutBoolean("T12Clock_Settings", false).Commit();
                }
            };

            var radioT12Clock = _view.FindViewById<RadioButton>(Resource.Id.radioT12Clock);
            radioT12Clock.Checked = _prefs.GetBoolean("T12Clock_Settings", false);

            radioT12Clock.Click += delegate
            {
                if (radioT12Clock.Checked)
                {
                    _prefs.Edit().PutBoolean("T24Clock_Settings", false).Commit();
                    _prefs.Edit().PutBoolean("T12Clock_Settings", true).Commit();
                }
            };

            return _view;
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            Dismiss();
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // This follows the same order as NotificationDialog: the title feature is requested
            // before the base call sets the content view.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            base.OnActivityCreated(savedInstanceState);

            // set the animation
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;

            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Resources.GetColor(Resource.Color.grayTrans)));

        }


    }



}
