/*
 * Shows one text tab per ViewPager page in a horizontally scrolling strip. Assigning ViewPager
 * rebuilds the tabs from the adapter's count and titles and makes a tab tap switch to its page. It
 * also makes each page change mark its tab selected and scroll the strip to it.
 */
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace zeusWeather.Tabs
{
    public class SlidingTabScrollView : HorizontalScrollView
    {
        private readonly LinearLayout _tabStrip;
        private ViewPager _viewPager;

        public SlidingTabScrollView(Context context) : this(context, null)
        {
        }

        public SlidingTabScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _tabStrip = new LinearLayout(context);
            AddView(_tabStrip);
        }

        public ViewPager ViewPager
        {
            get { return _viewPager; }
            set
            {
                _viewPager = value;
                _tabStrip.RemoveAllViews();

                for (var i = 0; i < value.Adapter.Count; i++)
                {
                    // A copy for each pass, so each click handler keeps its own index rather than
                    // the loop's final value.
                    var position = i;
                    var tab = new TextView(Context)
                    {
                        Text = GetTitle(value.Adapter, i),
                        Gravity = GravityFlags.Center
                    };
                    tab.SetPadding(32, 16, 32, 16);
                    tab.Click += (sender, e) => value.CurrentItem = position;
                    _tabStrip.AddView(tab);
                }

                value.PageSelected += (sender, e) => SelectTab(e.Position);
                // Marks the starting page; this needs at least one page, since SelectTab reads the
                // tab at that index.
                SelectTab(value.CurrentItem);
            }
        }

        protected virtual string GetTitle(PagerAdapter adapter, int position)
        {
            // The base class reads titles from SlidingTabsFragment.SamplePagerAdapter; subclasses
            // override this for other adapters.
            return ((SlidingTabsFragment.SamplePagerAdapter)adapter).GetHeaderTitle(position);
        }

        private void SelectTab(int position)
        {
            for (var i = 0; i < _tabStrip.ChildCount; i++)
            {
                _tabStrip.GetChildAt(i).Selected = i == position;
            }

            // Left is the tab's offset within the strip, so the strip scrolls toward putting that
            // tab at the view's left edge, as far as the strip's width allows.
            SmoothScrollTo(_tabStrip.GetChildAt(position).Left, 0);
        }
    }
}
