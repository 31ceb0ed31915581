// Stand-in for the phone itself (what Android and the home screen do around an app): one app process
// with its UI thread and posted-work loop, the device's settings, the launcher, and a record of what
// the phone shows (dialogs, toasts, snackbars, notifications, widgets, started intents).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    public partial class Phone : IDisposable
    {
        [ThreadStatic] private static Phone _threadPhone;
        private static Phone _current;
        /// <summary>The phone whose process runs now.</summary>
        public static Phone Current => _threadPhone ?? _current;

        public readonly Assembly App;
        public readonly string DataDir;
        public readonly Thread UiThread;
        public readonly ResourceTable Res;
        public readonly Application Application;
        public readonly PreferenceStore Prefs;
        private readonly UiContext _sync;
        private readonly SynchronizationContext _previousSync;
        private readonly object _lock = new object();
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly List<KeyValuePair<DateTime, Action>> _delayed = new List<KeyValuePair<DateTime, Action>>();
        private int _work;

        // device settings
        public BuildVersionCodes SdkInt = BuildVersionCodes.N;
        public Content.Res.ScreenLayout ScreenSize = Content.Res.ScreenLayout.SizeNormal;
        public float Density = 2f;
        public int WidthPixels = 1080;
        public bool NetworkConnected = true;
        public readonly Dictionary<string, bool> ProvidersEnabled = new Dictionary<string, bool>
        {
            [LocationManager.GpsProvider] = true, [LocationManager.NetworkProvider] = true, [LocationManager.PassiveProvider] = true
        };
        public readonly Dictionary<string, Location> LastKnown = new Dictionary<string, Location>();
        public bool PermissionsGranted = true;

        // what the phone shows
        public readonly List<Activity> Activities = new List<Activity>();
        public readonly List<Dialog> Dialogs = new List<Dialog>();
        public readonly List<string> Toasts = new List<string>();
        public readonly List<string> Snackbars = new List<string>();
        public readonly List<Intent> StartedIntents = new List<Intent>();
        public readonly Dictionary<int, Notification> Notifications = new Dictionary<int, Notification>();
        public readonly Dictionary<int, RemoteViews> Widgets = new Dictionary<int, RemoteViews>();
        public readonly Dictionary<int, Type> WidgetProviders = new Dictionary<int, Type>();
        public readonly List<string> AnalyticsEvents = new List<string>();
        public readonly List<Exception> Crashes = new List<Exception>();
        public readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        public readonly List<ILocationListener> LocationListeners = new List<ILocationListener>();
        internal readonly Dictionary<string, PendingIntent> PendingIntents = new Dictionary<string, PendingIntent>();
        public bool ProcessEnded;
        /// <summary>Another app's screen that the app started and that covers it, if any.</summary>
        public Intent OtherAppScreen;

        /// <summary>A fresh app process on a device whose data folder is dataDir (shared preferences persist there).</summary>
        public Phone(Assembly app, string dataDir)
        {
            App = app;
            DataDir = dataDir;
            Directory.CreateDirectory(dataDir);
            UiThread = Thread.CurrentThread;
            _current = this;
            _threadPhone = this;
            Res = new ResourceTable(app);
            Prefs = new PreferenceStore(Path.Combine(dataDir, "shared_prefs.json"));
            Application = new Application(this);
            _previousSync = SynchronizationContext.Current;
            _sync = new UiContext(this);
            SynchronizationContext.SetSynchronizationContext(_sync);
        }

        public void Dispose()
        {
            SynchronizationContext.SetSynchronizationContext(_previousSync);
            _threadPhone = null;
        }

        public bool IsUiThread => Thread.CurrentThread == UiThread;
        public string PackageName => Res.PackageName;

        // ---- the UI loop ----
        public void Post(Action action)
        {
            lock (_lock) { _queue.Enqueue(action); Monitor.PulseAll(_lock); }
        }

        public void RunOnUi(Action action)
        {
            if (IsUiThread) action(); else Post(action);
        }

        public void PostDelayed(Action action, TimeSpan delay)
        {
            lock (_lock) { _delayed.Add(new KeyValuePair<DateTime, Action>(DateTime.UtcNow + delay, action)); Monitor.PulseAll(_lock); }
        }

        public void BeginWork() { lock (_lock) _work++; }
        public void EndWork() { lock (_lock) { _work--; Monitor.PulseAll(_lock); } }

        public void Crash(Exception e)
        {
            lock (_lock) Crashes.Add(e);
        }

        /// <summary>Runs posted work on the UI thread until nothing is queued or running, or the bound passes.</summary>
        public void Pump(double seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                Action next = null;
                lock (_lock)
                {
                    // A delayed action that has come due runs ahead of everything in the queue,
                    // even actions posted before it came due; Android's looper orders all messages
                    // by their due time.
                    var due = _delayed.FindIndex(d => d.Key <= DateTime.UtcNow);
                    if (due >= 0) { next = _delayed[due].Value; _delayed.RemoveAt(due); }
                    else if (_queue.Count > 0) next = _queue.Dequeue();
                    else if (_work <= 0 && _sync.Pending <= 0) return;
                    else if (DateTime.UtcNow > end) return;
                    else { Monitor.Wait(_lock, 20); continue; }
                }
                Run(next);
            }
        }

        /// <summary>Waits the given time on the UI loop, running what comes due (a user waiting with the app open).</summary>
        public void Wait(double seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                Pump(Math.Max(0, (end - DateTime.UtcNow).TotalSeconds));
                lock (_lock) Monitor.Wait(_lock, 20);
            }
            Pump();
        }

        private void Run(Action action)
        {
            // the UI thread's work always runs under its loop's context, even when a test framework swapped it
            if (IsUiThread && SynchronizationContext.Current != _sync) SynchronizationContext.SetSynchronizationContext(_sync);
            // An exception from posted work is recorded as a crash and the loop keeps running,
            // where Android would end the process.
            try { action(); }
            catch (Exception e) { Crash(e); }
        }

        /// <summary>Runs a user's step on the UI thread, then pumps until idle.</summary>
        public void Do(Action step)
        {
            Run(step);
            Pump();
        }

        // ---- the launcher and the activity stack ----
        public Activity Top => Activities.LastOrDefault();

        public Type LauncherActivity => App.GetTypes().First(t =>
            t.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.MainLauncher));

        /// <summary>Starts the app from its launcher icon, as the home screen does.</summary>
        public void Launch(Intent intent = null)
        {
            ProcessEnded = false;
            var launch = intent ?? new Intent(Application, LauncherActivity);
            Do(() => StartActivity(launch));
        }

        internal void StartActivity(Intent intent)
        {
            if (intent == null) throw new ArgumentNullException(nameof(intent), "no activity to start");
            lock (_lock) StartedIntents.Add(intent);
            var type = intent.ComponentType;
            RunOnUi(() =>
            {
                // Any intent whose component is not an Activity type in the app, including one
                // with no component, counts as another app's screen.
                if (type == null || !typeof(Activity).IsAssignableFrom(type))
                {
                    // another app's screen (settings) comes over the app until the user presses back
                    Top?.PerformPause();
                    OtherAppScreen = intent;
                    return;
                }
                var covered = OtherAppScreen != null;
                OtherAppScreen = null;
                if (intent.ClearTask) foreach (var a in Activities.ToList()) a.Finish();
                var top = Top;
                // Unlike Android, no OnNewIntent is called: the top activity's Intent is simply
                // replaced, and it is resumed only when another app's screen covered it, without
                // the pause Android does first.
                if (top != null && top.GetType() == type && IsSingleTop(type))
                {
                    top.Intent = intent;
                    if (covered) top.PerformResume();
                    return;
                }
                top?.PerformPause();
                // The activity is created through its constructor and then attached, with no
                // OnStart or OnStop in its lifecycle here.
                var activity = (Activity)Activator.CreateInstance(type, true);
                activity.Attach(this, intent);
                Activities.Add(activity);
                activity.PerformCreate();
                activity.PerformResume();
            });
        }

        private static bool IsSingleTop(Type type) => type.GetCustomAttributes(typeof(ActivityAttribute), false)
            .Cast<ActivityAttribute>().Any(a => a.LaunchMode == Content.PM.LaunchMode.SingleTop);

        internal void Finished(Activity activity)
        {
            Activities.Remove(activity);
            Dialogs.RemoveAll(d => d.Context == activity);
            Top?.PerformResume();
        }

        internal void ExitProcess(int status)
        {
            ProcessEnded = true;
            // The services are dropped without any OnDestroy call.
            Services.Clear(); // the process's services end with it
            foreach (var a in Activities.ToList()) a.Finish();
        }

        // ---- services and broadcasts ----
        internal ComponentName StartService(Intent intent)
        {
            var type = intent.ComponentType;
            RunOnUi(() =>
            {
                if (!Services.TryGetValue(type, out var service))
                {
                    service = (Service)Activator.CreateInstance(type, true);
                    service.AttachPhone(this);
                    Services[type] = service;
                    service.OnCreate();
                }
                // The start id given is the number of running services, not Android's count of
                // start requests, so two starts of one service can get the same id.
                service.OnStartCommand(intent, 0, Services.Count);
            });
            return new ComponentName(Application, type.FullName);
        }

        internal void SendBroadcast(Intent intent)
        {
            RunOnUi(() =>
            {
                // Only the intent's own component type receives the broadcast, as a new instance
                // each time; implicit broadcasts find no receiver here, and a null component
                // throws.
                var receiver = (BroadcastReceiver)Activator.CreateInstance(intent.ComponentType, true);
                receiver.OnReceive(Application, intent);
            });
        }

        /// <summary>The user places a home-screen widget of the app's provider class.</summary>
        public int PlaceWidget(Type provider)
        {
            int id;
            lock (_lock)
            {
                // Ids start at 1 and come after the highest id in use, so with widgets 1 and 3
                // placed the next one is 4.
                id = WidgetProviders.Count == 0 ? 1 : WidgetProviders.Keys.Max() + 1;
                WidgetProviders[id] = provider;
            }
            if (WidgetProviders.Values.Count(p => p == provider) == 1)
                Do(() => SendBroadcast(new Intent(Application, provider).SetAction(AppWidgetManager.ActionAppwidgetEnabled)));
            var update = new Intent(Application, provider).SetAction(AppWidgetManager.ActionAppwidgetUpdate);
            update.PutExtra(AppWidgetManager.ExtraAppwidgetIds, WidgetIds(provider));
            Do(() => SendBroadcast(update));
            return id;
        }

        internal int[] WidgetIds(Type provider)
        {
            lock (_lock) return WidgetProviders.Where(p => p.Value == provider).Select(p => p.Key).ToArray();
        }

        internal void UpdateWidgets(int[] ids, RemoteViews views)
        {
            lock (_lock) foreach (var id in ids) Widgets[id] = views.Copy();
        }

        public void Notify(int id, Notification notification)
        {
            lock (_lock) Notifications[id] = notification;
        }

        public void Toast(string text) { lock (_lock) Toasts.Add(text); }
        public void Snackbar(string text) { lock (_lock) Snackbars.Add(text); }
        public void LogEvent(string name) { lock (_lock) AnalyticsEvents.Add(name); }

        public void DeliverLocation(Location location)
        {
            // Every listener gets the fix, whatever provider it registered for and whatever the
            // enabled providers are, unlike Android.
            Do(() => { foreach (var l in LocationListeners.ToList()) l.OnLocationChanged(location); });
        }
    }

    /// <summary>The UI thread's SynchronizationContext: posts go to the loop; async void work is counted so Pump waits for it.</summary>
    internal class UiContext : SynchronizationContext
    {
        private readonly Phone _phone;
        private int _pending;
        public UiContext(Phone phone) { _phone = phone; }
        public int Pending => Volatile.Read(ref _pending);
        public override void Post(SendOrPostCallback d, object state) => _phone.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => _phone.RunOnUi(() => d(state));
        public override void OperationStarted() => Interlocked.Increment(ref _pending);
        public override void OperationCompleted() { Interlocked.Decrement(ref _pending); _phone.Post(() => { }); }
        public override SynchronizationContext CreateCopy() => this;
    }
}
