// Stand-in for the phone's user and screen: finds what is on screen by id name, drives it as a user
// would, and describes what the phone shows (activity views, dialogs, toasts, notifications, widgets).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.App;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using Microcharts.Droid;

namespace Android.StandIn
{
    public partial class Phone
    {
        /// <summary>The views on screen: the topmost dialog's first, then the activity's.</summary>
        public IEnumerable<View> OnScreen() =>
            Enumerable.Reverse(Dialogs.ToList()).Where(d => d.ContentView != null).SelectMany(d => d.ContentView.Shown())
                .Concat(Top?.Content.Shown() ?? Enumerable.Empty<View>());

        public T Find<T>(string idName) where T : View
        {
            var id = Res.Id("id/" + idName);
            // A missing view throws here, where Android's FindViewById returns null. The search
            // runs over the dialogs, topmost first, and then the activity, so a dialog's view
            // hides an activity view with the same id.
            return OnScreen().OfType<T>().FirstOrDefault(v => v.Id == id)
                ?? throw new InvalidOperationException(idName + " is not on screen");
        }

        public string Text(string idName) => Find<TextView>(idName).Text;

        /// <summary>
        /// PerformClick calls the click listener at once, without the touch events and pressed
        /// state that a real tap goes through.
        /// </summary>
        public void Tap(string idName) => Do(() => Find<View>(idName).PerformClick());
        public void PickDrawerItem(string idName) => Do(() => Find<NavigationView>("nav_view").Select(Res.Id("id/" + idName)));
        public void MovePager(string idName, int page) => Do(() => Find<ViewPager>(idName).CurrentItem = page);
        public void Pull(string idName) => Do(() => Find<SwipeRefreshLayout>(idName).Pull());
        public void MoveSeekBar(string idName, int value) => Do(() => Find<SeekBar>(idName).MoveByUser(value));
        public void Type(string idName, string text) => Do(() => Find<EditText>(idName).Text = text);
        public void TapRow(string idName, int row) => Do(() => Find<ListView>(idName).PerformItemClick(row));
        public void PressDialogButton() => Do(() => Dialogs.OfType<AlertDialog>().Last().PressButton());
        public void SetTimePicker(int hour, int minute) => Do(() => Dialogs.OfType<TimePickerDialog>().Last().SetTime(hour, minute));
        public void PressBack() => Do(() =>
        {
            if (OtherAppScreen == null) Top?.OnBackPressed();
            else { OtherAppScreen = null; Top?.PerformResume(); }
        });
        public void TapNotification(int id) => Do(() => Notifications[id].ContentIntent.Send());
        public void TapWidget(int widgetId) => Do(() => Widgets[widgetId].Clicks.Values.First().Send());

        public AlertDialog AlertShown => Dialogs.OfType<AlertDialog>().LastOrDefault();

        /// <summary>What the phone shows, as text.</summary>
        public string Describe()
        {
            var s = new StringBuilder();
            if (ProcessEnded) s.AppendLine("(the app's process has ended)");
            if (OtherAppScreen != null) s.AppendLine("== another app's screen: " + OtherAppScreen);
            if (Top != null)
            {
                s.AppendLine("== screen: " + Top.GetType().Name);
                Views(s, Top.Content.Shown());
            }
            foreach (var d in Dialogs.ToList())
            {
                s.AppendLine("== dialog" + (d is AlertDialog a ? $": {a.Title} | {a.Message} | [{a.ButtonText}]{(a.NegativeButtonText == null ? "" : $" [{a.NegativeButtonText}]")}" : ""));
                if (d is TimePickerDialog t) s.AppendLine($"   time picker {t.Hour:00}:{t.Minute:00}{(t.Is24HourView ? " (24h)" : "")}");
                if (d.ContentView != null) Views(s, d.ContentView.Shown());
            }
            List("toasts", Toasts, s);
            List("snackbars", Snackbars, s);
            List("notifications", Notifications.OrderBy(n => n.Key).Select(n => $"{n.Key} [{Res.ShortName(n.Value.SmallIcon)}] {n.Value.Title} | {n.Value.Text}"), s);
            List("widgets", Widgets.OrderBy(w => w.Key).Select(w => $"#{w.Key} {Res.ShortName(w.Value.LayoutId)}: " + string.Join(", ",
                w.Value.Texts.Select(t => $"{Res.ShortName(t.Key)}={t.Value}").Concat(w.Value.Images.Select(i => $"{Res.ShortName(i.Key)}=[{Res.ShortName(i.Value)}]")))), s);
            List("started", StartedIntents.Select(i => i.ToString()), s);
            List("crashes", Crashes.Select(c => c.GetType().Name + ": " + c.Message), s);
            return s.ToString();
        }

        private static void List(string title, IEnumerable<string> items, StringBuilder s)
        {
            var list = items.ToList();
            if (list.Count == 0) return;
            s.AppendLine("== " + title);
            foreach (var i in list) s.AppendLine("   " + i);
        }

        private void Views(StringBuilder s, IEnumerable<View> views)
        {
            var skip = new HashSet<View>();
            foreach (var v in views)
            {
                if (skip.Contains(v)) continue;
                var name = v.Id > 0 ? Res.ShortName(v.Id) : null;
                var value = Value(v);
                if (v is ListView list)
                {
                    s.AppendLine($"   {name}: {list.ChildCount} rows");
                    foreach (var row in Enumerable.Range(0, list.ChildCount).Select(list.GetChildAt))
                    {
                        var cells = row.Shown().ToList();
                        foreach (var c in cells) skip.Add(c);
                        s.AppendLine("      | " + string.Join(" | ", cells.Select(Value).Where(x => !string.IsNullOrEmpty(x))));
                    }
                }
                else if (value != null && (name != null || value.Length > 0))
                    s.AppendLine($"   {name ?? "-"}: {value}{(v.Selected ? " (selected)" : "")}");
            }
        }

        private string Value(View v)
        {
            switch (v)
            {
                case CompoundButton c: return $"[{(c.Checked ? "x" : " ")}] {c.Text}";
                case TextView t: return t.Text;
                case ImageView i: return i.ImageResource == 0 ? "" : $"[{Res.ShortName(i.ImageResource)}]";
                case SeekBar b: return b.Progress.ToString(CultureInfo.InvariantCulture);
                case ChartView c when c.Chart != null:
                    return string.Join(", ", c.Chart.Entries.Where(e => e != null)
                        .Select(e => (string.IsNullOrWhiteSpace(e.Label) ? "" : e.Label + "=") + (e.ValueLabel ?? e.Value.ToString(CultureInfo.InvariantCulture))));
                default: return null;
            }
        }
    }
}
