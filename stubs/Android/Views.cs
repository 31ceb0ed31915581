// Stand-in for Android.Views of Mono.Android: the view tree the app inflates and drives (nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { Center = 17, Left = 3, Right = 5 }

    [Flags]
    public enum WindowManagerFlags { Fullscreen = 1024 }

    public enum WindowFeatures { NoTitle = 1 }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public int WindowAnimations { get; set; }
    }

    public class View : Java.Lang.Object
    {
        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewGroup Parent { get; internal set; }
        public ViewStates Visibility { get; set; }
        public float Alpha { get; set; } = 1;
        public float PivotX { get; set; }
        public float PivotY { get; set; }
        public float Rotation { get; set; }
        public float RotationY { get; set; }
        public float TranslationY { get; set; }
        /// <summary>
        /// Width, Height and Left are always 0 here because no layout pass is made; on Android they
        /// hold the laid-out size and position.
        /// </summary>
        public int Width => 0;
        public int Height => 0;
        public int Left => 0;
        public bool Selected { get; set; }
        public Drawable Background { get; set; }
        public event EventHandler Click;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }

        internal protected virtual void OnInflate(XmlAttributes attrs) { }

        public void SetBackgroundResource(int resid) => Background = Context.GetDrawable(resid);
        public void SetBackgroundColor(Graphics.Color color) => Background = new ColorDrawable(color);
        /// <summary>
        /// Padding is ignored.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }
        /// <summary>
        /// The returned animator sets Rotation and TranslationY at once, with no animation over
        /// time as on Android.
        /// </summary>
        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        /// <summary>The user taps the view.</summary>
        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => Id == id ? this : null;

        /// <summary>The views a user sees in this subtree (hidden ones and other pager pages left out).</summary>
        public virtual IEnumerable<View> Shown()
        {
            if (Visibility == ViewStates.Visible) yield return this;
        }
    }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View _view;
        internal ViewPropertyAnimator(View view) { _view = view; }
        public ViewPropertyAnimator Rotation(float value) { _view.Rotation = value; return this; }
        public ViewPropertyAnimator TranslationY(float value) { _view.TranslationY = value; return this; }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int ChildCount => _children.Count;
        public View GetChildAt(int index) => index < _children.Count ? _children[index] : null;
        internal IReadOnlyList<View> Children => _children;

        public virtual void AddView(View child)
        {
            child.Parent?.RemoveView(child);
            child.Parent = this;
            _children.Add(child);
        }

        public virtual void RemoveView(View view)
        {
            if (_children.Remove(view)) view.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var c in _children) c.Parent = null;
            _children.Clear();
        }

        internal override View Find(int id) => base.Find(id) ?? _children.ToList().Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        public override IEnumerable<View> Shown()
        {
            if (Visibility != ViewStates.Visible) return Enumerable.Empty<View>();
            return new[] { (View)this }.Concat(ShownChildren().SelectMany(c => c.Shown()));
        }

        protected virtual IEnumerable<View> ShownChildren() => _children.ToList();
    }

    public interface IMenu { }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
    }

    internal class Menu : Java.Lang.Object, IMenu { }
}
