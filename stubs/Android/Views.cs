// Stand-in for Android.Views: the view tree (ids, visibility, events), menus and context
// menus built from the app's res/menu files, windows and display metrics.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    [Flags] public enum SoftInput { StateUnspecified = 0, StateHidden = 2, StateAlwaysHidden = 3, StateVisible = 4, StateAlwaysVisible = 5, AdjustResize = 16, AdjustPan = 32, AdjustNothing = 48 }
    [Flags] public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, Center = 17, CenterVertical = 16, CenterHorizontal = 1, Start = 8388611, End = 8388613, FillHorizontal = 7 }
    public enum Keycode { Back = 4, Enter = 66, Menu = 82 }
    public enum KeyEventActions { Down = 0, Up = 1 }
    public enum WindowFeatures { NoTitle = 1, ActionBar = 8, IndeterminateProgress = 5 }
    [Flags] public enum WindowManagerFlags { Fullscreen = 1024, KeepScreenOn = 128, Secure = 8192 }
    public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, WithText = 4, CollapseActionView = 8 }
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }
    public enum LayoutDirection { Ltr = 0, Rtl = 1 }
    public class KeyEvent : Java.Lang.Object { public KeyEventActions Action { get; set; } public Keycode KeyCode { get; set; } }
    /// <summary>
    /// GetX, GetY, RawX and RawY always give 0 in this stub, while Android reports the touch
    /// position.
    /// </summary>
    public class MotionEvent : Java.Lang.Object { public MotionEventActions Action { get; set; } public float GetX() => 0; public float GetY() => 0; public float RawX => 0; public float RawY => 0; }

    public class View : Java.Lang.Object
    {
        readonly Context context;
        ViewStates visibility;
        public View(Context context) { this.context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyle) : this(context) { }
        public View(IntPtr handle, JniHandleOwnership transfer) { }
        public Context Context => context ?? Host.Current;
        public int Id { get; set; } = -1;
        public virtual ViewStates Visibility { get => visibility; set => visibility = value; }
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; } = true;
        public bool LongClickable { get; set; } = true;
        public bool Focusable { get; set; } = true;
        public bool FocusableInTouchMode { get; set; } = true;
        public virtual bool Selected { get; set; }
        public bool Activated { get; set; }
        public bool Pressed { get; set; }
        public float Alpha { get; set; } = 1;
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public Java.Lang.Object Tag { get; set; }
        public Drawable Background { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public IViewParent Parent { get; internal set; }
        /// <summary>
        /// Width and Height come from the layout params in this stub, using positive sizes only and
        /// 0 otherwise, because no layout runs. Android reports the size the last layout gave.
        /// </summary>
        public int Width => LayoutParameters?.Width > 0 ? LayoutParameters.Width : 0;
        public int Height => LayoutParameters?.Height > 0 ? LayoutParameters.Height : 0;
        public int MeasuredWidth => Width;
        public int MeasuredHeight => Height;
        public int PaddingLeft { get; private set; }
        public bool IsInEditMode => false;
        /// <summary>
        /// HasFocus and IsFocused are always false here, and RequestFocus and ClearFocus change
        /// nothing. Android tracks which view has focus.
        /// </summary>
        public bool HasFocus => false;
        public bool IsFocused => false;
        public View RootView { get { View v = this; while (v.Parent is View p) v = p; return v; } }
        public virtual Activity OwnerActivity { get; internal set; }
        public string ContentDescription { get; set; }
        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<KeyEventArgs> KeyPress;
        public bool HasClickHandlersPublic => Click != null;
        /// <summary>
        /// This stub returns false for a disabled view and true even when no handler is attached.
        /// Android's performClick calls the listener whatever the enabled state and returns whether
        /// one was set.
        /// </summary>
        public virtual bool PerformClick() { if (!Enabled) return false; OnClickInternal(); Click?.Invoke(this, EventArgs.Empty); return true; }
        internal virtual void OnClickInternal() { }
        public bool PerformLongClick()
        {
            if (!Enabled) return false;
            if (LongClick != null) { var e = new LongClickEventArgs(true); LongClick(this, e); if (e.Handled) return true; }
            var act = OwnerActivity ?? Host.Current;
            if (act != null && act.ContextMenuViews.Contains(this)) { Host.OpenContextMenu(act, this, null); return true; }
            return false;
        }
        /// <summary>
        /// Each call adds another handler in this stub, whereas Android's setOnClickListener
        /// replaces its single listener.
        /// </summary>
        public void SetOnClickListener(IOnClickListener l) => Click += (s, e) => l.OnClick(this);
        public void SetOnLongClickListener(IOnLongClickListener l) => LongClick += (s, e) => e.Handled = l.OnLongClick(this);
        public void SetBackgroundResource(int resId) { }
        public void SetBackgroundColor(Android.Graphics.Color color) { }
        public void SetBackgroundDrawable(Drawable d) => Background = d;
        public void SetPadding(int l, int t, int r, int b) { PaddingLeft = l; }
        public void SetMinimumHeight(int h) { }
        public void SetMinimumWidth(int w) { }
        public void SetLayerType(LayerType t, Android.Graphics.Paint p) { }
        public bool RequestFocus() => true;
        public void ClearFocus() { }
        public void Invalidate() { }
        public void RequestLayout() { }
        public bool Post(Action a) { Host.Loop.Post(a); return true; }
        public bool PostDelayed(Action a, long ms) { Host.Loop.PostDelayed(a, ms); return true; }
        public void StartAnimation(Android.Views.Animations.Animation a) { }
        public void ClearAnimation() { }
        public IBinder WindowToken => null;
        public virtual View FindViewById(int id) => Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public View FindViewWithTag(Java.Lang.Object tag) => Tag == tag ? this : null;
        internal virtual void AttachTo(Activity a) => OwnerActivity = a;
        public interface IOnClickListener : IJavaObject { void OnClick(View v); }
        public interface IOnLongClickListener : IJavaObject { bool OnLongClick(View v); }
        public interface IOnTouchListener : IJavaObject { bool OnTouch(View v, MotionEvent e); }
        public class LongClickEventArgs : EventArgs { public LongClickEventArgs(bool handled) { Handled = handled; } public bool Handled { get; set; } }
        public class TouchEventArgs : EventArgs { public bool Handled { get; set; } public MotionEvent Event { get; set; } }
        public class FocusChangeEventArgs : EventArgs { public bool HasFocus { get; set; } }
        public class KeyEventArgs : EventArgs { public bool Handled { get; set; } public Keycode KeyCode { get; set; } public KeyEvent Event { get; set; } }
        /// <summary>
        /// The mode is dropped and the size is returned as is, whereas Android packs the mode into
        /// the top two bits of the result.
        /// </summary>
        public static class MeasureSpec { public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => size; }
        public void Measure(int w, int h) { }
    }
    public class GestureDetector : Java.Lang.Object { public interface IOnGestureListener : IJavaObject { } }
    public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = int.MinValue }
    public enum LayerType { None = 0, Software = 1, Hardware = 2 }
    public interface IBinder : IJavaObject { }
    public interface IViewParent : IJavaObject { }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new();
        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }
        public int ChildCount => children.Count;
        public View GetChildAt(int i) => i >= 0 && i < children.Count ? children[i] : null;
        public IReadOnlyList<View> Children => children;
        public virtual void AddView(View child) => AddView(child, -1);
        public void AddView(View child, int index)
        {
            // A child that already has a parent is moved here, whereas Android throws
            // IllegalStateException instead.
            if (child.Parent is ViewGroup old) old.RemoveView(child);
            if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
            child.Parent = this;
            if (OwnerActivity != null) child.AttachTo(OwnerActivity);
        }
        public void AddView(View child, LayoutParams p) { child.LayoutParameters = p; AddView(child); }
        public void AddView(View child, int w, int h) => AddView(child, new LayoutParams(w, h));
        public void AddView(View child, int index, LayoutParams p) { child.LayoutParameters = p; AddView(child, index); }
        public void RemoveView(View child) { children.Remove(child); child.Parent = null; }
        public void RemoveViewAt(int i) => RemoveView(children[i]);
        public void RemoveAllViews() { foreach (var c in children) c.Parent = null; children.Clear(); }
        public int IndexOfChild(View v) => children.IndexOf(v);
        public override View FindViewById(int id)
        {
            if (Id == id) return this;
            foreach (var c in children) { var v = c.FindViewById(id); if (v != null) return v; }
            return null;
        }
        internal override void AttachTo(Activity a) { base.AttachTo(a); foreach (var c in children) c.AttachTo(a); }
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, FillParent = -1, WrapContent = -2;
            public int Width, Height;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) { Width = source.Width; Height = source.Height; }
        }
        public class MarginLayoutParams : LayoutParams
        {
            public int LeftMargin, TopMargin, RightMargin, BottomMargin;
            public MarginLayoutParams(int w, int h) : base(w, h) { }
            public MarginLayoutParams(LayoutParams p) : base(p) { }
            public void SetMargins(int l, int t, int r, int b) { LeftMargin = l; TopMargin = t; RightMargin = r; BottomMargin = b; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        public LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public Context Context => context;
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var v = LayoutFactory.Inflate(context, resource, root);
            if (root != null && attachToRoot) { root.AddView(v); return root; }
            return v;
        }
    }

    public interface IMenu : IJavaObject
    {
        IMenuItem FindItem(int id);
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title);
        IMenuItem GetItem(int index);
        int Size();
        void Clear();
        void RemoveItem(int id);
        bool HasVisibleItems { get; }
    }
    public interface IContextMenu : IMenu
    {
        IContextMenu SetHeaderTitle(string title);
        IContextMenu SetHeaderTitle(int resId);
    }
    public interface IContextMenuContextMenuInfo : IJavaObject { }
    public interface ISubMenu : IMenu { }
    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        int GroupId { get; }
        string TitleText { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        bool IsChecked { get; }
        View ActionView { get; }
        IContextMenuContextMenuInfo MenuInfo { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetTitle(string title);
        IMenuItem SetTitle(int resId);
        IMenuItem SetIcon(int resId);
        IMenuItem SetIcon(Drawable d);
        IMenuItem SetChecked(bool b);
        IMenuItem SetShowAsAction(ShowAsAction a);
        void SetShowAsActionFlags(ShowAsAction a);
        IMenuItem SetActionView(View v);
    }
    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; internal set; }
        public int GroupId { get; internal set; }
        public string TitleText { get; internal set; }
        public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.String(TitleText);
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool IsChecked { get; private set; }
        public ShowAsAction ShowAs { get; internal set; }
        public View ActionView { get; internal set; }
        public IContextMenuContextMenuInfo MenuInfo { get; internal set; }
        public string ActionViewClass;
        public IMenuItem SetVisible(bool v) { IsVisible = v; return this; }
        public IMenuItem SetEnabled(bool v) { IsEnabled = v; return this; }
        public IMenuItem SetTitle(string t) { TitleText = t; return this; }
        public IMenuItem SetTitle(int resId) { TitleText = Android.Content.Res.Resources.Instance.GetString(resId); return this; }
        public IMenuItem SetIcon(int resId) => this;
        public IMenuItem SetIcon(Drawable d) => this;
        public IMenuItem SetChecked(bool b) { IsChecked = b; return this; }
        public IMenuItem SetShowAsAction(ShowAsAction a) { ShowAs = a; return this; }
        public void SetShowAsActionFlags(ShowAsAction a) => ShowAs = a;
        public IMenuItem SetActionView(View v) { ActionView = v; return this; }
    }
    public class Menu : Java.Lang.Object, IContextMenu
    {
        public readonly List<MenuItem> Items = new();
        public string HeaderTitle;
        internal readonly Context context;
        public Menu(Context context) { this.context = context; }
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
        public IMenuItem Add(string title) => Add(0, 0, 0, title);
        /// <summary>
        /// The order argument is ignored and items stay in insertion order, whereas Android places
        /// items by their order value.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title) { var i = new MenuItem { GroupId = groupId, ItemId = itemId, TitleText = title }; Items.Add(i); return i; }
        public IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title) => Add(groupId, itemId, order, title?.ToString());
        public IMenuItem GetItem(int index) => Items[index];
        public int Size() => Items.Count;
        public void Clear() => Items.Clear();
        public void RemoveItem(int id) => Items.RemoveAll(i => i.ItemId == id);
        public bool HasVisibleItems => Items.Any(i => i.IsVisible);
        public IContextMenu SetHeaderTitle(string title) { HeaderTitle = title; return this; }
        public IContextMenu SetHeaderTitle(int resId) { HeaderTitle = context.GetString(resId); return this; }
    }
    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;
        public MenuInflater(Context context) { this.context = context; }
        public void Inflate(int menuRes, IMenu menu) => LayoutFactory.InflateMenu(context, menuRes, (Menu)menu);
    }

    public interface IWindowManager : IJavaObject { Display DefaultDisplay { get; } }
    public class WindowManager : Java.Lang.Object, IWindowManager
    {
        internal static readonly WindowManager Instance = new();
        public Display DefaultDisplay { get; } = new Display();
        public class LayoutParams : ViewGroup.LayoutParams { public LayoutParams() : base(-1, -1) { } public SoftInput SoftInputMode; public WindowManagerFlags Flags; public float DimAmount; }
    }
    /// <summary>A tablet of 8 inches: 1200x1920 px at 240 dpi (xdpi/ydpi 240).</summary>
    public class Display : Java.Lang.Object
    {
        public void GetMetrics(DisplayMetrics m) { m.WidthPixels = 1200; m.HeightPixels = 1920; m.Density = 1.5f; m.DensityDpi = DisplayMetricsDensity.High; m.Xdpi = 240; m.Ydpi = 240; m.ScaledDensity = 1.5f; }
        public void GetRealMetrics(DisplayMetrics m) => GetMetrics(m);
        public void GetSize(Android.Graphics.Point p) { p.X = 1200; p.Y = 1920; }
        public int Width => 1200;
        public int Height => 1920;
        public int Rotation => 0;
    }
    public class Window : Java.Lang.Object
    {
        readonly Activity owner;
        internal Window(Activity owner) { this.owner = owner; }
        /// <summary>
        /// DecorView here is the activity's content view, whereas Android's decor view is the
        /// window's top-level view that holds the content.
        /// </summary>
        public View DecorView => owner?.ContentView;
        public WindowManager.LayoutParams Attributes { get; set; } = new();
        /// <summary>
        /// Soft input mode, layout, flags, background and features are all ignored by this stub,
        /// while Android applies them to the window.
        /// </summary>
        public void SetSoftInputMode(SoftInput mode) { }
        public void SetLayout(int w, int h) { }
        public void AddFlags(WindowManagerFlags f) { }
        public void ClearFlags(WindowManagerFlags f) { }
        public void SetFlags(WindowManagerFlags f, WindowManagerFlags mask) { }
        public void SetBackgroundDrawable(Drawable d) { }
        public void SetBackgroundDrawableResource(int id) { }
        public void RequestFeature(WindowFeatures f) { }
        /// <summary>Content first, then the action bar's custom view, then the action bar's items, as Activity.findViewById finds them.</summary>
        public View FindViewById(int id)
        {
            if (owner == null) return null;
            var v = owner.ContentView?.FindViewById(id) ?? owner.ActionBar.CustomView?.FindViewById(id);
            if (v != null) return v;
            var item = (owner.OptionsMenu as Menu)?.Items.FirstOrDefault(i => i.ItemId == id && i.IsVisible && i.ShowAs != ShowAsAction.Never);
            if (item == null) return null;
            return item.ActionView ??= new View(owner) { Id = id };
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
    [Flags] public enum ShowFlags { Implicit = 1, Forced = 2 }
    public enum ImeAction { Done = 6, Go = 2, Next = 5, Search = 3, Send = 4 }
    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// This always returns true in this stub, whereas Android returns whether the keyboard was
        /// hidden.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder token, HideSoftInputFlags flags) => true;
        public void ShowSoftInput(View v, ShowFlags flags) { }
        public void ToggleSoftInput(ShowFlags a, HideSoftInputFlags b) { }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public bool FillAfter { get; set; }
        /// <summary>
        /// AnimationEnd is never raised in this stub, and View.StartAnimation does nothing. On
        /// Android the event fires when the animation finishes.
        /// </summary>
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;
        public class AnimationEndEventArgs : EventArgs { }
    }
    /// <summary>
    /// The resource id is ignored and a blank animation is returned, whereas Android loads the
    /// animation the resource defines.
    /// </summary>
    public static class AnimationUtils { public static Animation LoadAnimation(Context c, int id) => new Animation(); }
    public class AlphaAnimation : Animation { public AlphaAnimation(float from, float to) { } }
    public class TranslateAnimation : Animation { public TranslateAnimation(float a, float b, float c, float d) { } }
}
