// Stand-in for Android.Widget of Mono.Android: the widgets the app's layouts hold, responding as a user drives them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum ToastLength { Short = 0, Long = 1 }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public Orientation Orientation { get; set; }
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// Does nothing; no scroll position is kept.
        /// </summary>
        public void SmoothScrollTo(int x, int y) { }
    }

    public class TextView : View
    {
        public string Text { get; set; } = "";
        public Graphics.Color TextColor { get; private set; }
        public GravityFlags Gravity { get; set; }

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal protected override void OnInflate(XmlAttributes attrs) => Text = Context.Phone.Res.Text(attrs.Android("text")) ?? "";
        public void SetTextColor(Graphics.Color color) => TextColor = color;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CompoundButton : Button
    {
        public bool Checked { get; set; }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal protected override void OnInflate(XmlAttributes attrs)
        {
            base.OnInflate(attrs);
            Checked = attrs.Android("checked") == "true";
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>Checks this button and unchecks the others of its RadioGroup.</summary>
        public override bool PerformClick()
        {
            if (Parent is RadioGroup group)
                foreach (var other in group.Children.OfType<RadioButton>()) other.Checked = false;
            Checked = true;
            return base.PerformClick();
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        /// <summary>The drawable resource shown.</summary>
        public int ImageResource { get; private set; }
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void SetImageResource(int resId) => ImageResource = resId;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context) { }
    }

    public class SeekBar : View
    {
        private int _progress;
        public int Max { get; set; } = 100;
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal protected override void OnInflate(XmlAttributes attrs) => Max = int.Parse(attrs.Android("max") ?? "100");

        public int Progress
        {
            get => _progress;
            // Each set raises ProgressChanged, even when the value is unchanged; the Android
            // SeekBar calls its listener only when the progress actually changes.
            set => Move(value, false);
        }

        /// <summary>The user drags the thumb to a value.</summary>
        public void MoveByUser(int progress) => Move(progress, true);

        private void Move(int progress, bool fromUser)
        {
            _progress = Math.Max(0, Math.Min(Max, progress));
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs { SeekBar = this, Progress = _progress, FromUser = fromUser });
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public SeekBar SeekBar { get; set; }
            public int Progress { get; set; }
            public bool FromUser { get; set; }
        }
    }

    public interface IListAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        private readonly Context _context;
        private readonly int _resource;
        private readonly IList<T> _objects;

        public ArrayAdapter(Context context, int resource, IList<T> objects)
        {
            _context = context;
            _resource = resource;
            _objects = objects;
        }

        public override int Count => _objects.Count;
        public override T this[int position] => _objects[position];
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (TextView)(convertView ?? LayoutInflater.From(_context).Inflate(_resource, parent, false));
            view.Text = _objects[position]?.ToString();
            return view;
        }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public class ItemClickEventArgs : EventArgs
        {
            public int Position { get; set; }
            public View View { get; set; }
            public long Id { get; set; }
        }
    }

    public class ListView : AdapterView
    {
        private IListAdapter _adapter;
        public event EventHandler<ItemClickEventArgs> ItemClick;

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>Setting the adapter builds the rows from it.</summary>
        public IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                RemoveAllViews();
                // All rows are built at once with no recycled view, and a null adapter throws
                // here; the real ListView makes only the rows on screen, reuses them, and accepts
                // null.
                for (var i = 0; i < value.Count; i++) AddView(value.GetView(i, null, this));
            }
        }

        /// <summary>The user taps a row.</summary>
        public void PerformItemClick(int position) =>
            ItemClick?.Invoke(this, new ItemClickEventArgs { Position = position, View = GetChildAt(position), Id = position });
    }

    public class Toast : Java.Lang.Object
    {
        private readonly Context _context;
        private readonly string _text;
        private Toast(Context context, string text) { _context = context; _text = text; }
        /// <summary>
        /// The duration is ignored; the text is handed to the phone.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text);
        public void Show() => _context.Phone.Toast(_text);
    }

    public class RemoteViews : Java.Lang.Object
    {
        public string PackageName { get; }
        public int LayoutId { get; }
        public readonly Dictionary<int, string> Texts = new Dictionary<int, string>();
        public readonly Dictionary<int, int> Images = new Dictionary<int, int>();
        public readonly Dictionary<int, App.PendingIntent> Clicks = new Dictionary<int, App.PendingIntent>();

        public RemoteViews(string packageName, int layoutId)
        {
            PackageName = packageName;
            LayoutId = layoutId;
        }

        public void SetTextViewText(int viewId, string text) { lock (Texts) Texts[viewId] = text; }
        public void SetImageViewResource(int viewId, int srcId) { lock (Texts) Images[viewId] = srcId; }
        public void SetOnClickPendingIntent(int viewId, App.PendingIntent pendingIntent) { lock (Texts) Clicks[viewId] = pendingIntent; }

        internal RemoteViews Copy()
        {
            var copy = new RemoteViews(PackageName, LayoutId);
            lock (Texts)
            {
                foreach (var t in Texts) copy.Texts[t.Key] = t.Value;
                foreach (var i in Images) copy.Images[i.Key] = i.Value;
                foreach (var c in Clicks) copy.Clicks[c.Key] = c.Value;
            }
            return copy;
        }
    }
}
