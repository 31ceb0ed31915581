// Stand-in for the Android Support libraries (v4 app/view/widget, v7 app/widget, design) used by the app:
// fragments, dialog fragments, ViewPager, drawer, swipe-to-refresh, navigation view, FAB and snackbar.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Views.View View { get; internal set; }
        public Content.Res.Resources Resources => Activity.Resources;
        public FragmentManager FragmentManager => Activity?.SupportFragmentManager;

        public virtual Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(Views.View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
    }

    public class DialogFragment : Fragment
    {
        public Dialog Dialog { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public void Show(FragmentTransaction transaction, string tag) => Show(transaction.Manager, tag);

        /// <summary>Creates the dialog (OnCreateDialog, OnCreateView, OnActivityCreated) and shows it.</summary>
        public void Show(FragmentManager manager, string tag)
        {
            // Unlike the support library, no fragment transaction is made: the tag is ignored and
            // the fragment is not put in the manager's Added table.
            manager.Activity.Phone.RunOnUi(() =>
            {
                Activity = manager.Activity;
                Dialog = OnCreateDialog(null);
                View = OnCreateView(Activity.LayoutInflater, null, null);
                if (View != null) Dialog.SetContentView(View);
                OnActivityCreated(null);
                Dialog.Show();
            });
        }

        public void Dismiss() => Dialog?.Dismiss();
    }

    public class FragmentActivity : Activity
    {
        private FragmentManager _manager;
        public FragmentManager SupportFragmentManager => _manager ?? (_manager = new FragmentManager(this));
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentActivity Activity;
        internal readonly Dictionary<int, Fragment> Added = new Dictionary<int, Fragment>();
        internal FragmentManager(FragmentActivity activity) { Activity = activity; }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        internal readonly FragmentManager Manager;
        private readonly List<KeyValuePair<int, Fragment>> _replace = new List<KeyValuePair<int, Fragment>>();
        private bool _committed;
        internal FragmentTransaction(FragmentManager manager) { Manager = manager; }

        public bool IsAddToBackStackAllowed => true;
        /// <summary>
        /// The name is ignored and no back stack is kept.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name) => this;

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            _replace.Add(new KeyValuePair<int, Fragment>(containerViewId, fragment));
            return this;
        }

        /// <summary>
        /// Both commits return 0 and never check for saved state, whereas the support library
        /// throws IllegalStateException for Commit after the activity saved its state and returns
        /// -1 for a transaction not added to the back stack.
        /// </summary>
        public int Commit() => CommitAllowingStateLoss();

        /// <summary>Posts the transaction to the UI loop, which puts each fragment's view into its container.</summary>
        public int CommitAllowingStateLoss()
        {
            if (_committed) throw new Java.Lang.IllegalStateException("commit already called");
            _committed = true;
            Manager.Activity.Phone.Post(Execute);
            return 0;
        }

        private void Execute()
        {
            foreach (var r in _replace)
            {
                var container = Manager.Activity.Content.FindViewById<ViewGroup>(r.Key)
                    ?? throw new ArgumentException("No view found for id 0x" + r.Key.ToString("x") + " for fragment " + r.Value.GetType().Name);
                // Only the views are cleared; the fragment that held this container before gets no
                // teardown callback, unlike the real Replace, which removes it through its
                // lifecycle.
                container.RemoveAllViews();
                var fragment = r.Value;
                fragment.Activity = Manager.Activity;
                Manager.Added[r.Key] = fragment;
                fragment.View = fragment.OnCreateView(fragment.Activity.LayoutInflater, container, null);
                if (fragment.View != null)
                {
                    container.AddView(fragment.View);
                    fragment.OnViewCreated(fragment.View, null);
                }
                fragment.OnActivityCreated(null);
            }
        }
    }

    public static class ActivityCompat
    {
        /// <summary>
        /// The permission name is ignored: one phone flag answers for every permission, whereas the
        /// real check is made per permission.
        /// </summary>
        public static Content.PM.Permission CheckSelfPermission(Context context, string permission) =>
            context.Phone.PermissionsGranted ? Content.PM.Permission.Granted : Content.PM.Permission.Denied;
    }

    public class TaskStackBuilder : Java.Lang.Object
    {
        private readonly Context _context;
        private Intent _next;
        private TaskStackBuilder(Context context) { _context = context; }
        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder(context);
        public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass) => this;
        /// <summary>
        /// Only the last intent is kept and AddParentStack adds nothing, whereas the real builder
        /// stacks every intent into the task.
        /// </summary>
        public TaskStackBuilder AddNextIntent(Intent nextIntent) { _next = nextIntent; return this; }

        /// <summary>An activity pending intent that starts a new task (the existing task is cleared).</summary>
        public PendingIntent GetPendingIntent(int requestCode, int flags)
        {
            _next.ClearTask = true;
            return PendingIntent.GetActivity(_context, requestCode, _next, (PendingIntentFlags)flags);
        }
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract bool IsViewFromObject(Views.View view, Java.Lang.Object obj);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => null;
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object obj) { }
    }

    public class ViewPager : ViewGroup
    {
        private PagerAdapter _adapter;
        private int _current;
        private IPageTransformer _transformer;
        private readonly Dictionary<int, Java.Lang.Object> _pages = new Dictionary<int, Java.Lang.Object>();
        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                _current = 0;
                Populate();
            }
        }

        /// <summary>Moving to a page instantiates it and its neighbours and raises PageSelected.</summary>
        public int CurrentItem
        {
            get => _current;
            set
            {
                // Out-of-range values are ignored here; the real ViewPager clamps them to the
                // first or last page.
                if (_adapter == null || value < 0 || value >= _adapter.Count || value == _current) return;
                _current = value;
                Populate();
                PageSelected?.Invoke(this, new PageSelectedEventArgs(value));
            }
        }

        public void SetPageTransformer(bool reverseDrawingOrder, IPageTransformer transformer)
        {
            // reverseDrawingOrder is ignored, and pages are transformed only at whole offsets such
            // as -1, 0 and 1 when the page changes, not through a scroll as on Android.
            _transformer = transformer;
            Transform();
        }

        private void Populate()
        {
            foreach (var p in _pages.Keys.Where(p => Math.Abs(p - _current) > 1).ToList())
            {
                _adapter.DestroyItem(this, p, _pages[p]);
                _pages.Remove(p);
            }
            for (var p = Math.Max(0, _current - 1); p <= Math.Min(_adapter.Count - 1, _current + 1); p++)
                if (!_pages.ContainsKey(p)) _pages[p] = _adapter.InstantiateItem(this, p);
            Transform();
        }

        private void Transform()
        {
            if (_transformer == null || _adapter == null) return;
            foreach (var child in Children.ToList())
            {
                var page = _pages.FirstOrDefault(p => _adapter.IsViewFromObject(child, p.Value));
                if (page.Value != null) _transformer.TransformPage(child, page.Key - _current);
            }
        }

        /// <summary>Only the current page is on screen.</summary>
        protected override IEnumerable<Views.View> ShownChildren() =>
            _adapter == null || !_pages.TryGetValue(_current, out var page)
                ? Enumerable.Empty<Views.View>()
                : Children.Where(c => _adapter.IsViewFromObject(c, page)).ToList();

        public interface IPageTransformer
        {
            void TransformPage(Views.View page, float position);
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }
}

namespace Android.Support.V4.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// Both do nothing here: no listener is called and no drawer opens or closes.
        /// </summary>
        public void SetDrawerListener(Java.Lang.Object listener) { }
        public void CloseDrawer(int gravity) { }
    }

    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public bool Refreshing { get; set; }
        public event EventHandler Refresh;
        public void SetColorScheme(params int[] colorResIds) { }

        /// <summary>The user pulls the content down.</summary>
        public void Pull()
        {
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : V4.App.FragmentActivity
    {
        public void SetSupportActionBar(V7.Widget.Toolbar toolbar) { }
    }

    public class ActionBarDrawerToggle : Java.Lang.Object
    {
        public ActionBarDrawerToggle(Activity activity, V4.Widget.DrawerLayout drawerLayout, V7.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes) { }
        public void SyncState() { }
    }
}

namespace Android.Support.Design.Widget
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class NavigationView : FrameLayout
    {
        public readonly List<IMenuItem> Items = new List<IMenuItem>();
        public Content.Res.ColorStateList ItemIconTintList { get; set; }
        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal protected override void OnInflate(XmlAttributes attrs)
        {
            var menu = attrs.App("menu");
            if (menu == null) return;
            foreach (var item in Context.Phone.Res.Xml("menu", menu.Substring(menu.IndexOf('/') + 1)).Elements())
            {
                var id = (string)item.Attribute(ResourceTable.AndroidNs + "id");
                Items.Add(new MenuItem(Context.Phone.Res.Id("id/" + id.Substring(id.IndexOf('/') + 1)),
                    Context.Phone.Res.Text((string)item.Attribute(ResourceTable.AndroidNs + "title"))));
            }
        }

        /// <summary>The user picks a drawer item.</summary>
        public void Select(int itemId) =>
            NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(Items.First(i => i.ItemId == itemId)));

        private class MenuItem : Java.Lang.Object, IMenuItem
        {
            public MenuItem(int id, string title) { ItemId = id; TitleFormatted = title; }
            public int ItemId { get; }
            public string TitleFormatted { get; }
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(IMenuItem item) { MenuItem = item; }
            public IMenuItem MenuItem { get; }
        }
    }

    public class Snackbar : Java.Lang.Object
    {
        public const int LengthLong = 0;
        private readonly Views.View _view;
        private readonly string _text;
        private Snackbar(Views.View view, string text) { _view = view; _text = text; }
        public static Snackbar Make(Views.View view, string text, int duration) => new Snackbar(view, text);
        public void Show() => _view.Context.Phone.Snackbar(_text);
    }
}

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object { }
}
