// Stand-in for Android.App and Android.Appwidget of Mono.Android: activities, services, dialogs,
// notifications, pending intents and home-screen widgets, driven by the phone's loop.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Content.PM.LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { }
        public string Resource { get; set; }
    }

    public class Application : ContextWrapper
    {
        internal Application(Phone phone) { AttachedPhone = phone; }
        /// <summary>The application context of the running app process.</summary>
        public static Context Context => Phone.Current.Application;
    }

    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        private bool _finishing;
        /// <summary>The activity's view tree, as SetContentView made it.</summary>
        public FrameLayout Content { get; private set; }

        internal void Attach(Phone phone, Intent intent)
        {
            AttachedPhone = phone;
            Intent = intent;
            Content = new FrameLayout(this);
        }

        internal void PerformCreate()
        {
            // Unlike Android, OnCreate always gets a null bundle, as if the activity were never
            // recreated, and OnCreateOptionsMenu runs straight after it on an empty new Menu.
            OnCreate(null);
            OnCreateOptionsMenu(new Menu());
        }

        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual void OnBackPressed() => Finish();

        public void SetContentView(int layoutResId)
        {
            Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResId, Content, true);
        }

        public void SetContentView(View view)
        {
            Content.RemoveAllViews();
            Content.AddView(view);
        }

        public T FindViewById<T>(int id) where T : View => Content.FindViewById<T>(id);
        public void RunOnUiThread(Action action) => Phone.RunOnUi(action);
        /// <summary>
        /// The body is empty: unlike Android, no permission dialog appears and
        /// OnRequestPermissionsResult is never called.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) { }

        public void Finish()
        {
            if (_finishing) return;
            _finishing = true;
            // Unlike Android, OnPause and OnDestroy run at once inside Finish, with no OnStop, and
            // OnPause runs even when the activity is already paused.
            OnPause();
            OnDestroy();
            Phone.Finished(this);
        }
    }

    public enum StartCommandResult { NotSticky = 2, Sticky = 1 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public abstract class Service : ContextWrapper
    {
        internal void AttachPhone(Phone phone) => AttachedPhone = phone;
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
    }

    /// <summary>
    /// Nothing here overrides OnStartCommand, so starting an IntentService never calls
    /// OnHandleIntent, unlike Android, which runs it on a worker thread for each start.
    /// </summary>
    public abstract class IntentService : Service
    {
        protected abstract void OnHandleIntent(Intent intent);
    }

    public class ActivityManager : Java.Lang.Object
    {
        private readonly Phone _phone;
        internal ActivityManager(Phone phone) { _phone = phone; }

        public IList<RunningServiceInfo> GetRunningServices(int maxNum) => _phone.Services.Keys
            .Select(t => new RunningServiceInfo { Service = new ComponentName(_phone.Application, t.FullName) }).Take(maxNum).ToList();

        public class RunningServiceInfo : Java.Lang.Object
        {
            public ComponentName Service { get; set; }
        }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
        public WindowManagerFlags Flags { get; private set; }
        public Drawable Background { get; private set; }
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        /// <summary>
        /// Always returns true and records nothing; Android throws when a feature is requested
        /// after content has been added.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId) => true;
        public void SetBackgroundDrawable(Drawable drawable) => Background = drawable;
        public void SetBackgroundDrawableResource(int resId) => Background = Application.Context.GetDrawable(resId);
    }

    public class Dialog : Java.Lang.Object
    {
        public Context Context { get; }
        public Window Window { get; } = new Window();
        public View ContentView { get; private set; }

        public Dialog(Context context) { Context = context; }

        public void SetContentView(View view) => ContentView = view;

        public void Show()
        {
            Context.Phone.RunOnUi(() => { if (!Context.Phone.Dialogs.Contains(this)) Context.Phone.Dialogs.Add(this); });
        }

        public void Dismiss()
        {
            Context.Phone.RunOnUi(() => Context.Phone.Dialogs.Remove(this));
        }
    }

    public class DialogClickEventArgs : EventArgs { }

    public class AlertDialog : Dialog
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        public int Icon { get; private set; }
        /// <summary>The positive button: its text and handler.</summary>
        public string ButtonText { get; private set; }
        private EventHandler<DialogClickEventArgs> _handler;
        /// <summary>The negative button's text; pressing it only closes the dialog.</summary>
        public string NegativeButtonText { get; private set; }

        public AlertDialog(Context context) : base(context) { }

        public void SetTitle(string title) => Title = title;
        public void SetMessage(string message) => Message = message;
        public void SetIcon(int resId) => Icon = resId;

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            ButtonText = text;
            _handler = handler;
        }

        /// <summary>
        /// The handler is ignored, so pressing the negative button never calls it, unlike Android.
        /// </summary>
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => NegativeButtonText = text;

        /// <summary>The user presses the positive button.</summary>
        public void PressButton()
        {
            _handler?.Invoke(this, new DialogClickEventArgs());
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            /// <summary>
            /// The theme is ignored, and Create gives a bare AlertDialog; the builder has none of
            /// Android's setters.
            /// </summary>
            public Builder(Context context, int themeResId) { _context = context; }
            public AlertDialog Create() => new AlertDialog(_context);
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        private readonly IOnTimeSetListener _listener;
        public int Hour { get; }
        public int Minute { get; }
        public bool Is24HourView { get; }

        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            _listener = listener;
            Hour = hourOfDay;
            Minute = minute;
            Is24HourView = is24HourView;
        }

        /// <summary>The user sets a time and presses OK.</summary>
        public void SetTime(int hourOfDay, int minute)
        {
            _listener.OnTimeSet(new TimePicker(Context), hourOfDay, minute);
            Dismiss();
        }

        public interface IOnTimeSetListener
        {
            void OnTimeSet(TimePicker view, int hourOfDay, int minute);
        }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 1073741824, UpdateCurrent = 134217728 }

    public class PendingIntent : Java.Lang.Object
    {
        private readonly Phone _phone;
        public Intent Intent { get; private set; }
        private readonly bool _broadcast;

        internal PendingIntent(Phone phone, Intent intent, bool broadcast)
        {
            _phone = phone;
            Intent = intent;
            _broadcast = broadcast;
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            Get(context.Phone, requestCode, intent, flags, false);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            Get(context.Phone, requestCode, intent, flags, true);

        /// <summary>The phone keeps one PendingIntent per request code and intent, extras aside; UpdateCurrent gives it the new extras.</summary>
        private static PendingIntent Get(Phone phone, int requestCode, Intent intent, PendingIntentFlags flags, bool broadcast)
        {
            var key = broadcast + " " + requestCode + " " + intent;
            lock (phone.PendingIntents)
            {
                if (!phone.PendingIntents.TryGetValue(key, out var pending))
                    phone.PendingIntents[key] = pending = new PendingIntent(phone, intent, broadcast);
                else if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                    pending.Intent = intent;
                return pending;
            }
        }

        /// <summary>Performs the operation, as when the user taps what holds it.</summary>
        public void Send()
        {
            // OneShot is not honoured here: Send can run the same intent any number of times,
            // while Android lets a one-shot pending intent be sent only once.
            if (_broadcast) _phone.SendBroadcast(Intent);
            else _phone.StartActivity(Intent);
        }
    }

    public class Notification : Java.Lang.Object
    {
        public int SmallIcon { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public PendingIntent ContentIntent { get; private set; }
        public bool AutoCancel { get; private set; }
        public long[] Vibrate { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _n = new Notification();
            public Builder(Context context) { }
            public Builder SetSmallIcon(int icon) { _n.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { _n.Title = title; return this; }
            public Builder SetContentText(string text) { _n.Text = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _n.AutoCancel = autoCancel; return this; }
            public Builder SetVibrate(long[] pattern) { _n.Vibrate = pattern; return this; }
            /// <summary>
            /// Build returns the same Notification each time it is called, so later builder calls
            /// change notifications already built; Android builds a new one on each call.
            /// </summary>
            public Notification Build() => _n;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        private readonly Phone _phone;
        internal NotificationManager(Phone phone) { _phone = phone; }
        public void Notify(int id, Notification notification) => _phone.Notify(id, notification);
    }
}

namespace Android.Appwidget
{
    using Android.App;

    public class AppWidgetManager : Java.Lang.Object
    {
        public const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
        public const string ActionAppwidgetEnabled = "android.appwidget.action.APPWIDGET_ENABLED";
        public const string ActionAppwidgetDisabled = "android.appwidget.action.APPWIDGET_DISABLED";
        public const string ExtraAppwidgetIds = "appWidgetIds";
        private readonly Phone _phone;
        private AppWidgetManager(Phone phone) { _phone = phone; }

        public static AppWidgetManager GetInstance(Context context) => new AppWidgetManager(context.Phone);

        public int[] GetAppWidgetIds(ComponentName provider) =>
            _phone.WidgetIds(_phone.App.GetType(provider.ClassName) ?? typeof(void));

        public void UpdateAppWidget(ComponentName provider, RemoteViews views) => UpdateAppWidget(GetAppWidgetIds(provider), views);
        public void UpdateAppWidget(int[] appWidgetIds, RemoteViews views) => _phone.UpdateWidgets(appWidgetIds, views);
    }

    public class AppWidgetProvider : BroadcastReceiver
    {
        /// <summary>Dispatches the widget broadcasts to OnUpdate, OnEnabled and OnDisabled.</summary>
        public override void OnReceive(Context context, Intent intent)
        {
            // Only update, enabled and disabled are dispatched; Android's AppWidgetProvider also
            // dispatches deleted, options-changed and restored broadcasts.
            switch (intent.Action)
            {
                case AppWidgetManager.ActionAppwidgetUpdate:
                    var ids = intent.GetIntArrayExtra(AppWidgetManager.ExtraAppwidgetIds);
                    if (ids != null && ids.Length > 0) OnUpdate(context, AppWidgetManager.GetInstance(context), ids);
                    break;
                case AppWidgetManager.ActionAppwidgetEnabled: OnEnabled(context); break;
                case AppWidgetManager.ActionAppwidgetDisabled: OnDisabled(context); break;
            }
        }

        public virtual void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds) { }
        public virtual void OnEnabled(Context context) { }
        public virtual void OnDisabled(Context context) { }
    }
}
