/*
 * A tab strip whose titles come from GeneralSlidingTabsFragment.WeatherSamplePagerAdapter; the
 * cast in GetTitle throws InvalidCastException if the pager holds any other adapter type.
 */
using Android.Content;
using Android.Support.V4.View;
using Android.Util;

namespace zeusWeather.Tabs
{
    public class GeneralSlidingTabScrollView : SlidingTabScrollView
    {
        public GeneralSlidingTabScrollView(Context context) : base(context)
        {
        }

        public GeneralSlidingTabScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected override string GetTitle(PagerAdapter adapter, int position)
        {
            return ((GeneralSlidingTabsFragment.WeatherSamplePagerAdapter)adapter).GetHeaderTitle(position);
        }
    }
}
