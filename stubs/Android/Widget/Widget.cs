// Stand-in for Mono.Android's Android.Widget: text and buttons, check boxes, images, layouts, lists and their adapters, toasts.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using StandIn;

namespace Android.Widget
{
    /// <summary>
    /// Setting Text skips the input filters in this stub, while Android's setText runs every filter
    /// over the new text; only the internal Type path applies them here.
    /// </summary>
    public class TextView : View
    {
        private string m_text = "";
        private IInputFilter[] m_filters = new IInputFilter[0];

        public TextView(Context context) : base(context)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => m_text;
            set
            {
                m_text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(m_text)));
            }
        }

        public string Hint { get; set; }

        public ITransformationMethod TransformationMethod { get; set; }

        internal int CompoundDrawableLeft;

        /// <summary>
        /// Ignored here; Android redraws the text in the given color.
        /// </summary>
        public void SetTextColor(Color color)
        {
        }

        public void SetHighlightColor(Color color)
        {
        }

        /// <summary>
        /// Keeps only the left id and loads nothing; Android loads and places all four drawables.
        /// </summary>
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
        {
            CompoundDrawableLeft = left;
        }

        public void SetFilters(IInputFilter[] filters)
        {
            // A null array is stored as given here; Android throws IllegalArgumentException for
            // null filters.
            m_filters = filters;
        }

        // the user's typing: the old text is deleted, then each character is typed through the input filters
        internal void Type(string text)
        {
            if (m_text.Length > 0)
            {
                Replace(m_text.Length, "");
            }
            foreach (char c in text)
            {
                Replace(m_text.Length, c.ToString());
            }
        }

        private void Replace(int start, string source)
        {
            string replacement = source;
            foreach (IInputFilter filter in m_filters)
            {
                Java.Lang.ICharSequence filtered = filter.FilterFormatted(new Java.Lang.String(replacement), 0, replacement.Length, new SpannedString(m_text), source.Length == 0 ? 0 : start, m_text.Length);
                if (filtered != null)
                {
                    replacement = filtered.ToString();
                }
            }
            string text = source.Length == 0 ? replacement : m_text + replacement;
            if (text != m_text)
            {
                Text = text;
            }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        /// <summary>
        /// Does nothing here; Android moves the cursor to the index.
        /// </summary>
        public void SetSelection(int index)
        {
        }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        private bool m_checked;

        public CompoundButton(Context context) : base(context)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => m_checked;
            set
            {
                if (m_checked != value)
                {
                    m_checked = value;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        internal override void PerformClick()
        {
            Checked = !Checked;
            base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        internal Bitmap Bitmap;

        public ImageView(Context context) : base(context)
        {
        }

        public void SetImageBitmap(Bitmap bm)
        {
            Bitmap = bm;
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public class TimePicker : View
    {
        public TimePicker(Context context) : base(context)
        {
        }
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string m_text;

        private Toast(string text)
        {
            m_text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            Device.Current.Toasts.Add(m_text);
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        // every row is a child of the list, so the first row shown is row 0
        public int FirstVisiblePosition => 0;

        internal virtual void PerformItemClick(int position)
        {
            if (position < 0 || position >= ChildCount)
            {
                throw new InvalidOperationException($"the list has no row {position}");
            }
            View row = GetChildAt(position);
            // The listener runs later through the looper here, whereas Android's performItemClick
            // calls it at once.
            StandIn.Device.Current.Looper.Post(() => ItemClick?.Invoke(this, new ItemClickEventArgs(this, row, position, position)));
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    public interface IListAdapter
    {
        int Count { get; }
    }

    public class ListView : AdapterView
    {
        private BaseAdapter m_adapter;
        private readonly SortedDictionary<int, bool> m_checked = new SortedDictionary<int, bool>();

        public ListView(Context context) : base(context)
        {
        }

        public IListAdapter Adapter
        {
            get => m_adapter;
            set
            {
                m_adapter?.Lists.Remove(this);
                // An adapter that is not a BaseAdapter throws InvalidCastException here, though
                // Android takes any ListAdapter; checked positions also survive a new adapter,
                // while Android's setAdapter clears them.
                m_adapter = (BaseAdapter)value;
                m_adapter?.Lists.Add(this);
                Refresh();
            }
        }

        public ChoiceMode ChoiceMode { get; set; }

        public int CheckedItemPosition => ChoiceMode == ChoiceMode.Single && m_checked.Count > 0 ? m_checked.Keys.First() : -1;

        public int CheckedItemCount => m_checked.Count(p => p.Value);

        public SparseBooleanArray CheckedItemPositions
        {
            get
            {
                if (ChoiceMode == ChoiceMode.None)
                {
                    return null;
                }
                var array = new SparseBooleanArray();
                foreach (var item in m_checked)
                {
                    array.Put(item.Key, item.Value);
                }
                return array;
            }
        }

        internal IEnumerable<int> Checked => m_checked.Where(p => p.Value).Select(p => p.Key);

        public void SetItemChecked(int position, bool value)
        {
            if (ChoiceMode == ChoiceMode.Single)
            {
                // Unchecking any row in single mode clears all choices here; Android clears them
                // only when checking a row or when that row was the checked one.
                m_checked.Clear();
                if (value)
                {
                    m_checked[position] = true;
                }
            }
            else if (ChoiceMode == ChoiceMode.Multiple)
            {
                m_checked[position] = value;
            }
        }

        public void ClearChoices()
        {
            m_checked.Clear();
        }

        internal override void PerformItemClick(int position)
        {
            if (position >= 0 && position < ChildCount)
            {
                SetItemChecked(position, ChoiceMode == ChoiceMode.Multiple ? !m_checked.GetValueOrDefault(position) : true);
            }
            base.PerformItemClick(position);
        }

        internal void Refresh()
        {
            var old = Children.ToList();
            foreach (View row in old)
            {
                RemoveView(row);
            }
            for (int i = 0; m_adapter != null && i < m_adapter.Count; i++)
            {
                AddView(m_adapter.GetView(i, i < old.Count ? old[i] : null, this));
            }
        }
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal readonly List<ListView> Lists = new List<ListView>();

        public abstract int Count { get; }

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged()
        {
            // Rebuilds the rows at once; Android only requests a new layout and rebuilds them
            // later.
            Lists.ToList().ForEach(list => list.Refresh());
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        private readonly Context m_context;
        private readonly int m_resource;
        private readonly int m_textViewResourceId;
        private readonly IList<T> m_objects;

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
        {
            m_context = context;
            m_resource = resource;
            m_textViewResourceId = textViewResourceId;
            m_objects = objects;
        }

        public override T this[int position] => m_objects[position];

        public override int Count => m_objects.Count;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView ?? LayoutInflater.From(m_context).Inflate(m_resource, null);
            var text = view.Id == m_textViewResourceId ? (TextView)view : view.FindViewById<TextView>(m_textViewResourceId);
            text.Text = m_objects[position]?.ToString();
            return view;
        }
    }
}
