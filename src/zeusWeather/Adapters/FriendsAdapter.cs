/*
 * Binds a list of Friend rows to a list view. Each row view is either the recycled convertView or
 * a fresh inflation of the given layout, and its four text views and its icon are filled from the
 * Friend at that position.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace zeusWeather.Adapters
{
    public class FriendsAdapter : BaseAdapter<Friend>
    {
        private readonly Context _context;
        private readonly int _layout;
        private readonly List<Friend> _friends;
        /// <summary>
        /// Used here only for GetResourceId, which turns a Friend's Icon name into an image
        /// resource id.
        /// </summary>
        private readonly AppWidget _icons = new AppWidget();

        public FriendsAdapter(Context context, int layout, List<Friend> friends)
        {
            _context = context;
            _layout = layout;
            _friends = friends;
        }

        public override Friend this[int position] => _friends[position];

        public override int Count => _friends.Count;

        /// <summary>
        /// The id is the position, so it follows the row's place in the list, not the Friend.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Every field is overwritten below, so a recycled view keeps nothing of its earlier
            // row.
            var view = convertView ?? LayoutInflater.From(_context).Inflate(_layout, parent, false);
            var friend = _friends[position];

            view.FindViewById<TextView>(Resource.Id.listTime).Text = friend.Time;
            view.FindViewById<TextView>(Resource.Id.listTempretur).Text = friend.Tempretur;
            view.FindViewById<TextView>(Resource.Id.listWindSpeed).Text = friend.WindSpeed;
            view.FindViewById<TextView>(Resource.Id.listChanceOfRain).Text = friend.ChanceOfRain;
            view.FindViewById<ImageView>(Resource.Id.listIcon).SetImageResource(_icons.GetResourceId(friend.Icon));

            return view;
        }
    }
}
