// Stand-in for Android.Widget: widgets keep their state and raise their events; adapters'
// GetView makes the rows of lists and spinners.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }
    public enum TextAlignment { Center = 4, TextStart = 2, TextEnd = 3 }
    public enum LayoutRules { AlignParentRight = 11, AlignParentLeft = 9, CenterVertical = 15, RightOf = 1, Below = 3, AlignParentBottom = 12, CenterInParent = 13 }

    public class Toast : Java.Lang.Object
    {
        string text;
        public static Toast MakeText(Context c, string text, ToastLength l) => new Toast { text = text };
        public static Toast MakeText(Context c, int resId, ToastLength l) => new Toast { text = c.GetString(resId) };
        public static Toast MakeText(Context c, Java.Lang.ICharSequence text, ToastLength l) => new Toast { text = text?.ToString() };
        public void Show() => Host.Toast(text);
        public void SetGravity(GravityFlags g, int x, int y) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context c) : base(c) { }
        public LinearLayout(Context c, IAttributeSet a) : base(c, a) { }
        public Orientation Orientation { get; set; }
        public new class LayoutParams : MarginLayoutParams
        {
            public float Weight;
            public GravityFlags Gravity;
            public LayoutParams(int w, int h) : base(w, h) { }
            public LayoutParams(int w, int h, float weight) : base(w, h) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams p) : base(p) { }
        }
    }
    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context c) : base(c) { }
        public RelativeLayout(Context c, IAttributeSet a) : base(c, a) { }
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
            public LayoutParams(ViewGroup.LayoutParams p) : base(p) { }
            public void AddRule(LayoutRules verb) { }
            public void AddRule(LayoutRules verb, int anchor) { }
        }
    }
    public class FrameLayout : ViewGroup { public FrameLayout(Context c) : base(c) { } public FrameLayout(Context c, IAttributeSet a) : base(c, a) { } }
    /// <summary>
    /// Scrolling does nothing in this stub and FullScroll always returns true, whereas Android
    /// scrolls and returns whether it did.
    /// </summary>
    public class ScrollView : FrameLayout { public ScrollView(Context c) : base(c) { } public ScrollView(Context c, IAttributeSet a) : base(c, a) { } public void ScrollTo(int x, int y) { } public bool FullScroll(FocusSearchDirection d) => true; public void SmoothScrollTo(int x, int y) { } }
    public class HorizontalScrollView : FrameLayout { public HorizontalScrollView(Context c) : base(c) { } public HorizontalScrollView(Context c, IAttributeSet a) : base(c, a) { } public void ScrollTo(int x, int y) { } public void SmoothScrollTo(int x, int y) { } }
    public enum FocusSearchDirection { Up = 33, Down = 130 }
    public class TableLayout : LinearLayout { public TableLayout(Context c) : base(c) { } }
    public class TableRow : LinearLayout { public TableRow(Context c) : base(c) { } }
    public class RadioGroup : LinearLayout { public RadioGroup(Context c) : base(c) { } }
    public class Space : View { public Space(Context c) : base(c) { } public Space(Context c, IAttributeSet a) : base(c, a) { } }
    public class ProgressBar : View { public ProgressBar(Context c) : base(c) { } public ProgressBar(Context c, IAttributeSet a) : base(c, a) { } public int Progress { get; set; } public int Max { get; set; } = 100; public bool Indeterminate { get; set; } }

    public class TextView : View
    {
        string text = "";
        public TextView(Context c) : base(c) { }
        public TextView(Context c, IAttributeSet a) : base(c, a) { }
        public TextView(Context c, IAttributeSet a, int defStyle) : base(c, a) { }
        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }
        public virtual string Text
        {
            get => text;
            set
            {
                var before = text; var nv = value ?? "";
                BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(before), 0, before.Length, nv.Length));
                text = nv;
                TextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(nv), 0, before.Length, nv.Length));
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(nv)));
            }
        }
        public Java.Lang.ICharSequence TextFormatted { get => new Java.Lang.String(Text); set => Text = value?.ToString(); }
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;
        public string Hint { get; set; }
        public string Error { get; set; }
        public InputTypes InputType { get; set; }
        public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }
        public GravityFlags Gravity { get; set; }
        public Typeface Typeface { get; private set; }
        public float TextSize { get; set; }
        /// <summary>
        /// LineCount is always 1 here, whereas Android counts the lines of the laid-out text.
        /// </summary>
        public int LineCount => 1;
        public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }
        public int CompoundDrawablePadding { get; set; }
        /// <summary>
        /// A new Editable is built from Text on each read, so edits to it do not reach the view.
        /// Android's EditText returns its own Editable.
        /// </summary>
        public IEditable EditableText => new Editable(Text);
        public void SetText(string t, BufferType type) => Text = t;
        public void SetText(int resId) => Text = Context.GetString(resId);
        public void SetText(Java.Lang.ICharSequence t, BufferType type) => Text = t?.ToString();
        public void Append(string t) => Text += t;
        public void SetTextColor(Color c) { }
        public void SetTextColor(Android.Content.Res.ColorStateList c) { }
        public void SetHintTextColor(Color c) { }
        public void SetHintTextColor(Android.Content.Res.ColorStateList c) { }
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;
        public void SetTypeface(Typeface tf) => Typeface = tf;
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public void SetTextAppearance(Context c, int resId) { }
        public void SetTextAppearance(int resId) { }
        /// <summary>
        /// Line counts, sizes and single-line mode are ignored by this stub, while Android applies
        /// them to the layout.
        /// </summary>
        public void SetMaxLines(int n) { }
        public void SetLines(int n) { }
        public void SetSingleLine(bool b) { }
        public void SetHeight(int px) { }
        public void SetWidth(int px) { }
        public void SetMinHeight(int px) { }
        public void SetError(string e, Android.Graphics.Drawables.Drawable d) => Error = e;
        public void SetFilters(IInputFilter[] filters) => Filters = filters;
        public IInputFilter[] Filters { get; private set; }
        public void SetCompoundDrawablesWithIntrinsicBounds(int l, int t, int r, int b) { }
        public void SetCompoundDrawablesWithIntrinsicBounds(Android.Graphics.Drawables.Drawable l, Android.Graphics.Drawables.Drawable t, Android.Graphics.Drawables.Drawable r, Android.Graphics.Drawables.Drawable b) { }
        public void SetHint(string h) => Hint = h;
        public void SetHint(int resId) => Hint = Context.GetString(resId);
        public void SetSelection(int i) { }
        public void SetSelectAllOnFocus(bool b) { }
        public void SetRawInputType(InputTypes t) => InputType = t;
        public void SetImeActionLabel(string label, Android.Views.InputMethods.ImeAction id) { }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        public class EditorActionEventArgs : EventArgs { public bool Handled { get; set; } public Android.Views.InputMethods.ImeAction ActionId { get; set; } }
    }
    public class EditText : TextView
    {
        public EditText(Context c) : base(c) { }
        public EditText(Context c, IAttributeSet a) : base(c, a) { }
        public EditText(Context c, IAttributeSet a, int d) : base(c, a) { }
        /// <summary>Typed text passes the input filters, as on Android; a number field takes digits,
        /// and "-" or "." only with its signed or decimal flag.</summary>
        public void Type(string t)
        {
            if ((InputType & InputTypes.MaskClass) == InputTypes.ClassNumber)
                t = new string(t.Where(ch => char.IsDigit(ch) || ch == '-' && InputType.HasFlag(InputTypes.NumberFlagSigned) || ch == '.' && InputType.HasFlag(InputTypes.NumberFlagDecimal)).ToArray());
            // Only length filters take effect here, whereas Android runs every filter in the
            // array.
            foreach (var f in Filters ?? Array.Empty<IInputFilter>()) if (f is InputFilterLengthFilter lf && t.Length > lf.Max) t = t.Substring(0, lf.Max);
            Text = t;
        }
        public void SelectAll() { }
    }
    public class AutoCompleteTextView : EditText { public AutoCompleteTextView(Context c) : base(c) { } }
    public class Button : TextView
    {
        public Button(Context c) : base(c) { }
        public Button(Context c, IAttributeSet a) : base(c, a) { }
        public Button(Context c, IAttributeSet a, int d) : base(c, a) { }
    }
    public class ImageButton : ImageView { public ImageButton(Context c) : base(c) { } public ImageButton(Context c, IAttributeSet a) : base(c, a) { } }
    public class CompoundButton : Button
    {
        bool isChecked;
        public CompoundButton(Context c) : base(c) { }
        public CompoundButton(Context c, IAttributeSet a) : base(c, a) { }
        public virtual bool Checked
        {
            get => isChecked;
            set { if (isChecked == value) return; isChecked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); }
        }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public void Toggle() => Checked = !Checked;
        internal override void OnClickInternal() => Toggle();
        public class CheckedChangeEventArgs : EventArgs { public CheckedChangeEventArgs(bool c) { IsChecked = c; } public bool IsChecked { get; } }
        public interface IOnCheckedChangeListener : IJavaObject { void OnCheckedChanged(CompoundButton b, bool isChecked); }
    }
    public class Switch : CompoundButton
    {
        public Switch(Context c) : base(c) { }
        public Switch(Context c, IAttributeSet a) : base(c, a) { }
        public string TextOn { get; set; }
        public string TextOff { get; set; }
        public Android.Graphics.Drawables.Drawable ThumbDrawable { get; set; }
        public int SwitchPadding { get; set; }
    }
    public class CheckBox : CompoundButton { public CheckBox(Context c) : base(c) { } public CheckBox(Context c, IAttributeSet a) : base(c, a) { } }
    public class RadioButton : CompoundButton { public RadioButton(Context c) : base(c) { } public RadioButton(Context c, IAttributeSet a) : base(c, a) { } }
    public class ToggleButton : CompoundButton { public ToggleButton(Context c) : base(c) { } public ToggleButton(Context c, IAttributeSet a) : base(c, a) { } }

    public class ImageView : View
    {
        public ImageView(Context c) : base(c) { }
        public ImageView(Context c, IAttributeSet a) : base(c, a) { }
        public enum ScaleType { FitXy, FitCenter, CenterCrop, Center, CenterInside, Matrix, FitStart, FitEnd }
        public Bitmap Bitmap { get; private set; }
        public int ImageResource { get; private set; }
        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }
        public void SetImageResource(int id) => ImageResource = id;
        public void SetImageBitmap(Bitmap b) => Bitmap = b;
        public void SetImageDrawable(Android.Graphics.Drawables.Drawable d) => Drawable = d;
        public void SetImageURI(Android.Net.Uri u) { }
        public void SetScaleType(ScaleType t) { }
        public void SetAdjustViewBounds(bool b) { }
        public Matrix ImageMatrix { get; set; }
    }

    public interface IAdapter : IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(Android.Database.DataSetObserver observer);
    }
    public interface IListAdapter : IAdapter { }
    public interface ISpinnerAdapter : IAdapter { }
    public interface ISectionIndexer : IJavaObject
    {
        int GetPositionForSection(int sectionIndex);
        int GetSectionForPosition(int position);
        Java.Lang.Object[] GetSections();
    }
    public interface IFilterable : IJavaObject { Filter Filter { get; } }
    /// <summary>
    /// InvokeFilter does nothing in this stub, whereas Android filters in the background and
    /// publishes the results.
    /// </summary>
    public abstract class Filter : Java.Lang.Object { public void InvokeFilter(string s) { } }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        readonly List<Android.Database.DataSetObserver> observers = new();
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public virtual bool HasStableIds => false;
        public void RegisterDataSetObserver(Android.Database.DataSetObserver o) => observers.Add(o);
        public void NotifyDataSetChanged() { foreach (var o in observers.ToList()) o.OnChanged(); }
        public void NotifyDataSetInvalidated() => NotifyDataSetChanged();
    }
    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object ?? new Java.Lang.String(this[position]?.ToString());
    }
    public class ArrayAdapter : BaseAdapter
    {
        protected readonly Context context;
        readonly int resource;
        int dropDownResource;
        protected readonly List<object> items;
        public ArrayAdapter(Context context, int resource, System.Collections.IEnumerable items) { this.context = context; this.resource = resource; this.items = items.Cast<object>().ToList(); }
        public ArrayAdapter(Context context, int resource) : this(context, resource, Array.Empty<object>()) { }
        /// <summary>
        /// textViewResourceId is dropped here, whereas Android uses it to find the TextView that
        /// shows each item.
        /// </summary>
        public ArrayAdapter(Context context, int resource, int textViewResourceId, System.Collections.IEnumerable items) : this(context, resource, items) { }
        public static ArrayAdapter CreateFromResource(Context context, int arrayRes, int layout) => new ArrayAdapter(context, layout, context.Resources.GetStringArray(arrayRes));
        /// <summary>
        /// The drop-down resource is stored, but GetDropDownView still inflates the main resource.
        /// Android's drop-down rows use this one.
        /// </summary>
        public void SetDropDownViewResource(int res) => dropDownResource = res;
        public override int Count => items.Count;
        public override Java.Lang.Object GetItem(int position) => items[position] as Java.Lang.Object ?? new Java.Lang.String(items[position]?.ToString());
        public override long GetItemId(int position) => position;
        public void Add(object o) { items.Add(o); NotifyDataSetChanged(); }
        public void Clear() { items.Clear(); NotifyDataSetChanged(); }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Each call inflates a new view and ignores convertView, whereas Android reuses a
            // convertView it is given.
            var v = LayoutFactory.Inflate(context, resource, parent);
            // This stub falls back to the first TextView child of a group. Android, when no text
            // view id is given, needs the whole row to be a TextView and throws otherwise.
            var tv = v as TextView ?? (v as ViewGroup)?.Children.OfType<TextView>().FirstOrDefault();
            if (tv != null) tv.Text = items[position]?.ToString();
            return v;
        }
    }
    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource, IList<T> items) : base(context, resource, items) { }
        public ArrayAdapter(Context context, int resource, T[] items) : base(context, resource, items) { }
        public ArrayAdapter(Context context, int resource) : base(context, resource) { }
        public new T GetItem(int position) => (T)items[position];
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context c) : base(c) { }
        protected AdapterView(Context c, IAttributeSet a) : base(c, a) { }
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; } public View View { get; } public int Position { get; } public long Id { get; }
        }
        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { Handled = handled; }
            public bool Handled { get; set; }
        }
        public class ItemSelectedEventArgs : ItemClickEventArgs { public ItemSelectedEventArgs(AdapterView p, View v, int pos, long id) : base(p, v, pos, id) { } }
        public class NothingSelectedEventArgs : EventArgs { }
        public class AdapterContextMenuInfo : Java.Lang.Object, IContextMenuContextMenuInfo
        {
            public AdapterContextMenuInfo(View targetView, int position, long id) { TargetView = targetView; Position = position; Id = id; }
            public View TargetView { get; } public int Position { get; } public long Id { get; }
        }
        public interface IOnItemClickListener : IJavaObject { void OnItemClick(AdapterView parent, View view, int position, long id); }
        public interface IOnItemLongClickListener : IJavaObject { bool OnItemLongClick(AdapterView parent, View view, int position, long id); }
    }
    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        T adapter;
        readonly Observer observer;
        int selection;
        int itemCount;   // as Android's mItemCount: the adapter's count when it was set or last notified
        protected AdapterView(Context c) : base(c) { observer = new Observer(this); }
        protected AdapterView(Context c, IAttributeSet a) : base(c, a) { observer = new Observer(this); }
        public virtual T Adapter { get => adapter; set { adapter = value; adapter?.RegisterDataSetObserver(observer); Refresh(); AdapterSet(); } }
        internal virtual void AdapterSet() { }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<NothingSelectedEventArgs> NothingSelected;
        public int Count => itemCount;
        public int SelectedItemPosition => adapter == null || adapter.Count == 0 ? -1 : selection;
        public Java.Lang.Object SelectedItem => SelectedItemPosition < 0 ? null : adapter.GetItem(selection);
        /// <summary>
        /// The position is returned here, whereas Android gives the adapter's id for the selected
        /// row.
        /// </summary>
        public long SelectedItemId => SelectedItemPosition;
        /// <summary>
        /// This is always 0 here, whereas Android gives the first row shown on screen.
        /// </summary>
        public int FirstVisiblePosition => 0;
        public View EmptyView { get; set; }
        /// <summary>
        /// These listener properties are stored, but PerformItemClick and PerformItemLongClick
        /// never call them. On Android, setting them installs the listener that gets called.
        /// </summary>
        public IOnItemClickListener OnItemClickListener { get; set; }
        public IOnItemLongClickListener OnItemLongClickListener { get; set; }
        public Java.Lang.Object GetItemAtPosition(int p) => adapter?.GetItem(p);
        public void SetOnItemClickListener(IOnItemClickListener l) => ItemClick += (s, e) => l.OnItemClick(e.Parent, e.View, e.Position, e.Id);
        /// <summary>
        /// ItemSelected is raised at once when the position changes, whereas Android reports it
        /// after the next layout.
        /// </summary>
        public void SetSelection(int position) { bool changed = position != selection; selection = position; if (changed) FireSelected(); }
        public void SetSelection(int position, bool animate) => SetSelection(position);
        internal void FireSelected()
        {
            if (adapter == null || selection >= adapter.Count) return;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, RowView(selection), selection, adapter.GetItemId(selection)));
        }
        /// <summary>The row views as the adapter makes them now.</summary>
        public List<View> Rows()
        {
            RemoveAllViews();
            if (adapter == null) return new List<View>();
            // A list whose data changed without NotifyDataSetChanged keeps the rows it was told of (none, if it was bound empty).
            for (int i = 0; i < Math.Min(itemCount, adapter.Count); i++) AddView(adapter.GetView(i, null, this));
            return Children.ToList();
        }
        internal void Refresh() => itemCount = adapter?.Count ?? 0;
        public View RowView(int position) => position < ChildCount ? GetChildAt(position) : Rows().ElementAtOrDefault(position);
        public bool PerformItemClick(View view, int position, long id)
        {
            view ??= RowView(position);
            // The id passed in is ignored in favour of the adapter's id, whereas Android hands the
            // listener the id argument.
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, adapter.GetItemId(position)));
            return ItemClick != null;
        }
        /// <summary>Long press of a row: the ItemLongClick handlers, then a registered context menu.</summary>
        public void PerformItemLongClick(int position)
        {
            var view = RowView(position);
            if (ItemLongClick != null)
            {
                var e = new ItemLongClickEventArgs(true, this, view, position, adapter.GetItemId(position));
                ItemLongClick(this, e);
                if (e.Handled) return;
            }
            var act = OwnerActivity ?? Host.Current;
            if (act.ContextMenuViews.Contains(this)) Host.OpenContextMenu(act, this, new AdapterContextMenuInfo(view, position, adapter.GetItemId(position)));
        }
        sealed class Observer : Android.Database.DataSetObserver
        {
            readonly AdapterView<T> v;
            public Observer(AdapterView<T> v) { this.v = v; }
            public override void OnChanged() => v.Refresh();
        }
    }
    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        protected AbsListView(Context c) : base(c) { }
        protected AbsListView(Context c, IAttributeSet a) : base(c, a) { }
        public bool FastScrollEnabled { get; set; }
        public bool FastScrollAlwaysVisible { get; set; }
        public bool TextFilterEnabled { get; set; }
        public ChoiceMode ChoiceMode { get; set; }
        public string TextFilter { get; private set; }
        public void SetFilterText(string s) => TextFilter = s;
        public void ClearTextFilter() => TextFilter = null;
        public void SmoothScrollToPosition(int p) { }
        /// <summary>
        /// SetItemChecked does nothing and CheckedItemPosition is always -1 here. Android tracks
        /// checked rows in single and multiple choice modes.
        /// </summary>
        public void SetItemChecked(int p, bool b) { }
        public int CheckedItemPosition => -1;
        public void SetSelector(int resId) { }
        public void SetSelector(Android.Graphics.Drawables.Drawable d) { }
        /// <summary>
        /// Scroll is never raised in this stub.
        /// </summary>
        public event EventHandler<ScrollEventArgs> Scroll;
        public class ScrollEventArgs : EventArgs { }
    }
    public class ListView : AbsListView
    {
        public ListView(Context c) : base(c) { }
        public ListView(Context c, IAttributeSet a) : base(c, a) { }
        public Android.Graphics.Drawables.Drawable Divider { get; set; }
        public int DividerHeight { get; set; }
        /// <summary>
        /// Header and footer views are ignored by this stub, whereas Android shows them above and
        /// below the rows.
        /// </summary>
        public void AddHeaderView(View v) { }
        public void AddFooterView(View v) { }
    }
    public class GridView : AbsListView
    {
        public GridView(Context c) : base(c) { }
        public GridView(Context c, IAttributeSet a) : base(c, a) { }
        public int NumColumns { get; set; }
    }
    public class ExpandableListView : ListView { public ExpandableListView(Context c) : base(c) { } }
    public class Spinner : AdapterView<ISpinnerAdapter>
    {
        public Spinner(Context c) : base(c) { }
        public Spinner(Context c, IAttributeSet a) : base(c, a) { }
        public string Prompt { get; set; }
        /// <summary>As on Android, the first layout after an adapter is set reports the selection.</summary>
        internal override void AdapterSet() => Host.Loop.Post(FireSelected);
    }

    public class PopupMenu : Java.Lang.Object
    {
        readonly Context context;
        public PopupMenu(Context context, View anchor) { this.context = context; Menu = new Android.Views.Menu(context); }
        public IMenu Menu { get; }
        public MenuInflater MenuInflater => new MenuInflater(context);
        public void Inflate(int menuRes) => MenuInflater.Inflate(menuRes, Menu);
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public event EventHandler<DismissEventArgs> DismissEvent;
        public void SetOnMenuItemClickListener(IOnMenuItemClickListener l) => MenuItemClick += (s, e) => e.Handled = l.OnMenuItemClick(e.Item);
        public void Show() => Host.OpenPopup(this);
        public void Dismiss() => Host.ClosePopup(this);
        internal bool Click(IMenuItem item) { var e = new MenuItemClickEventArgs(item); MenuItemClick?.Invoke(this, e); DismissEvent?.Invoke(this, new DismissEventArgs()); return e.Handled; }
        public interface IOnMenuItemClickListener : IJavaObject { bool OnMenuItemClick(IMenuItem item); }
        public class MenuItemClickEventArgs : EventArgs { public MenuItemClickEventArgs(IMenuItem item) { Item = item; } public IMenuItem Item { get; } public bool Handled { get; set; } = true; }
        public class DismissEventArgs : EventArgs { }
    }

    public class SearchView : LinearLayout
    {
        IOnQueryTextListener listener;
        public SearchView(Context c) : base(c) { }
        public SearchView(Context c, IAttributeSet a) : base(c, a) { }
        public string Query { get; private set; } = "";
        public string QueryHint { get; set; }
        public bool Iconified { get; set; }
        public bool SubmitButtonEnabled { get; set; }
        public void SetOnQueryTextListener(IOnQueryTextListener l) => listener = l;
        public void SetQueryHint(string h) => QueryHint = h;
        public void SetSearchableInfo(SearchableInfo i) { }
        public void SetIconifiedByDefault(bool b) { }
        public void SetQuery(string q, bool submit)
        {
            Query = q ?? "";
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(true, Query));
            listener?.OnQueryTextChange(Query);
            if (submit) { QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(true, Query)); listener?.OnQueryTextSubmit(Query); }
        }
        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
        public interface IOnQueryTextListener : IJavaObject { bool OnQueryTextChange(string newText); bool OnQueryTextSubmit(string query); }
        public class QueryTextChangeEventArgs : EventArgs { public QueryTextChangeEventArgs(bool h, string t) { Handled = h; NewText = t; } public bool Handled { get; set; } public string NewText { get; } }
        public class QueryTextSubmitEventArgs : EventArgs { public QueryTextSubmitEventArgs(bool h, string t) { Handled = h; Query = t; } public bool Handled { get; set; } public string Query { get; } }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context c) : base(c) { }
        public DateTime DateTime { get; private set; } = DateTime.Today;
        public int Year => DateTime.Year;
        public int Month => DateTime.Month - 1;
        public int DayOfMonth => DateTime.Day;
        public long MinDate { get; set; }
        public long MaxDate { get; set; }
        public void UpdateDate(int year, int month, int day) => DateTime = new DateTime(year, month + 1, day);
        /// <summary>
        /// The listener is ignored here, whereas Android keeps it and calls it when the date
        /// changes.
        /// </summary>
        public void Init(int year, int month, int day, IOnDateChangedListener l) => UpdateDate(year, month, day);
        public interface IOnDateChangedListener : IJavaObject { }
    }
    public class TimePicker : FrameLayout
    {
        public TimePicker(Context c) : base(c) { }
        public TimePicker(Context c, IAttributeSet a) : base(c, a) { }
        public Java.Lang.Integer CurrentHour { get; set; } = new(0);
        public Java.Lang.Integer CurrentMinute { get; set; } = new(0);
        public int Hour { get => CurrentHour; set => CurrentHour = new(value); }
        public int Minute { get => CurrentMinute; set => CurrentMinute = new(value); }
        public bool Is24HourView { get; private set; }
        public void SetIs24HourView(Java.Lang.Boolean b) => Is24HourView = b;
        /// <summary>
        /// TimeChanged is never raised in this stub.
        /// </summary>
        public event EventHandler<TimeChangedEventArgs> TimeChanged;
        public class TimeChangedEventArgs : EventArgs { }
        public interface IOnTimeChangedListener : IJavaObject { }
    }
    /// <summary>
    /// Value is stored exactly as given, with none of the clamping or wrapping to
    /// MinValue..MaxValue that Android applies.
    /// </summary>
    public class NumberPicker : LinearLayout { public NumberPicker(Context c) : base(c) { } public int Value { get; set; } public int MinValue { get; set; } public int MaxValue { get; set; } }
}
